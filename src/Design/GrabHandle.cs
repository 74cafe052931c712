namespace TorraNor.Drawing.Design
{
	// Summary:
	//     Specifies the type of corner of the Bounds.
	internal enum GrabHandle : byte
	{
		/// <summary>
		/// None is zero, so a default GrabHandle selects no handle.
		/// </summary>
		None = 0,
		LeftTop,
		CenterTop,
		RightTop,
		LeftCenter,
		RightCenter,
		LeftBottom,
		CenterBottom,
		RightBottom,
		Point,
	}
}

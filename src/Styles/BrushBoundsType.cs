namespace TorraNor.Drawing.Styles
{
	// Summary:
	//     Specifies whether the reference point is relative to the element's pen or absolute.
	public enum BrushBoundsType : byte
	{
		// Summary:
		//     The reference point is relative to the element's pen.
		Relative,
		// Summary:
		//     The reference point is absolute.
		Absolute,
	}
}

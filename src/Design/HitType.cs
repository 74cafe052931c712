namespace TorraNor.Drawing.Design
{
	internal enum HitType : byte
	{
		/// <summary>
		/// HandlePoint and HotSpot are aliases, so a switch can name each value only once.
		/// </summary>
		None = 0,
		SelectionFrame,
		GrabHandle,
		RotationAdornment,
		ShearAdornment,
		Element,
		Vertex,
		HandlePoint = Vertex, // the vertex hit of a PointAdornment
		HotSpot = SelectionFrame, // the frame of a selected element
	}
}

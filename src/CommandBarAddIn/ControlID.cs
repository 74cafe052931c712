namespace TorraNor.Drawing.CommandBarAddIn
{
	/// <summary>
	/// Identifies the commands of the drawing designer's command bar.
	/// </summary>
	/// <remarks>
	/// The name of each value is also the name of the Visual Studio command,
	/// after the add-in's prefix (see <see cref="Connect.ProgID"/>).
	/// </remarks>
	public enum ControlID
	{
		/// <summary>The drawing mode; clicking it again ends adding points.</summary>
		RootMode,
		/// <summary>Adds new points to the selected multi-point shape.</summary>
		AddNewPoints,
		/// <summary>Snaps the points of the selected multi-point shape to the grid.</summary>
		SnapPointsToGrid,
		/// <summary>Groups the selected elements.</summary>
		CreateGroup,
		/// <summary>Ungroups the selected group.</summary>
		UnGroup,
		/// <summary>Zooms in.</summary>
		ZoomIn,
		/// <summary>Zooms out.</summary>
		ZoomOut,
		/// <summary>The zoom box: a zoom level such as "200%", or a zoom command.</summary>
		ZoomBox
	}
}

using TorraNor.Drawing;

namespace TorraNor.Drawing.Design
{
	/// <summary>
	/// Base designer of the elliptical sections (<see cref="ArcPieBase"/>). The section is moved and
	/// sized through the bounds of its ellipse, which the <see cref="ElementDesigner"/> handles.
	/// </summary>
	public class ArcPieBaseDesigner : ElementDesigner
	{
	}
}

using TorraNor.Drawing;

namespace TorraNor.Drawing.Design
{
	/// <summary>
	/// Designer of <see cref="RectangleShape"/> elements. A rectangle is moved and sized through its
	/// bounds, which the <see cref="ElementDesigner"/> handles.
	/// </summary>
	public class RectangleShapeDesigner : ElementDesigner
	{
	}
}

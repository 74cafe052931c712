/*
 * Base for rectangular element adornments. The constructor enlarges the given pixel rectangle to
 * the minimum grabbable size and records once which designer operations the element's parent
 * groups permit. ResizeAllowed and MoveAllowed test those recorded flags.
 */
using System.Drawing;
using System.ComponentModel.Design;

using TorraNor.Drawing;

namespace TorraNor.Drawing.Design
{
	internal abstract class RectangularAdornment : ElementAdornment
	{
		// device point registration rectangle (includes transformations)
		protected Rectangle dcBounds = Rectangle.Empty;

		protected DesignerOperations allowedOperations;
		public DesignerOperations AllowedOperations { get { return allowedOperations; } }
		public bool ResizeAllowed
		{
			get
			{
				// True if either horizontal or vertical sizing is permitted.
				return (allowedOperations & (DesignerOperations.HorizontalSize
					| DesignerOperations.VerticalSize)) != 0;
			}
		}
		public bool MoveAllowed
		{
			get
			{
				return (allowedOperations & DesignerOperations.Move) != 0;
			}
		}

		protected RectangularAdornment(Element element, Rectangle r)
			: base (element)
		{
			dcBounds = SmallestRectangle(r);
			allowedOperations = ElementDesigner.AllowedOperations(element);
		}
	}
}

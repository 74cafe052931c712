/*
 * Draws an ellipse inscribed in the shape's Bounds, filled and outlined, and adds the same ellipse
 * to a path for whatever rectangle it is given. Styles and bounds handling come from BoundedShape.
 */
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;

namespace TorraNor.Drawing {
    public sealed class EllipseShape : BoundedShape {

		public EllipseShape()
		{
		}
		
		
		public EllipseShape(RectangleF bounds) : base(bounds)
		{
		}
		
		
		public EllipseShape(RectangleF bounds, TorraNor.Drawing.Styles.PenStyle penStyle) : base(bounds, penStyle)
		{
		}
		
		
		public EllipseShape(RectangleF bounds, TorraNor.Drawing.Styles.BrushStyle brushStyle) : base(bounds, brushStyle)
		{
		}
		

        public EllipseShape(RectangleF bounds, TorraNor.Drawing.Styles.PenStyle penStyle, TorraNor.Drawing.Styles.BrushStyle brushStyle) : base(bounds, penStyle, brushStyle) {
        }

		
        /// <summary>
        /// Private copy constructor used by CloneCore, so that a clone made through the base class
        /// stays an EllipseShape.
        /// </summary>
        private EllipseShape(EllipseShape original) : base(original) {
        }

		
        protected override Element CloneCore() {
            return new EllipseShape(this);
        }

		
        /// <summary>
        /// Uses the bounds argument rather than Bounds, so the caller can place the ellipse in
        /// another rectangle.
        /// </summary>
        protected override void AddPathPoints(GraphicsPath path, RectangleF bounds) {
            path.AddEllipse(bounds);
        }


        protected override void DrawFill(Graphics graphics, Brush brush) {
            graphics.FillEllipse(brush, Bounds);
        }
		
		
        protected override void DrawEdge(Graphics graphics, Pen pen) {
            RectangleF r = Bounds;
            graphics.DrawEllipse(pen, r.X, r.Y, r.Width, r.Height);
        }
	}

}

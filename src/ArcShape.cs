using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;

using TorraNor.Drawing.Design;

namespace TorraNor.Drawing
{
	/// <summary>
	/// Represents an open elliptical arc.
	/// </summary>
	/// <remarks>
	/// An arc is drawn with its edge by default. Its fill is the region between the arc and its chord,
	/// as GDI+ fills an open path.
	/// </remarks>
	[Designer(typeof(ArcDesigner))]
	public sealed class ArcShape : ArcPieBase
	{
		/// <summary>
		/// Creates a new instance of the <b>ArcShape</b> class.
		/// </summary>
		public ArcShape()
		{
			// An arc is drawn by its edge, matching DefaultDrawAction. The copy constructor skips
			// this, because the base copies the original's DrawAction.
			DrawAction = ShapeDrawAction.Edge;
		}

		/// <summary>
		/// Creates a new instance of the <b>ArcShape</b> class with the specified bounds,
		/// start angle, and sweep angle.
		/// </summary>
		/// <param name="bounds">The bounding rectangle of the ellipse which this arc is a part of.</param>
		/// <param name="startAngle">The start angle.</param>
		/// <param name="sweepAngle">The arc sweep.</param>
		public ArcShape(RectangleF bounds, float startAngle, float sweepAngle)
			: base(bounds, startAngle, sweepAngle)
		{
			DrawAction = ShapeDrawAction.Edge;
		}

		private ArcShape(ArcShape original)
			: base(original)
		{
		}

		/// <summary>
		/// This must match the Edge set in the public constructors.
		/// </summary>
		internal override ShapeDrawAction DefaultDrawAction
		{
			get { return ShapeDrawAction.Edge; }
		}

		/// <summary>
		/// Returns a deep copy of this shape.
		/// </summary>
		/// <returns>A deep copy of this shape.</returns>
		protected override Element CloneCore()
		{
			return new ArcShape(this);
		}

		/// <summary>
		/// Adds the arc to the specified graphics path.
		/// </summary>
		/// <param name="path">The target path.</param>
		/// <param name="bounds">The bounds of the ellipse.</param>
		protected override void AddPathPoints(GraphicsPath path, RectangleF bounds)
		{
			// The path stays open. Anything that fills it closes it along the chord.
			path.AddArc(bounds.X, bounds.Y, bounds.Width, bounds.Height, StartAngle, SweepAngle);
		}

		/// <summary>
		/// Fills the region between the arc and its chord.
		/// </summary>
		/// <param name="graphics">A GDI+ Graphics object.</param>
		/// <param name="brush">The Brush to use.</param>
		protected override void DrawFill(Graphics graphics, Brush brush)
		{
			using (GraphicsPath path = new GraphicsPath())
			{
				// FillPath closes the open arc, so the filled region lies between the arc and its
				// chord.
				AddPathPoints(path, Bounds);
				graphics.FillPath(brush, path);
			}
		}

		/// <summary>
		/// Draws the arc.
		/// </summary>
		/// <param name="graphics">A GDI+ Graphics object.</param>
		/// <param name="pen">The Pen to use.</param>
		protected override void DrawEdge(Graphics graphics, Pen pen)
		{
			RectangleF r = Bounds;
			// The edge is drawn straight from the angles, without building a path.
			graphics.DrawArc(pen, r.X, r.Y, r.Width, r.Height, StartAngle, SweepAngle);
		}
	}
}

using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace TorraNor.Drawing
{
	/// <summary>
	/// Represents a shape consisting of several points.
	/// </summary>
	/// <remarks>
	/// All sweeping (angle) operations in TorraNor.Drawing are performed in the direction
	/// of <b>decreasing angle</b>. In other words, for a positive sweep angle, the angle is <b>subtracted</b>
	/// because of the coordinate system clockwise orientation.
	/// </remarks>
	public sealed class PolylineShape : MultiPointShape
	{
		/// <summary>
		/// Creates a new instance of the <b>PolylineShape</b> class.
		/// </summary>
		public PolylineShape()
		{
		}

		/// <summary>
		/// Creates a new instance of the <b>PolylineShape</b> class with the specified points.
		/// </summary>
		public PolylineShape(Vector[] points, bool closed)
			: base(points, closed)
		{
		}

		private PolylineShape(PolylineShape original)
			: base(original)
		{
		}

		/// <summary>
		/// Returns a deep copy of this shape.
		/// </summary>
		/// <returns>A deep copy of this shape.</returns>
		protected sealed override Element CloneCore()
		{
			// Copy constructor is private, so cloning is the only way to duplicate a polyline.
			return new PolylineShape(this);
		}
		
		/// <summary>
		/// Updates the base path.
		/// </summary>
		protected sealed override void UpdatePath(GraphicsPath path)
		{
			// Get the point list
			PointList pts = Points;

			// Add the actual points
			if (pts.Count > 2)
			{
				// Convert points to float
				PointF[] fpts = pts.GetPointFArray();
				// AddPolygon closes the figure back to the first point; AddLines leaves the last
				// point open.
				if (Closed)
				{
					path.AddPolygon(fpts);
				}
				else
				{
					path.AddLines(fpts);
				}
			}
			else if (pts.Count == 2)
			{
				// With exactly two points Closed is ignored and a single segment is added. With
				// fewer than two the path stays empty.
				path.AddLine((PointF)pts[0], (PointF)pts[1]);
			}
		}
	}
}

using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel.Design.Serialization;
using System.ComponentModel;

namespace TorraNor.Drawing
{
	/// <summary>
	/// Represents a curve defined by several points.
	/// </summary>
	/// <remarks>
	/// All sweeping (angle) operations in TorraNor.Drawing are performed in the direction
	/// of <b>decreasing angle</b>. In other words, for a positive sweep angle, the angle is <b>subtracted</b>
	/// because of the coordinate system clockwise orientation.
	/// </remarks>
	public sealed class SplineShape : MultiPointShape
	{
		private const float defaultTension = 0.5f;
		/// <summary>
		/// Passed as-is to the GDI+ curve methods; 0 gives straight segments between points.
		/// </summary>
		private float tension;
		
		/// <summary>
		/// Creates a new instance of the <b>SplineShape</b> class.
		/// </summary>
		public SplineShape()
			: this(null, false)
		{
		}

		/// <summary>
		/// Creates a new instance of the <b>SplineShape</b> class.
		/// </summary>
		/// <param name="points">The <see cref="Vector">Vector</see> objects that describe this shape.</param>
		/// <param name="closed"><b>True</b> if this shape is a closed curve, otherwise <b>false</b>.</param>
		public SplineShape(Vector[] points, bool closed)
			: base(points, closed)
		{
			tension = defaultTension;
		}

		/// <summary>
		/// This constructor is used in cloning.
		/// </summary>
		/// <param name="original">A spline shape to copy.</param>
		private SplineShape(SplineShape original)
			: base(original)
		{
			// Copied directly so the clone does not raise a points-changed notification.
			this.tension = original.tension;
		}

		/// <summary>
		/// Determines the stiffness of the spline curves.
		/// </summary>
		/// <remarks>
		/// This property determines the value of the tension parameter passed to the
		/// GDI+ curve methods of the path.
		/// </remarks>
		[
		Category("Geometry"), 
		DefaultValue(defaultTension), 
		Description("Determines the stiffness of the spline curves. A value of 0 produces straight lines.")
		]
		public float Tension
		{
			get
			{
				return tension;
			}

			set
			{
				if (tension == value)
				{
					return;
				}

				tension = value;
				// The curve's shape depends on tension, so the change is reported like a points
				// change and the path is rebuilt.
				OnPointsChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Returns a deep copy of this shape.
		/// </summary>
		/// <returns>A deep copy of this shape.</returns>
		/// <remarks>See <see cref="Element.CloneCore"/> for more information.</remarks>
		protected sealed override Element CloneCore()
		{
			return new SplineShape(this);
		}

		/// <summary>
		/// Gets the bounding rectangle of this shape.
		/// </summary>
		/// <returns>The bounding rectangle.</returns>
		/// <remarks>
		/// This method returns the bounding rectangle of the path.
		/// </remarks>
		protected override RectangleF GetBounds()
		{
			// A cardinal spline can bulge past its control points, so the bounds come from the
			// built path, not from the points.
			return Path.GetBounds();
		}
		
		/// <summary>
		/// Updates the base path.
		/// </summary>
		/// <param name="path">The target path.</param>
		protected sealed override void UpdatePath(GraphicsPath path)
		{
			// Get point array
			PointF[] pts = Points.GetPointFArray();
			
			// Add the actual points
			if (Closed && pts.Length > 2)
			{
				// A closed curve needs at least three points. With two, Closed is ignored and an
				// open curve is added; with fewer, nothing is added.
				path.AddClosedCurve(pts, tension);
			}
			else if (pts.Length > 1)
			{
				path.AddCurve(pts, tension);
			}
		}

		/// <summary>
		/// Draws the edges of this shape.
		/// </summary>
		/// <param name="graphics">A GDI+ Graphics object.</param>
		/// <param name="pen">The Pen to use.</param>
		protected override void DrawEdge(Graphics graphics, Pen pen)
		{
			// GDI+ draws the edge of a rounded closed curve with miter which is ugly, so we change it to round

			if (Closed && Edged && Points.Count > 2)
			{
				// Remembers whether the caller's pen was altered, so only that change is undone.
				bool mustChange = false;
				// Only Miter is replaced; any other join the caller chose is kept.
				if (pen.LineJoin == LineJoin.Miter)
				{
					mustChange = true;
					pen.LineJoin = LineJoin.Round;
				}
				// The finally block restores the pen even if drawing throws, so the caller's pen
				// is unchanged afterwards.
				try
				{
					base.DrawEdge(graphics, pen);
				}
				finally
				{
					if (mustChange)
					{
						pen.LineJoin = LineJoin.Miter;
					}
				}
			}
			else
			{
				base.DrawEdge(graphics, pen);
			}
		}
	}
}

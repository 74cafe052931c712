using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;

using TorraNor.Drawing.Design;
using TorraNor.Drawing.Styles;

namespace TorraNor.Drawing
{
	/// <summary>
	/// Represents simple and rounded-corner rectangles.
	/// </summary>
	[Designer(typeof(RectangleShapeDesigner))]
	public class RectangleShape : BoundedShape
	{
		/// <summary>
		/// The default corner radius for new shapes.
		/// </summary>
		public static float DefaultCornerRadius = 10;

		/// <summary>
		/// The sign of this field doubles as a dirty flag: a negative value means roundedPath must
		/// be rebuilt, and the magnitude is the radius. Zero means square corners.
		/// </summary>
		private float cornerRadius;
		/// <summary>
		/// Cached outline, created lazily by RoundedPath and disposed when the radius drops to
		/// zero.
		/// </summary>
		private GraphicsPath roundedPath;

		/// <summary>
		/// Creates a new instance of the <b>RectangleShape</b> class.
		/// </summary>
		public RectangleShape()
		{
		}
		
		/// <summary>
		/// Creates a new instance of the <b>RectangleShape</b> class with the specified bounds.
		/// </summary>
		/// <param name="bounds">The bounding rectangle of the rectangle shape.</param>
		public RectangleShape(RectangleF bounds)
			: base(bounds)
		{
		}
		
		/// <summary>
		/// Creates a new instance of the <b>RectangleShape</b> class with the specified bounds and pen
		/// </summary>
		/// <param name="bounds">The bounding rectangle of the rectangle shape.</param>
		/// <param name="penStyle">The pen style.</param>
		public RectangleShape(RectangleF bounds, PenStyle penStyle)
			: base(bounds, penStyle)
		{
		}
		
		/// <summary>
		/// Creates a new instance of the <b>RectangleShape</b> class with the specified bounds and brush.
		/// </summary>
		/// <param name="bounds">The bounding rectangle of the rectangle shape.</param>
		/// <param name="brushStyle">The brush.</param>
		public RectangleShape(RectangleF bounds, BrushStyle brushStyle)
			: base(bounds, brushStyle)
		{
		}
		
		/// <summary>
		/// Creates a new instance of the <b>RectangleShape</b> class with the specified bounds, pen and brush.
		/// </summary>
		/// <param name="bounds">The bounding rectangle of the rectangle shape.</param>
		/// <param name="penStyle">The pen style.</param>
		/// <param name="brushStyle">The brush.</param>
		public RectangleShape(RectangleF bounds, PenStyle penStyle, BrushStyle brushStyle)
			: base(bounds, penStyle, brushStyle)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <b>RectangleShape</b> class from another instance 
		/// of the same class.
		/// </summary>
		/// <param name="original">The original instance.</param>
		/// <remarks>
		/// This is a copy constructor.
		/// </remarks>
		protected RectangleShape(RectangleShape original)
			: base(original)
		{
			// The cached path is not copied. Going through the setter with a non-zero radius flags
			// the clone to build its own path from its bounds.
			if (original.CornerRadius != 0)
			{
				CornerRadius = original.CornerRadius;
			}
		}

		/// <summary>
		/// Performs cleanup operations before the instance is disposed.
		/// </summary>
		public override void Dispose()
		{
			// Release the cached path before base cleanup.
			DisposeRoundedPath();
			base.Dispose();
		}
		
		/// <summary>
		/// Disposes the rounded-corners path.
		/// </summary>
		private void DisposeRoundedPath()
		{
			if (roundedPath != null)
			{
				roundedPath.Dispose();
				roundedPath = null;
			}
		}
		
		/// <summary>
		/// Determines whether the corners of this rectangle are rounded.
		/// </summary>
		/// <remarks>
		/// Alternatively use the <see cref="CornerRadius"/> property to make the corners rounded. 
		/// Setting it to true will set the <see cref="CornerRadius"/> property to its default 
		/// value (see <see cref="DefaultCornerRadius"/>); setting it to false will set the 
		/// <see cref="CornerRadius"/> property to 0.
		/// </remarks>
		[
		Category("Appearance"),
		Description("Determines if the corners are rounded."),
		DefaultValue(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), 
		RefreshProperties(RefreshProperties.All)
		]
		public bool Rounded
		{
			get
			{
				// Rounding is enabled whenever this property is not zero
				return cornerRadius != 0;
			}

			set
			{
				// Toggle corner rounding
				if (value)
				{
					if (CornerRadius == 0)
					{
						// DefaultCornerRadius is divided by the page-to-device scale. With a scale
						// of 2 the radius becomes 5, which still spans 10 after scaling.
						CornerRadius = DefaultCornerRadius / GetPageToDeviceScaling().X;
					}
				}
				else
				{
					CornerRadius = 0;
				}
			}
		}

		/// <summary>
		/// The radius of the arc used to round the corners.
		/// </summary>
		[
		Category("Appearance"),
		Description("The radius of the arc used to round the corners."),
		DefaultValue(0f)
		]
		public float CornerRadius
		{
			get
			{
				// Abs strips the dirty-flag sign, so callers never see a negative radius.
				return Math.Abs(cornerRadius);
			}

			set
			{
				// Negative input is taken as positive, leaving the sign free for the flag.
				value = Math.Abs(value);

				// If there was no change, return without doing anything at all
				if (value == CornerRadius)
				{
					return;
				}

				// Storing the positive value also clears any pending flag; it is raised again
				// below for non-zero radii.
				cornerRadius = value;

				if (cornerRadius == 0)
				{
					// A zero radius switches the shape to plain rectangles, so the cached path is
					// no longer needed.
					DisposeRoundedPath();
				}
				else
				{
					UpdatePath = true;
				}

				// ChangeType.Shape does not trigger the Bounds branch in Changed, and the flag is
				// already set above.
				Changed(ChangeType.Shape);
			}
		}

		// Values of the cornerRadius field less than zero (negative) indicate that the path must updated.
		private bool UpdatePath
		{
			get { return cornerRadius < 0; }
			set
			{
				if (value)
				{
					// The magnitude is kept. With a zero radius, -0f is not less than zero, so the
					// flag cannot be raised on a square rectangle.
					cornerRadius = -Math.Abs(cornerRadius);
				}
				else
				{
					cornerRadius = Math.Abs(cornerRadius);
				}
			}
		}

		/// <summary>
		/// The rounded path.
		/// </summary>
		private GraphicsPath RoundedPath
		{
			get
			{
				if (roundedPath == null)
				{
					roundedPath = new GraphicsPath();
				}
				// Rebuild only when flagged, always from the current Bounds.
				if (UpdatePath)
				{
					UpdatePath = false;
					roundedPath.Reset();
					AddRoundedRectangle(roundedPath, Bounds);
				}
				return roundedPath;
			}
		}

		/// <summary>
		/// Invokes the Changed event.
		/// </summary>
		/// <param name="type">A ChangeType value.</param>
		internal override void Changed(ChangeType type)
		{
			// Moving or resizing invalidates the rounded outline. Square rectangles keep no cache,
			// so nothing is flagged for them.
			if (type == ChangeType.Bounds && Rounded)
			{
				UpdatePath = true;
			}

			base.Changed(type);
		}

		/// <summary>
		/// Returns a copy of this shape.
		/// </summary>
		/// <returns>A copy of this shape.</returns>
		protected override Element CloneCore()
		{
			return new RectangleShape(this);
		}

		/// <summary>
		/// Converts the measure units of this shape from <b>PageUnits</b> to the specified ones.
		/// </summary>
		/// <param name="unit">The new target units.</param>
		/// <param name="scale">The factor used to scale the conversion.</param>
		/// <param name="conversion">The conversion multipliers.</param>
		protected internal sealed override void ConvertPage(GraphicsUnit unit, float scale, Scaling conversion)
		{
			base.ConvertPage(unit, scale, conversion);

			if (Rounded)
			{
				// Only the X conversion is applied. A factor of 0.5 turns a radius of 10 into 5,
				// and the setter marks the path for rebuild.
				CornerRadius *= conversion.X;
			}
		}
		
		/// <summary>
		/// Adds the path of this shape to the specified graphics path.
		/// </summary>
		/// <param name="path">The target path.</param>
		/// <param name="bounds">The shape rectangle.</param>
		protected sealed override void AddPathPoints(GraphicsPath path, RectangleF bounds)
		{
			if (Rounded)
			{
				// Passing false starts a new figure instead of joining the previous one.
				path.AddPath(RoundedPath, false);
			}
			else
			{
				path.AddRectangle(bounds);
			}
		}
		
		/// <summary>
		/// Draws the interior of this shape.
		/// </summary>
		/// <param name="graphics">A GDI+ Graphics object.</param>
		/// <param name="brush">The Brush to use.</param>
		protected override void DrawFill(Graphics graphics, Brush brush)
		{
			if (Rounded)
			{
				graphics.FillPath(brush, RoundedPath);
			}
			else
			{
				graphics.FillRectangle(brush, Bounds);
			}
		}
		
		/// <summary>
		/// Draws the edges of this shape.
		/// </summary>
		/// <param name="graphics">A GDI+ Graphics object.</param>
		/// <param name="pen">The Pen to use.</param>
		protected override void DrawEdge(Graphics graphics, Pen pen)
		{
			if (Rounded)
			{
				graphics.DrawPath(pen, RoundedPath);
			}
			else
			{
				RectangleF box = Bounds;
				graphics.DrawRectangle(pen, box.X, box.Y, box.Width, box.Height);
			}
		}

		/// <summary>
		/// Adds a rounded rectangle to the specified path.
		/// </summary>
		/// <param name="path">The target path.</param>
		/// <param name="bounds">The rectangle bounds.</param>
		private void AddRoundedRectangle(GraphicsPath path, RectangleF bounds)
		{
			float r = CornerRadius;
			
			// Adjust corner radius
			if (r > bounds.Width/2)
			{
				r = bounds.Width/2;
			}
			if (r > bounds.Height/2)
			{
				r = bounds.Height/2;
			}

			// Each corner arc is drawn inside a d by d square.
			float d = r*2;

			// The outline runs clockwise from the top edge. Each arc sweeps 90 degrees, starting
			// at 270, 0, 90 and 180 in turn, so every line ends where the next arc begins.
			path.AddLine(bounds.Left + r,	bounds.Top,				bounds.Right - r,	bounds.Top);
			path.AddArc(bounds.Right - d,	bounds.Top,				d,					d,					270,	90);
			path.AddLine(bounds.Right,		bounds.Top + r,			bounds.Right,		bounds.Bottom - r);
			path.AddArc(bounds.Right - d,	bounds.Bottom - d,		d,					d,					0,		90);
			path.AddLine(bounds.Right - r,	bounds.Bottom,			bounds.Left + r,	bounds.Bottom);
			path.AddArc(bounds.Left,		bounds.Bottom - d,		d,					d,					90,		90);
			path.AddLine(bounds.Left,		bounds.Bottom - r,		bounds.Left,		bounds.Top + r);
			path.AddArc(bounds.Left,		bounds.Top,				d,					d,					180,	90);
			// Joins the top-left arc back to the start of the top edge.
			path.CloseFigure();
		}
	}
}

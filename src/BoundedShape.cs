using System.Drawing;

using TorraNor.Drawing.Styles;

namespace TorraNor.Drawing
{
	/// <summary>
	/// A Shape whose geometry is a stored bounding rectangle.
	/// </summary>
	public abstract class BoundedShape : Shape
	{
		/// <summary>
		/// The bounds of new shapes.
		/// </summary>
		public static RectangleF DefaultBounds = new RectangleF(0, 0, 100, 100);

		/// <summary>
		/// The bounds are changed only through Bounds, so that every change raises
		/// Changed(ChangeType.Bounds).
		/// </summary>
		private RectangleF bounds;

		/// <summary>
		/// Initializes a new BoundedShape with the DefaultBounds.
		/// </summary>
		protected BoundedShape()
			: this(DefaultBounds)
		{
		}

		/// <summary>
		/// Initializes a new BoundedShape with the specified bounds.
		/// </summary>
		/// <param name="bounds">The bounds of the shape.</param>
		protected BoundedShape(RectangleF bounds)
		{
			// The field is set directly, so constructing a shape raises no Changed.
			this.bounds = bounds;
		}

		/// <summary>
		/// Initializes a new BoundedShape with the specified bounds, drawing its edge with the pen style.
		/// </summary>
		/// <param name="bounds">The bounds of the shape.</param>
		/// <param name="penStyle">The pen style.</param>
		protected BoundedShape(RectangleF bounds, PenStyle penStyle)
			: this(bounds)
		{
			// Only an edge is drawn when only a pen style is given. The brush-style constructors
			// likewise fill only.
			PenStyle = penStyle;
			DrawAction = ShapeDrawAction.Edge;
		}

		/// <summary>
		/// Initializes a new BoundedShape with the specified bounds, filling it with the brush style.
		/// </summary>
		/// <param name="bounds">The bounds of the shape.</param>
		/// <param name="brushStyle">The brush style.</param>
		protected BoundedShape(RectangleF bounds, BrushStyle brushStyle)
			: this(bounds)
		{
			BrushStyle = brushStyle;
			DrawAction = ShapeDrawAction.Fill;
		}

		/// <summary>
		/// Initializes a new BoundedShape with the specified bounds, drawing its edge with the pen style
		/// and filling it with the brush style.
		/// </summary>
		/// <param name="bounds">The bounds of the shape.</param>
		/// <param name="penStyle">The pen style.</param>
		/// <param name="brushStyle">The brush style.</param>
		protected BoundedShape(RectangleF bounds, PenStyle penStyle, BrushStyle brushStyle)
			: this(bounds)
		{
			PenStyle = penStyle;
			BrushStyle = brushStyle;
			DrawAction = ShapeDrawAction.EdgeAndFill;
		}

		/// <summary>
		/// Initializes a new BoundedShape as a copy of another.
		/// </summary>
		/// <param name="original">The shape to copy.</param>
		protected BoundedShape(BoundedShape original)
			: base(original)
		{
			this.bounds = original.bounds;
		}


		/// <summary>
		/// The upper-left corner of the Bounds.
		/// </summary>
		public override Vector Location
		{
			get { return (Vector)bounds.Location; }
			// Location and Size go through Bounds, so they share its equality check and raise a
			// single change.
			set { Bounds = new RectangleF(value, bounds.Size); }
		}

		/// <summary>
		/// The size of the Bounds.
		/// </summary>
		public override FSize Size
		{
			get { return (FSize)bounds.Size; }
			set { Bounds = new RectangleF(bounds.Location, value); }
		}

		/// <summary>
		/// The rectangle the shape fills, in its own coordinate system.
		/// </summary>
		public override RectangleF Bounds
		{
			get { return bounds; }
			set
			{
				// Setting equal bounds raises no change.
				if (bounds == value)
					return;

				bounds = value;
				Changed(ChangeType.Bounds);
			}
		}


		/// <summary>
		/// Converts the Bounds (and the properties) to a new page unit.
		/// </summary>
		protected internal override void ConvertPage(GraphicsUnit unit, float scale, Scaling conversion)
		{
			// The base converts the other properties first.
			base.ConvertPage(unit, scale, conversion);

			// An identity conversion leaves the bounds as they are and raises no change.
			if (!conversion.IsIdentity)
				Bounds = bounds * conversion;
		}
	}
}

using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;

using TorraNor.Drawing.Properties;
using TorraNor.Drawing.Styles;

namespace TorraNor.Drawing
{
	/// <summary>
	/// The base class of the Elements outlined by a path: the area is filled with the BrushStyle in force,
	/// the edge drawn with the PenStyle in force, and the Text drawn inside the Bounds with the TextStyle in force.
	/// </summary>
	public abstract class Shape : LeafElement
	{
		// Pixels added on each side of the pen when hit-testing an edge.
		private const float HitTolerance = 1f;

		// Pixels added around the drawn area for anti-aliasing.
		private const float AntiAliasMargin = 1f;

		// The miter limit of GDI+ pens (PenStyle has none).
		private const float MiterLimit = 10f;

		// The width, in device pixels, used with HitPathProperty.EdgePath.
		private float hitEdgeWidth;


		/// <summary>
		/// Initializes a new Shape that is filled and edged.
		/// </summary>
		protected Shape()
		{
			// Matches DefaultDrawAction, EdgeAndFill, so a new Shape does not serialize
			// DrawAction.
			flags.Filled = true;
			flags.Edged = true;
		}

		/// <summary>
		/// Initializes a new Shape as a copy of another.
		/// </summary>
		/// <param name="original">The Shape to copy.</param>
		protected Shape(Shape original)
			: base(original)
		{
		}


		/// <summary>
		/// Adds the outline of the Shape, scaled to the given bounds, to a path.
		/// </summary>
		/// <param name="path">The path to add to.</param>
		/// <param name="bounds">The rectangle the outline fills; usually Bounds.</param>
		protected abstract void AddPathPoints(GraphicsPath path, RectangleF bounds);

		/// <summary>
		/// Paints the interior of the Shape.
		/// </summary>
		protected abstract void DrawFill(Graphics graphics, Brush brush);

		/// <summary>
		/// Paints the edge of the Shape.
		/// </summary>
		protected abstract void DrawEdge(Graphics graphics, Pen pen);


		#region draw action

		/// <summary>
		/// Whether the edge, the interior, or both are drawn.
		/// </summary>
		[Category("Appearance")]
		[Description("Determines whether the edge, the interior, or both are drawn.")]
		public ShapeDrawAction DrawAction
		{
			get
			{
				// The setter never clears both flags, so these three values cover every state it
				// makes.
				if (!flags.Filled)
					return ShapeDrawAction.Edge;
				return flags.Edged ? ShapeDrawAction.EdgeAndFill : ShapeDrawAction.Fill;
			}
			set
			{
				// Values cast to ShapeDrawAction from undefined integers are rejected before any
				// flag changes.
				if (value != ShapeDrawAction.Edge && value != ShapeDrawAction.Fill && value != ShapeDrawAction.EdgeAndFill)
					throw new InvalidEnumArgumentException("value", (int)value, typeof(ShapeDrawAction));

				// No change notification is raised when the value is unchanged.
				if (value == DrawAction)
					return;

				flags.Filled = (value != ShapeDrawAction.Edge);
				flags.Edged = (value != ShapeDrawAction.Fill);
				Changed(ChangeType.Shape);
			}
		}

		/// <summary>
		/// Subclasses may override the default; ShouldSerializeDrawAction and ResetDrawAction
		/// compare against it.
		/// </summary>
		internal virtual ShapeDrawAction DefaultDrawAction
		{
			get { return ShapeDrawAction.EdgeAndFill; }
		}

		/// <summary>
		/// The component model finds ShouldSerialize and Reset methods by name, so they can stay
		/// private.
		/// </summary>
		private bool ShouldSerializeDrawAction()
		{
			return DrawAction != DefaultDrawAction;
		}

		private void ResetDrawAction()
		{
			DrawAction = DefaultDrawAction;
		}

		/// <summary>
		/// Whether the edge is drawn.
		/// </summary>
		[Browsable(false)]
		public bool Edged
		{
			get { return flags.Edged; }
		}

		#endregion draw action


		#region styles and text

		/// <summary>
		/// Modifies the appearance of the edge.
		/// </summary>
		[Category("Local Style")]
		[Description("Modifies the appearance of the edge.")]
		public PenStyle PenStyle
		{
			get { return InternalPenStyle; }
			set { InternalPenStyle = value; }
		}

		private bool ShouldSerializePenStyle()
		{
			return PenStyle != null && !PenStyle.IsDefault;
		}

		private void ResetPenStyle()
		{
			ResetProperty(PenStyleProperty.Key);
		}

		/// <summary>
		/// Modifies the appearance of the interior.
		/// </summary>
		[Category("Local Style")]
		[Description("Modifies the appearance of the interior.")]
		public BrushStyle BrushStyle
		{
			get { return InternalBrushStyle; }
			set { InternalBrushStyle = value; }
		}

		private bool ShouldSerializeBrushStyle()
		{
			return BrushStyle != null && !BrushStyle.IsDefault;
		}

		private void ResetBrushStyle()
		{
			ResetProperty(BrushStyleProperty.Key);
		}

		/// <summary>
		/// Modifies the appearance of the Text.
		/// </summary>
		[Category("Local Style")]
		[Description("Modifies the appearance of text.")]
		public TextStyle TextStyle
		{
			get { return InternalTextStyle; }
			set { InternalTextStyle = value; }
		}

		private bool ShouldSerializeTextStyle()
		{
			return TextStyle != null && !TextStyle.IsDefault;
		}

		private void ResetTextStyle()
		{
			ResetProperty(TextStyleProperty.Key);
		}

		/// <summary>
		/// The text drawn inside the Bounds with the TextStyle in force.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue("")]
		[Description("The text drawn inside the Shape with the TextStyle in force.")]
		public string Text
		{
			get
			{
				TextProperty text = (TextProperty)GetProperty(TextProperty.Key);
				return (text == null) ? "" : text.Text;
			}
			set
			{
				if (value == null)
					value = "";

				TextProperty text;
				// Empty text never inserts a property; it only clears one that exists, so a Shape
				// without text stays without one.
				if (value.Length == 0)
					text = (TextProperty)GetProperty(TextProperty.Key);
				else
					text = (TextProperty)GetOrInsertProperty(TextProperty.Key);

				if (text != null)
					text.Text = value;
			}
		}

		// The TextProperty of this Shape while it is in force on the context, if it has text.
		private TextProperty GetContextText(DrawContext context)
		{
			TextProperty text = context.TextProperty;
			// A TextProperty in force that belongs to another element, or that has no text, is
			// ignored.
			if (text == null || text.Parent != this || text.Text.Length == 0)
				return null;
			return text;
		}

		#endregion styles and text


		#region LeafElement pipeline

		internal override Rectangle ComputePixelBounds(DrawContext context)
		{
			Rectangle result = Rectangle.Empty;

			if (flags.Filled || flags.Edged)
			{
				using (GraphicsPath path = CreatePath(context.WorldToDeviceMatrix))
				{
					if (path.PointCount > 0)
					{
						RectangleF r = path.GetBounds();
						// One pixel is added for anti-aliasing, plus how far the edge paints. A
						// 3-pixel pen with round joins on a closed path gives 1 + 1.5 = 2.5 pixels
						// on each side.
						float margin = AntiAliasMargin;
						if (flags.Edged)
							margin += GetEdgeExtent(context.PenStyle, GetEdgeWidth(context), path);
						r.Inflate(margin, margin);
						result = CoordMath.RectangleToClipBounds(r);
					}
				}
			}

			TextProperty text = GetContextText(context);
			// Measuring text needs a Graphics. The bounds are kept on the property for
			// HitTestLeaf.
			if (text != null && context.Graphics != null)
			{
				Rectangle textBounds = context.GetPixelBounds(text.Text, Bounds);
				textBounds.Inflate(1, 1);
				text.PixelBounds = textBounds;
				// Rectangle.Union with an empty rectangle would stretch the result to the origin,
				// so an empty result is replaced instead.
				result = result.IsEmpty ? textBounds : Rectangle.Union(result, textBounds);
			}

			return result;
		}


		internal override void PrepareHitTest(DrawContext context)
		{
			HitPathProperty hitPath = context.HitPathProperty;
			if (hitPath == null || hitPath.Parent != this)
				hitPath = (HitPathProperty)GetOrInsertProperty(HitPathProperty.Key);

			// The paths from the previous preparation hold GDI+ resources, so they are disposed
			// before being replaced.
			if (hitPath.EdgePath != null)
			{
				hitPath.EdgePath.Dispose();
				hitPath.EdgePath = null;
			}
			if (hitPath.FillPath != null)
			{
				hitPath.FillPath.Dispose();
				hitPath.FillPath = null;
			}

			GraphicsPath path = CreatePath(context.WorldToDeviceMatrix);
			// With nothing to hit, both paths stay null and the new path is disposed here.
			if (path.PointCount == 0 || !(flags.Filled || flags.Edged))
			{
				path.Dispose();
				return;
			}

			if (flags.Filled)
				hitPath.FillPath = path;
			if (flags.Edged)
				hitPath.EdgePath = flags.Filled ? (GraphicsPath)path.Clone() : path;

			// One tolerance pixel is added on each side, so a 3-pixel pen is hit-tested at 5.
			hitEdgeWidth = GetEdgeWidth(context) + 2 * HitTolerance;
		}


		internal override bool HitTestLeaf(Point point)
		{
			// not prepared yet, or changed since: test the current geometry
			HitPathProperty hitPath = (HitPathProperty)GetProperty(HitPathProperty.Key);
			if (hitPath == null || flags.HitPath)
				return HitTestGeometry(point);

			PointF p = point;
			if (hitPath.FillPath != null && hitPath.FillPath.IsVisible(p))
				return true;
			if (hitPath.EdgePath != null && IsOutlineHit(hitPath.EdgePath, p, hitEdgeWidth))
				return true;

			TextProperty text = (TextProperty)GetProperty(TextProperty.Key);
			return text != null && text.Text.Length != 0 && text.PixelBounds.Contains(point);
		}


		internal override void DrawLeaf(DrawContext context)
		{
			Graphics graphics = context.Graphics;

			if (flags.Filled)
			{
				try
				{
					// Degenerate geometry is skipped, so a failing fill still lets the edge and
					// text draw. Other exceptions propagate.
					DrawFill(graphics, context.Brush);
				}
				catch (Exception e) when (IsDegenerateGeometry(e))
				{
				}
			}

			if (flags.Edged)
			{
				try
				{
					DrawEdge(graphics, context.Pen);
				}
				catch (Exception e) when (IsDegenerateGeometry(e))
				{
				}
			}

			TextProperty text = GetContextText(context);
			if (text != null)
				context.DrawString(text.Text, Bounds);
		}

		#endregion LeafElement pipeline


		#region geometry helpers

		// GDI+ refuses empty or huge geometry (e.g. a pie of zero width); such a Shape draws nothing.
		private static bool IsDegenerateGeometry(Exception e)
		{
			return e is ArgumentException || e is ExternalException || e is OverflowException;
		}

		// The outline of the Shape in its Bounds, transformed by the matrix.
		private GraphicsPath CreatePath(Matrix matrix)
		{
			GraphicsPath path = new GraphicsPath();
			try
			{
				AddPathPoints(path, Bounds);
			}
			catch (Exception e) when (IsDegenerateGeometry(e))
			{
				// Drops any points added before the failure. An empty path means the Shape draws
				// and hits nothing.
				path.Reset();
			}

			if (path.PointCount > 0)
				path.Transform(matrix);
			return path;
		}

		// Hit-tests the current geometry, when the Shape has not been prepared since it changed.
		private bool HitTestGeometry(Point point)
		{
			// An unattached Shape, or one that draws neither edge nor fill, is never hit here.
			if (parent == null || !(flags.Filled || flags.Edged))
				return false;

			FMatrix toDevice = GetElementToDeviceMatrix();
			using (Matrix matrix = toDevice.GetMatrix())
			using (GraphicsPath path = CreatePath(matrix))
			{
				if (path.PointCount == 0)
					return false;

				PointF p = point;
				if (flags.Filled && path.IsVisible(p))
					return true;
				return flags.Edged && IsOutlineHit(path, p, GetOwnEdgeWidth(toDevice) + 2 * HitTolerance);
			}
		}

		private static bool IsOutlineHit(GraphicsPath path, PointF point, float width)
		{
			using (Pen pen = new Pen(Color.Black, width))
			{
				// Round joins keep the hit band at corners within the pen width, with no miter
				// spikes.
				pen.LineJoin = LineJoin.Round;
				return path.IsOutlineVisible(point, pen);
			}
		}

		// The width in device pixels of the pen in force (PenWidthFudge is the size of a pixel in pen units).
		private static float GetEdgeWidth(DrawContext context)
		{
			float width = context.PenStyle.Width;
			if (width <= 0)
				return 1f;

			float fudge = context.PenWidthFudge;
			// The width in pixels is width / fudge, at least 1: width 0.5 with fudge 0.25 gives 2.
			// A fudge of 0 or less leaves the width as it is.
			return Math.Max(1f, (fudge > 0) ? width / fudge : width);
		}

		// The width in device pixels of the Shape's own PenStyle, for a Shape that has not been prepared.
		private float GetOwnEdgeWidth(FMatrix toDevice)
		{
			PenStyle penStyle = InternalPenStyle;
			if (penStyle == null || penStyle.Width <= 0)
				return 1f;

			float scale;
			if (penStyle.TransformWidth)
			{
				// The square root of the absolute determinant is the geometric mean of the axis
				// scales: M11 = 4 and M22 = 1 give 2. Abs keeps mirrored matrices positive.
				scale = (float)Math.Sqrt(Math.Abs(toDevice.M11 * toDevice.M22 - toDevice.M12 * toDevice.M21));
			}
			else
			{
				Scaling pageToDevice = GetPageToDeviceScaling();
				scale = Math.Min(pageToDevice.X, pageToDevice.Y);
			}
			return Math.Max(1f, penStyle.Width * scale);
		}

		// How far (device pixels) the edge paints beyond the path: half the pen, more at miter joins and caps.
		private static float GetEdgeExtent(PenStyle penStyle, float width, GraphicsPath devicePath)
		{
			float half = width / 2;
			float extent = half;

			// Miter joins can spike out to MiterLimit half-widths, so a 4-pixel pen reaches 20
			// pixels.
			bool miter = width > 1 && (penStyle.LineJoin == LineJoin.Miter || penStyle.LineJoin == LineJoin.MiterClipped);
			if (miter)
				extent = half * MiterLimit;

			// an open figure ends without a CloseSubpath mark on its last point
			bool open = false;
			byte[] types = devicePath.PathTypes;
			for (int i = 0; i < types.Length; i++)
			{
				// A point is last in its figure when the array ends or the next point starts a
				// figure; the mask strips the flag bits.
				bool last = i + 1 == types.Length || (types[i + 1] & (byte)PathPointType.PathTypeMask) == (byte)PathPointType.Start;
				if (last && (types[i] & (byte)PathPointType.CloseSubpath) == 0)
					open = true;
			}

			if (open)
			{
				extent = Math.Max(extent, GetCapExtent(penStyle.StartCap, half, width));
				extent = Math.Max(extent, GetCapExtent(penStyle.EndCap, half, width));
			}
			return extent;
		}

		// How far (device pixels) a line cap paints beyond the end of an open figure.
		private static float GetCapExtent(LineCap cap, float half, float width)
		{
			switch (cap)
			{
				case LineCap.Square:
					// A square cap reaches half the width past the end and sideways, so its corner
					// lies about 1.41 half-widths away; 1.5 covers it.
					return half * 1.5f;

				case LineCap.SquareAnchor:
				case LineCap.RoundAnchor:
				case LineCap.DiamondAnchor:
				case LineCap.ArrowAnchor:
					// Anchor caps are drawn larger than the pen: width 1 gives 4 pixels.
					return Math.Max(width, 2f) * 2f;

				case LineCap.Custom:
					// Custom caps have no size known here, so at least 10 pixels are allowed.
					return Math.Max(width, 1f) * 10f;

				default:
					return half;
			}
		}

		#endregion geometry helpers
	}
}

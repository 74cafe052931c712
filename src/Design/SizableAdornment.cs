/*
 * Draws a selection frame around a pixel rectangle with small square grab handles, and tells which
 * handle or part of the frame a pixel point falls on. The float bounds decides which handles
 * exist: zero height drops the top and bottom handles, zero width drops the left and right ones,
 * and corner handles need both sizes non-zero. Draw and GetHitTest build the handle squares from
 * the same properties over dcBounds, so what is drawn and what is hit stay in step. When
 * ResizeAllowed is false only the frame is drawn and hit.
 */
using System.Drawing;
using System.Windows.Forms;

using EnvDTE;

namespace TorraNor.Drawing.Design {
	class SizableAdornment : RectangularAdornment {
		/// <summary>
		/// The frame comes from dcBounds converted from device to pixel coordinates; bounds is kept
		/// unconverted and is used only to choose which handles appear.
		/// </summary>
		public SizableAdornment(RectangleF dcBounds, RectangleF bounds, DesignerOperations allowedOperations)
			: base(null, CoordMath.RectangleDeviceToPixel(dcBounds)) {

			this.bounds = bounds;
			this.allowedOperations = allowedOperations;
		}

		/// <summary>
		/// The frame comes from the element's device bounds, while the given bounds decides which
		/// handles show; allowedOperations is not assigned by this constructor.
		/// </summary>
		public SizableAdornment(Element element, RectangleF bounds)
			: base(element, CoordMath.RectangleDeviceToPixel(element.DeviceBounds)) {
			this.bounds = bounds;
		}

		/// <summary>
		/// Adds one pixel to the outside rectangle's width and height so the right and bottom edges
		/// are covered. For example, with a handle size of 6, a handle outline drawn at Right - 3
		/// with width 6 reaches pixel Right + 3, and OutsideRect alone stops just before that
		/// pixel.
		/// </summary>
		public override Rectangle PixelBounds {
			get {
				Rectangle r = OutsideRect;
				r.Width += 1;
				r.Height += 1;
				return r;
			}
		}

		public RectangleF Bounds {
			get { return bounds; }
		}

		Rectangle OutsideRect {
			get {
				Rectangle r = this.dcBounds;
				// Grows the frame by half a handle on every side, so the handle squares centred on
				// the corners and edge midpoints fall inside it.
				r.Inflate(Adornment.grabHandleSize / 2, Adornment.grabHandleSize / 2);
				return r;
			}
		}

		bool HeightChangeable {
			// A zero height in bounds means the height can't be changed, so the top and bottom
			// handles are neither drawn nor hit.
			get { return bounds.Height != 0; }
		}

		bool WidthChangeable {
			get { return bounds.Width != 0; }
		}

		bool CornersEnabled {
			get { return HeightChangeable && WidthChangeable; }
		}

		public override void Draw(Graphics graphics) {
			// The frame pen is 5 pixels wide and half transparent, so it straddles the frame edge.
			graphics.DrawRectangle(sizableFramePen, dcBounds);

			if (!ResizeAllowed)
				return;

			if (HeightChangeable) {
				this.DrawGrabHandle(graphics, CenterTop);
				this.DrawGrabHandle(graphics, CenterBottom);
			}

			if (WidthChangeable) {
				this.DrawGrabHandle(graphics, LeftCenter);
				this.DrawGrabHandle(graphics, RightCenter);
			}

			if (CornersEnabled) {
				this.DrawGrabHandle(graphics, LeftTop);
				this.DrawGrabHandle(graphics, RightTop);
				this.DrawGrabHandle(graphics, LeftBottom);
				this.DrawGrabHandle(graphics, RightBottom);
			}
		}

		public override HitResult GetHitTest(Point p) {
			// Only a band about one handle wide that straddles the frame edge counts as a hit;
			// points outside it, and the interior shrunk by half a handle, both return None.
			if (!OutsideRect.Contains(p))
				return HitResult.None;

			Rectangle inside = this.dcBounds;
			inside.Inflate(-Adornment.grabHandleSize / 2, -Adornment.grabHandleSize / 2);
			if (inside.Contains(p))
				return HitResult.None;

			// Without resize permission, any point in the band is reported as the frame itself.
			if (!ResizeAllowed)
				return HitResult.SelectionFrame;

			// Corners are tested before edge handles, so on a very small frame where handles
			// overlap, the corner wins.
			if (CornersEnabled) {
				if (LeftTop.Contains(p))
					return HitResult.HandleLeftTop;
				if (RightTop.Contains(p))
					return HitResult.HandleRightTop;
				if (LeftBottom.Contains(p))
					return HitResult.HandleLeftBottom;
				if (RightBottom.Contains(p))
					return HitResult.HandleRightBottom;
			}

			if (WidthChangeable) {
				if (LeftCenter.Contains(p))
					return HitResult.HandleLeftCenter;
				if (RightCenter.Contains(p))
					return HitResult.HandleRightCenter;
			}

			if (HeightChangeable) {
				if (CenterTop.Contains(p))
					return HitResult.HandleCenterTop;
				if (CenterBottom.Contains(p))
					return HitResult.HandleCenterBottom;
			}

			// The point is in the band but on no enabled handle.
			return HitResult.SelectionFrame;
		}

		void DrawGrabHandle(Graphics graphics, Rectangle handle) {
			graphics.FillRectangle(Brushes.White, handle);
			graphics.DrawRectangle(Pens.Black, handle);
		}

		/// <summary>
		/// Each handle is a grabHandleSize square centred on a corner or edge midpoint of dcBounds,
		/// using integer division. For example, with dcBounds (10, 10, 40, 20) and a size of 6,
		/// LeftTop is (7, 7, 6, 6) and CenterTop is (27, 7, 6, 6).
		/// </summary>
		Rectangle LeftTop {
			get {
				return new Rectangle(
					dcBounds.Left - Adornment.grabHandleSize / 2, dcBounds.Top - Adornment.grabHandleSize / 2,
					Adornment.grabHandleSize, Adornment.grabHandleSize);
			}
		}

		Rectangle CenterTop {
			get {
				return new Rectangle(
					dcBounds.Left + dcBounds.Width / 2 - Adornment.grabHandleSize / 2, dcBounds.Top - Adornment.grabHandleSize / 2,
					Adornment.grabHandleSize, Adornment.grabHandleSize);
			}
		}

		Rectangle RightTop {
			get {
				return new Rectangle(
					dcBounds.Right - Adornment.grabHandleSize / 2, dcBounds.Top - Adornment.grabHandleSize / 2,
					Adornment.grabHandleSize, Adornment.grabHandleSize);
			}
		}

		Rectangle LeftCenter {
			get {
				return new Rectangle(
					dcBounds.Left - Adornment.grabHandleSize / 2, dcBounds.Top + dcBounds.Height / 2 - Adornment.grabHandleSize / 2,
					Adornment.grabHandleSize, Adornment.grabHandleSize);
			}
		}

		Rectangle RightCenter {
			get {
				return new Rectangle(
					dcBounds.Right - Adornment.grabHandleSize / 2, dcBounds.Top + dcBounds.Height / 2 - Adornment.grabHandleSize / 2,
					Adornment.grabHandleSize, Adornment.grabHandleSize);
			}
		}

		Rectangle LeftBottom {
			get {
				return new Rectangle(
					dcBounds.Left - Adornment.grabHandleSize / 2, dcBounds.Bottom - Adornment.grabHandleSize / 2,
					Adornment.grabHandleSize, Adornment.grabHandleSize);
			}
		}

		Rectangle CenterBottom {
			get {
				return new Rectangle(
					dcBounds.Left + dcBounds.Width / 2 - Adornment.grabHandleSize / 2, dcBounds.Bottom - Adornment.grabHandleSize / 2,
					Adornment.grabHandleSize, Adornment.grabHandleSize);
			}
		}

		Rectangle RightBottom {
			get {
				return new Rectangle(
					dcBounds.Right - Adornment.grabHandleSize / 2, dcBounds.Bottom - Adornment.grabHandleSize / 2,
					Adornment.grabHandleSize, Adornment.grabHandleSize);
			}
		}

		/// <summary>
		/// All instances share one static pen for the frame outline.
		/// </summary>
		static Pen sizableFramePen = new Pen(Color.FromArgb(128, Color.CornflowerBlue), 5f);

		RectangleF bounds;
	}
}

/*
 * Shows a rotation arrow and a shear line that start from a reference point, with a small circle
 * drawn on that point, and tells which of these a device point hits. One Initialize overload sets
 * the reference point, the two angles and the arm length in picture coordinates, either directly
 * or from an element's transform to the picture. Each draw or hit test converts these values to
 * device coordinates through the parent view's Picture, so the adornment follows zoom and
 * scrolling without being set up again. The rotation arm points along rotationAngle, and the shear
 * arm points along shearAngle turned by 180 degrees.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace TorraNor.Drawing.Design {
	class SpinAdornment : ElementAdornment {
		/// <summary>
		/// The arm is extended by this amount beyond the shape, so its end lies outside the shape's
		/// outline.
		/// </summary>
		const int lengthAddition = 30;
		const int arrowWidth = 4;
		const int arrowHeight = 4;

		public SpinAdornment(RootDesignerView parent)
			: base(null) { 
			
			this.parent = parent;
		}

		public void Initialize(RectangleF bounds, float rotationAngle, float shearAngle) {
			// Uses the centre of bounds as the reference point. For example, bounds (0, 0, 60, 80)
			// gives reference (30, 40) and an arm length of 100 / 2 + 30 = 80.
			Initialize(bounds, (Vector)bounds.Location + new Vector(bounds.Size) / 2, rotationAngle, shearAngle);
		}

		public void Initialize(RectangleF bounds, Vector reference, float rotationAngle, float shearAngle) {
			Initialize(reference, rotationAngle, shearAngle);
			this.length = (float)(new Vector(bounds.Size).Length / 2 + lengthAddition);
		}

		/// <summary>
		/// Leaves length unchanged, so calling this overload directly keeps the arm length from the
		/// previous setup.
		/// </summary>
		public void Initialize(Vector reference, float rotationAngle, float shearAngle) {
			this.element = null;
			this.reference = reference;
			this.rotationAngle = rotationAngle;
			this.shearAngle = shearAngle;
		}

		public void Initialize(Element element) {
			this.element = element;
			// The angles come from the element's combined transform to the picture, so the arms
			// show the element's current rotation and shear.
			FMatrix matrix = element.GetElementToAncestorMatrix(parent.Picture);
			this.rotationAngle = (float)matrix.RotationAngle;
			this.shearAngle = (float)matrix.ShearAngle;
			this.reference = matrix.TransformPoint(element.TransformationReferencePoint);

			RectangleF bounds = element.Bounds;
			double width = matrix.TransformVector(new Vector(bounds.Width, 0)).Length;
			double height = matrix.TransformVector(new Vector(0, bounds.Height)).Length;
			// The arm length is the mean of the transformed width and height, not the half
			// diagonal that the bounds overload uses.
			length = (float)(width + height) / 2;
			// Converts lengthAddition from device units into picture units through the inverse
			// device matrix, so the overhang stays the same on screen at any zoom.
			length += (float)parent.Picture.GetElementToDeviceMatrix().Inverse.TransformVector(new Vector(lengthAddition, 0)).Length;
		}
		
		public override Rectangle PixelBounds {
			get {
				Vector referenceDevice = DeviceReferencePoint;
				Vector rotationEnd = RotationEnd;

				// Finds the device-space box that holds the reference point and both arm ends.
				float left = rotationEnd.X < referenceDevice.X ? rotationEnd.X : referenceDevice.X;
				float top = rotationEnd.Y < referenceDevice.Y ? rotationEnd.Y : referenceDevice.Y;
				float right = rotationEnd.X > referenceDevice.X ? rotationEnd.X : referenceDevice.X;
				float bottom = rotationEnd.Y > referenceDevice.Y ? rotationEnd.Y : referenceDevice.Y;

				Vector shearEnd = ShearEnd;

				left = shearEnd.X < left ? shearEnd.X : left;
				top = shearEnd.Y < top ? shearEnd.Y : top;
				right = shearEnd.X > right ? shearEnd.X : right;
				bottom = shearEnd.Y > bottom ? shearEnd.Y : bottom;

				// Pads the box on every side so that parts drawn past the line ends, such as the
				// end caps and the circle, fall inside, as long as they stay within this margin.
				const float border = 14;

				RectangleF boundingRectangle = new RectangleF(left - border, top - border, right - left + border * 2, bottom - top + border * 2 + 1);
				CoordMath.SynchronizeConversion(PixelOffsetMode.Default);
				return CoordMath.RectangleToClipBounds(boundingRectangle);
			}
		}

		public override void Draw(Graphics graphics) {
			// antialiasing for AdjustableArrowCap and FillEllipse/DrawEllipse
			SmoothingMode savedSmoothingMode = graphics.SmoothingMode;
			graphics.SmoothingMode = SmoothingMode.AntiAlias;

			Vector referenceDevice = DeviceReferencePoint;

			// The shear arm is drawn first and the rotation arm on top of it; the circle comes
			// last and covers where both lines start.
			graphics.DrawLine(shearPen, referenceDevice, ShearEnd);
			graphics.DrawLine(rotationPen, referenceDevice, RotationEnd);

			RectangleF circle = EllipseBoundary;
			graphics.FillEllipse(Brushes.White, circle);
			graphics.DrawEllipse(Pens.Black, circle);

			graphics.SmoothingMode = savedSmoothingMode;
		}

		public override HitResult GetHitTest(Point p) {
			Vector referenceDevice = DeviceReferencePoint;
			// One static path is shared by all instances and rebuilt for each test. Because the
			// rotation arm is tested first, it wins where the two arms overlap near the reference
			// point.
			hitPath.Reset();
			hitPath.AddLine(referenceDevice, RotationEnd);
			// The 5-wide test pens give a hit band wider than the 3-wide drawn lines; their end
			// caps match the drawn caps, so clicks on a cap count too.
			if (hitPath.IsOutlineVisible(p, widenRotationPen))
				return HitResult.RotationAdornment;

			hitPath.Reset();
			hitPath.AddLine(referenceDevice, ShearEnd);
			if (hitPath.IsOutlineVisible(p, widenShearPen))
				return HitResult.ShearAdornment;

			hitPath.Reset();
			RectangleF circle = EllipseBoundary;
			hitPath.AddEllipse(circle);
			// The circle's outline and its interior both count as rotation.
			if (hitPath.IsOutlineVisible(p, widenRotationPen) || hitPath.IsVisible(p))
				return HitResult.RotationAdornment;

			return HitResult.None;
		}

		public Vector ReferencePoint {
			get { return reference; }
		}

		Vector DeviceReferencePoint {
			get { return PointToDevice(reference); }
		}

		public float RotationAngle {
			get { return rotationAngle; }
		}

		public float ShearAngle {
			get { return shearAngle; }
		}

		Vector RotationEnd {
			get { return PointToDevice(reference + new Vector(length, 0).Rotate(rotationAngle)); }
		}

		Vector ShearEnd {
			// Adding 180 degrees points the shear arm away from the reference in the opposite
			// direction to the rotation arm when both angles are equal.
			get { return PointToDevice(reference + new Vector(length, 0).Rotate(shearAngle + 180)); }
		}

		RectangleF EllipseBoundary {
			get {
				Vector referenceDevice = DeviceReferencePoint;
				return new RectangleF(referenceDevice.X - circleDiameter / 2, referenceDevice.Y - circleDiameter / 2, circleDiameter, circleDiameter);
			}
		}

		Vector PointToDevice(Vector p) {
			return parent.Picture.PointChildToDevice(p);
		}

		/// <summary>
		/// The widen pens are never drawn with, so their colour doesn't matter; only their width
		/// and caps affect hit testing.
		/// </summary>
		static readonly Pen rotationPen, widenRotationPen, shearPen, widenShearPen;
		static readonly GraphicsPath hitPath = new GraphicsPath();
		static readonly int circleDiameter = Adornment.grabHandleSize;

		RootDesignerView parent;
		Vector reference;
		float rotationAngle;
		float length;
		float shearAngle;

		static SpinAdornment() {
			rotationPen = new Pen(Color.FromArgb(128, 40, 230, 64), 3f);
			rotationPen.CustomEndCap = new AdjustableArrowCap(arrowWidth, arrowHeight, true);

			widenRotationPen = new Pen(Color.White, 5f);
			widenRotationPen.CustomEndCap = new AdjustableArrowCap(arrowWidth, arrowHeight, true);	// fill

			shearPen = new Pen(Color.FromArgb(128, 160, 149, 242), 3f);
			shearPen.Width = 3f;
			GraphicsPath shearGP = new GraphicsPath();
			// A diamond-shaped cap, 1 wide and 2 long in line-width units; WidthScale then makes
			// it 1.5 times wider.
			shearGP.AddPolygon(new PointF[] { new PointF(0, 0), new PointF(-0.5f, 1), new PointF(0, 2) , new PointF(0.5f, 1) });
			CustomLineCap shearLC = new CustomLineCap(null, shearGP);
			shearLC.WidthScale = 1.5f;
			shearPen.CustomEndCap = shearLC;
			widenShearPen = new Pen(Color.White, 5f);
			widenShearPen.CustomEndCap = shearLC;
			shearLC.Dispose();
			shearGP.Dispose();
		}
	}
}

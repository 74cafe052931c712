/*
 * Represents a 2D affine transform as a value of six floats in the same order as GDI+ Matrix.
 * Points map as row vectors: x' = x*m11 + y*m21 + dx and y' = x*m12 + y*m22 + dy. Constructors
 * build scaling, shearing and rotation about a reference point. Scale, Rotate and Shear return
 * this times the new matrix, so the added step is applied after the existing one. The instance
 * itself is changed only by Reset and the property setters, and equality compares all six fields
 * exactly.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace TorraNor.Drawing {

	// This is the Drawing namespace's replacement for System.Drawing.Drawing2D.Matrix.
	// It is a value type, unlike the former.
	// It is not tied to a Graphics instance (there is no Graphics.MultiplyTransform like method).
	
	public struct FMatrix {
		
        public const float MinDeterminant = float.NegativeInfinity;

        /// <summary>
        /// Maps every point to itself; IsIdentity and the zero-angle rotation constructor compare
        /// against or copy this value.
        /// </summary>
        public static readonly FMatrix Identity = new FMatrix(1, 0, 0, 1, 0, 0);
		
        private float m11;
        private float m12;
        private float m21;
        private float m22;
        private float dx;
        private float dy;
		
        public FMatrix(float m11, float m12, float m21, float m22, float dx, float dy) {
            this.m11 = m11;
            this.m12 = m12;
            this.m21 = m21;
            this.m22 = m22;
            this.dx = dx;
            this.dy = dy;
        }

		
        public FMatrix(Scaling scaling) : this(scaling, Vector.Empty) {
        }
		
		
        /// <summary>
        /// Scales about the reference point and keeps that point fixed through dx = x - sx*x.
        /// Example: a scale of 2 about (10, 0) gives dx = 10 - 20 = -10, so (10, 0) maps to 20 - 10
        /// = 10.
        /// </summary>
        public FMatrix(Scaling scaling, Vector reference) {
            m11 = scaling.X;
            m12 = 0;
            m21 = 0;
            m22 = scaling.Y;
            // Transform the reference point by the matrix
            float x = reference.X;
            float y = reference.Y;
            dx = x - m11 * x;
            dy = y - m22 * y;
        }
		
		
        public FMatrix(ScalingTranslation st) {
            m11 = st.ScaleX;
            m12 = 0;
            m21 = 0;
            m22 = st.ScaleY;
            dx = st.OffsetX;
            dy = st.OffsetY;
        }
		
		
        /// <summary>
        /// Shear puts shearX in m21 and shearY in m12, so x' = x + shearX*y + dx. The offsets
        /// cancel the shear at the reference point. Example: shearX 0.5 about (0, 4) gives dx = -2,
        /// and (0, 4) maps to 0 + 2 - 2 = 0.
        /// </summary>
        public FMatrix(float shearX, float shearY, Vector reference) {
            m11 = 1;
            m12 = shearY;
            m21 = shearX;
            m22 = 1;
			dx = -shearX * reference.Y;
			dy = -shearY * reference.X;
        }
		
		
        public FMatrix(float angle, Vector reference) {
			if (angle == 0) {
				this = FMatrix.Identity;
				return;
			}
            // Clockwize angle
            double radians = angle * Math.PI / 180.0;
            // Rotation matrix
            double cosX;
            // Angles of 90 and 270 force cos to exactly 0, and 180 and 360 force sin to exactly 0.
            // Math.Cos and Math.Sin of those radians return tiny non-zero values, which would
            // leave residue in the matrix and make IsScaleTranslateOnly false.
            if (angle == 90 || angle == 270) {
                cosX = 0;
            }
            else {
                cosX = Math.Cos(radians);
            }
            double sinX;
            if (angle == 180 || angle == 360) {
                sinX = 0;
            }
            else {
                sinX = Math.Sin(radians);
            }
			m11 = (float) cosX;
			m12 = (float) sinX;
			m21 = (float) -sinX;
			m22 = (float) cosX;
			// Transform the reference point by the matrix
            float x = reference.X;
            float y = reference.Y;
			// The offsets keep the reference fixed. Example: 90 degrees about (1, 0) gives cos 0
			// and sin 1, so dx = 1 and dy = -1. The point (1, 0) then maps to (0 + 1, 1 - 1) = (1,
			// 0).
			this.dx = (float) (x - cosX * x + sinX * y);
			this.dy = (float) (y - cosX * y - sinX * x);
        }
		
		
        /// <summary>
        /// Copies Matrix.Elements in the order m11, m12, m21, m22, dx, dy; the GDI+ Matrix is not
        /// referenced afterwards.
        /// </summary>
        public FMatrix(Matrix matrix) {
            float[] e = matrix.Elements;
            m11 = e[0];
            m12 = e[1];
            m21 = e[2];
            m22 = e[3];
            dx = e[4];
            dy = e[5];
        }

		
        /// <summary>
        /// Returns a new GDI+ Matrix on each call. It is IDisposable, and the caller owns and
        /// disposes it.
        /// </summary>
        public Matrix GetMatrix() {
            return new Matrix(m11, m12, m21, m22, dx, dy);
        }
		
        
        public float M11 {
            get {
                return m11;
            }
            set {
                m11 = value;
            }
        }
		

		public float M12 {
            get {
                return m12;
            }
            set {
                m12 = value;
            }
        }
		
		
        public float M21 {
            get {
                return m21;
            }
            set {
                m21 = value;
            }
        }
		
		
        public float M22 {
            get {
                return m22;
            }
            set {
                m22 = value;
            }
        }
		
		
        public float OffsetX {
            get {
                return dx;
            }
            set {
                dx = value;
            }
        }
		
		
        public float OffsetY {
            get {
                return dy;
            }
            set {
                dy = value;
            }
        }
		
		
        public Vector Offset {
            get {
                return new Vector(dx, dy);
            }
            set {
                dx = value.X;
                dy = value.Y;
            }
        }
		
		
        /// <summary>
        /// Uses exact float equality, so a matrix that differs from identity only by rounding is
        /// not treated as identity.
        /// </summary>
        public bool IsIdentity {
            get {
                return this == FMatrix.Identity;
            }
        }
		
		
        public Vector XBasis {
            get {
                return new Vector(m11, m12);
            }
        }
		
		
        public Vector YBasis {
            get {
                return new Vector(m21, m22);
            }
        }
		
		
        /// <summary>
        /// RotationAngle is the angle of the image of the x axis (m11, m12), and ShearAngle that of
        /// the image of the y axis (m21, m22). Both are read through Vector.DegreeAngle.
        /// </summary>
        public double RotationAngle {
            get {
                return XBasis.DegreeAngle;
            }
        }
		
		
        public double ShearAngle {
            get {
                return YBasis.DegreeAngle;
            }
        }

		
        /// <summary>
        /// A 180-degree rotation still qualifies, because the constructor forces sin to 0 and only
        /// the signs of m11 and m22 change.
        /// </summary>
        public bool IsScaleTranslateOnly {
            get {
                return m12 == 0 && m21 == 0;
            }
        }
		
		
        /// <summary>
        /// Compares the squared lengths of the two basis rows exactly. A scale of (2, -2) counts as
        /// equal, while (2, 3) gives 4 against 9 and counts as unequal.
        /// </summary>
        public bool IsUnequalScale {
            get {
                return XBasis.LengthSquared != YBasis.LengthSquared;
            }
        }
		
		
         public bool IsInvertible {
             get {
                return Determinant != 0;
             }
         }
		
		
        /// <summary>
        /// m11*m22 - m12*m21 is the area factor of the transform. Zero means the plane collapses
        /// onto a line or point, so IsInvertible is false.
        /// </summary>
        private float Determinant {
            get {
                return (float) (m11 * m22 - m12 * m21);
            }
        }
		
		
        // Calling this method if the matrix is not invertible will cause a division by zero.
        public FMatrix Inverse {
            get {
                if (IsIdentity)
                    return this;
					
                float det = Determinant;
                if (Math.Abs(det) < MinDeterminant)
                    det = MinDeterminant * (det < 0 ? -1 : 1);
				
                // Inverts the 2x2 part by its adjugate over det, then sends the negated offset
                // through that inverse. Example: scale 2 with offset (4, 0) gives n11 = 0.5 and
                // ndx = -2. Then 4 maps to 12 forward and 12 maps back to 12*0.5 - 2 = 4.
                float n11 = m22 / det;
                float n12 = -m12 / det;
                float n21 = -m21 / det;
                float n22 = m11 / det;
                float ndx = -n11 * dx - n21 * dy;
                float ndy = -n12 * dx - n22 * dy;
				
                return new FMatrix(n11, n12, n21, n22, ndx, ndy);
            }
        }
		

		/// <summary>
		/// Because FMatrix is a struct, only the variable Reset is called on changes, not earlier
		/// copies of it.
		/// </summary>
		public void Reset() {
			this = FMatrix.Identity;
		}
		
		
        public FMatrix Multiply(FMatrix matrix) {
            return this * matrix;
        }
	
	
		/// <summary>
		/// Rotates about the origin, and the result applies the rotation after this transform.
		/// </summary>
		public FMatrix Rotate(float angle) {
            FMatrix other = new FMatrix(angle, Vector.Empty);
			return this * other;
		}


		public FMatrix RotateAt(float angle, Vector reference) {
			if (angle == 0)
				return this;
            FMatrix other = new FMatrix(angle, reference);
			return this * other;
		}
		
		
        public FMatrix Scale(float scaleX, float scaleY) {
            return Scale(new Scaling(scaleX, scaleY));
        }
		
		
        public FMatrix Scale(Scaling scaling) {
            return this * new FMatrix(scaling);
        }
		
		
        public FMatrix ScaleAt(Scaling scaling, Vector reference) {
            return this * new FMatrix(scaling, reference);
        }

		
        public FMatrix Shear(float shearX, float shearY) {
            return this * new FMatrix(shearX, shearY, Vector.Empty);
        }
		
		
        public FMatrix ShearAt(float shearX, float shearY, Vector reference) {
            return this * new FMatrix(shearX, shearY, reference);
        }
		
		
        /// <summary>
        /// Adding straight to dx and dy equals appending a translation after this transform, so the
        /// offset is not scaled or rotated by the linear part.
        /// </summary>
        public FMatrix Translate(float offsetX, float offsetY) {
            return new FMatrix(m11, m12, m21, m22, dx + offsetX, dy + offsetY);
		}


		public FMatrix Translate(Vector offset) {
            return new FMatrix(m11, m12, m21, m22, dx + offset.X, dy + offset.Y);
        }
	

		public Vector TransformPoint(Vector point) {
			float x = point.X;
			float y = point.Y;
			return new Vector(
				x * m11 + y * m21 + dx,
				x * m12 + y * m22 + dy
				);				
		}
		
		
		/// <summary>
		/// Unlike TransformPoint, the offset is left out, which suits directions and deltas such as
		/// the move Group.MoveChild maps through an inverse.
		/// </summary>
		public Vector TransformVector(Vector vector) {
			float x = vector.X;
			float y = vector.Y;
			return new Vector(
				x * m11 + y * m21,
				x * m12 + y * m22
				);				
		}
		
		
        /// <summary>
        /// Replaces the first count entries in place; count must not exceed the array length.
        /// </summary>
        public void TransformPoints(Vector[] points, int count) {
            for (int i = 0; i < count; i++)
                points[i] = TransformPoint(points[i]);
        }
		
		
        public void TransformVectors(Vector[] vectors, int count) {
            for (int i = 0; i < count; i++)
                vectors[i] = TransformVector(vectors[i]);
        }
		
		
        /// <summary>
        /// Keeps only lengths. Width becomes the length of the image of (w, 0) and height the
        /// length of the image of (0, h). Under a 90-degree rotation, a 10 by 5 size stays 10 by 5
        /// instead of swapping.
        /// </summary>
        public FSize TransformSize(FSize size) {
            float w = size.Width;
            float h = size.Height;
            return new FSize(
            	new Vector(w * m11, w * m12).Length,
            	new Vector(h * m21, h * m22).Length
            	);
        }

		
		/// <summary>
		/// Maps all four corners and takes their minimum and maximum, giving the axis-aligned box
		/// around the transformed rectangle. An all-zero rectangle or an identity matrix returns
		/// the input as is. Example: 90 degrees about the origin maps (0, 0, 10, 5) to corners (0,
		/// 0), (0, 10), (-5, 10) and (-5, 0), which gives (-5, 0, 5, 10).
		/// </summary>
		public RectangleF TransformRectangle(RectangleF r) {
			// Ugly? yes. Requires testing? certainly. But is MUCH faster than a new instance of 4 points then transform and get Bounds.
			if (r.X == 0 && r.Y == 0 && r.Width == 0 && r.Height == 0 || IsIdentity)
				return r;
			Vector a = TransformPoint(r.Location);
			Vector b = TransformPoint(new Vector(r.Right, r.Top));
			Vector c = TransformPoint(new Vector(r.Right, r.Bottom));
			Vector d = TransformPoint(new Vector(r.Left, r.Bottom));
			float right = a.X;
			float bottom = a.Y;
			float left = right;
			float top = bottom;
			if (b.X > right)         right = b.X;
			if (b.X < left)         left = b.X;
			if (b.Y > bottom)         bottom = b.Y;
			if (b.Y < top)         top = b.Y;
			if (c.X > right)         right = c.X;
			if (c.X < left)         left = c.X;
			if (c.Y > bottom)         bottom = c.Y;
			if (c.Y < top)         top = c.Y;
			if (d.X > right)         right = d.X;
			if (d.X < left)         left = d.X;
			if (d.Y > bottom)         bottom = d.Y;
			if (d.Y < top)         top = d.Y;
			return new RectangleF(left, top, right - left, bottom - top);
		}


		/// <summary>
		/// Rotates a unit x vector by the angle, transforms it without the offset and reads its
		/// angle back, so scaling and shear can change the result.
		/// </summary>
		public float TransformAngle(float angle) {
			Vector v = new Vector(1, 0);
			v = this.TransformVector(v.Rotate(angle));
			return (float) v.DegreeAngle;
		}
		

        public override bool Equals(object obj) {
            return obj is FMatrix && this == (FMatrix) obj;
        }

		
        public override int GetHashCode() {
            return m11.GetHashCode()
                ^ m12.GetHashCode()
                ^ m21.GetHashCode()
                ^ m22.GetHashCode()
                ^ dx.GetHashCode()
                ^ dy.GetHashCode();
        }
		
		
        public override string ToString() {
            return string.Format("{{({0}, {1}) ({2}, {3}) ({4}, {5})}}", m11, m12, m21, m22, dx, dy);
        }
		
		
        public static bool operator ==(FMatrix left, FMatrix right) {
            return left.m11 == right.m11
                && left.m12 == right.m12
                && left.m21 == right.m21
                && left.m22 == right.m22
                && left.dx == right.dx
                && left.dy == right.dy;
        }
		

        public static bool operator !=(FMatrix left, FMatrix right) {
            return !(left == right);
        }
		

        /// <summary>
        /// These implicit conversions let a Matrix, Scaling or ScalingTranslation be passed
        /// wherever an FMatrix is expected, as Group does with its ScalingTranslation.
        /// </summary>
        public static implicit operator FMatrix(Matrix m) {
            return new FMatrix(m);
        }


        public static implicit operator FMatrix(Scaling s) {
            return new FMatrix(s);
        }
		
		
        public static implicit operator FMatrix(ScalingTranslation st) {
            return new FMatrix(st);
        }
		
		
		/// <summary>
		/// In the product, left is applied first and right second. Example: a translation of (5, 0)
		/// times a scale of 2 gives dx = 5*2 = 10, so the origin is moved and then scaled to (10,
		/// 0).
		/// </summary>
		public static FMatrix operator *(FMatrix left, FMatrix right) {
            return new FMatrix(
                left.m11 * right.m11 + left.m12 * right.m21,
                left.m11 * right.m12 + left.m12 * right.m22, 
                left.m21 * right.m11 + left.m22 * right.m21,
                left.m21 * right.m12 + left.m22 * right.m22,
                left.dx * right.m11 + left.dy * right.m21 + right.dx,
                left.dx * right.m12 + left.dy * right.m22 + right.dy);
		}
				
		
		/// <summary>
		/// Gives the same result as multiplying by a scaling matrix built about the origin. It
		/// scales the first column, m11, m21 and dx, by X and the second column by Y.
		/// </summary>
		public static FMatrix operator *(FMatrix left, Scaling right) {
            return new FMatrix(
            	left.m11 * right.X, left.m12 * right.Y,
            	left.m21 * right.X, left.m22 * right.Y,
            	left.dx * right.X, left.dy * right.Y
            	);
		}
		
		
        public static RectangleF operator *(FMatrix left, RectangleF right) {
            return left.TransformRectangle(right);
        }
		
		
        /// <summary>
        /// Either operand order gives the same transformed bounding box.
        /// </summary>
        public static RectangleF operator *(RectangleF left, FMatrix right) {
            return right * left;
        }
		
	}
	
}

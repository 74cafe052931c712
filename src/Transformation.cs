using System;
using System.Drawing.Drawing2D;
using System.Diagnostics.CodeAnalysis;
using TorraNor.Drawing.Design;

namespace TorraNor.Drawing
{
	[SuppressMessage("Microsoft.Usage", "CA2231:OverloadOperatorEqualsOnOverloadingValueTypeEquals", Justification = "Mutable value type")]
	public partial struct Transformation
	{
		/// <summary>
		/// Shear is the tangent of the lean of the y axis, so this cap of about 11.43 keeps that
		/// lean within 85 degrees.
		/// </summary>
		public static float MaxShear = (float)Math.Tan(85 * Math.PI / 180);
		public static float MinScale = 0.001f;
		/// <summary>
		/// Keeps a scale at least MinScale in size and keeps its sign: 0.0005 becomes 0.001,
		/// -0.0005 becomes -0.001, and zero becomes +MinScale. Multiply divides by a scale that has
		/// come through here.
		/// </summary>
		private static double SafeScale(double scale)
		{
			if (Math.Abs(scale) > MinScale)
			{
				return scale;
			}
			else if (scale == 0)
			{
				return MinScale;
			}
			else
			{
				return MinScale * Math.Sign(scale);
			}
		}
		/// <summary>
		/// Clamps to plus or minus MaxShear and keeps the sign; NaN fails the test and comes back
		/// as +MaxShear.
		/// </summary>
		internal static double SafeShear(double shear)
		{
			if (Math.Abs(shear) <= MaxShear)
			{
				return shear;
			}
			else
			{
				return MaxShear * (shear < 0 ? -1 : 1);
			}
		}
		public static readonly Transformation Identity = new Transformation(Scaling.Identity);

		private Scaling scaling;
		private float shear;
		private float angle;
		private Vector offset;

		private Transformation(Scaling scaling)
		{
			this.scaling = scaling;
			this.shear = 0;
			this.angle = 0;
			this.offset = Vector.Empty;
		}

		public bool IsIdentity { get { return offset.IsEmpty && scaling.IsIdentity && angle == 0 && shear == 0; } }
		public bool IsScaled { get { return scaling.IsScaled; } }
		public bool IsSheared { get { return shear != 0; } }
		public bool IsRotated { get { return angle != 0; } }
		public bool IsTranslated { get { return !offset.IsEmpty; } }

		public Vector Offset { get { return offset; } set { offset = value; } }
		/// <summary>
		/// Each axis goes through SafeScale, unlike Offset and Rotation, which are stored as given.
		/// </summary>
		public Scaling Scaling { get { return scaling; } set { scaling = new Scaling(SafeScale(value.X), SafeScale(value.Y)); } }
		public float Shearing
		{
			get { return shear; }
			set
			{
				shear = (float)SafeShear(value);
			}
		}
		public float Rotation { get { return angle; } set { angle = value; } }

		/// <summary>
		/// The reference point is moved to the origin so that scaling, shearing and rotating happen
		/// about it, and is then moved back along with the offset.
		/// </summary>
		public FMatrix GetMatrix(Vector reference)
		{
			if (IsIdentity)
				return FMatrix.Identity;

			FMatrix matrix = FMatrix.Identity.Translate(-reference);
			if (scaling.IsScaled)
				matrix = matrix.Scale(scaling);

			if (shear != 0)
				matrix = matrix.Shear(shear, 0.0f);

			if (angle != 0)
				matrix = matrix.Rotate(angle);

			return matrix.Translate(offset + reference);
		}

		/// <summary>
		/// Each call prepends, so it runs before what m already holds. The calls therefore come in
		/// reverse: a point meets the -reference translation first and the offset last.
		/// </summary>
		internal void PrependTransformation(Matrix m, Vector reference)
		{
			bool isRotated = angle != 0;
			bool isSheared = shear != 0;
			bool isScaled = scaling.IsScaled;

			if (isRotated || isSheared || isScaled)
			{
				m.Translate(offset.X + reference.X, offset.Y + reference.Y, MatrixOrder.Prepend);
				if (isRotated)
					m.Rotate(angle, MatrixOrder.Prepend);
				if (isSheared)
					m.Shear(shear, 0f, MatrixOrder.Prepend);
				if (isScaled)
					m.Scale(scaling.X, scaling.Y, MatrixOrder.Prepend);
				m.Translate(-reference.X, -reference.Y, MatrixOrder.Prepend);
			}
			else if (!offset.IsEmpty)
			{
				// With no rotation, shear or scaling the reference cancels out, so only the offset
				// is left.
				m.Translate(offset.X, offset.Y, MatrixOrder.Prepend);
			}
		}

		// Rotates the Transformation with relation to the specified point.
		// The rotation specified by angle is applied clockwise and in degrees.
		// If the rotateReference is the same as the specified reference, then the result of
		// transform.Rotate(angle, rotateReference, rotateReference) is the same as
		// transform.Rotate(angle).
		public void Rotate(float angle, Vector rotateReference, Vector reference)
		{
			// The offset takes up how far reference moves when it is turned about rotateReference;
			// when the two are the same this adds nothing. The % keeps the sign: 370 becomes 10
			// and -30 stays -30.
			offset += reference.Rotate(angle, rotateReference) - reference;
			this.angle = (this.angle + angle) % 360;
		}

		// Resizes the Transformation with relation to the specified reference as if the bounds
		// from point referenec to the point scaleReference are the bounds of the shape being resized.
		// If the referece is the same as the specified scaleReference, then the result of
		// transform.Scale(scaling, scaleReference, scaleReference) is the same as
		// transform.Scale(scaling).
		public void Scale(Scaling scaling, Vector scaleReference, Vector reference)
		{
			Multiply(ScalingTranslation.FromScalingReference(scaling, scaleReference), reference);
		}

		// Post-multiplies GetMatrix(reference) by matrix and splits the product back into
		// scaling, shear, rotation and offset for the same reference point.
		public void Multiply(FMatrix matrix, Vector reference)
		{
			FMatrix product = GetMatrix(reference) * matrix;
			Vector xBasis = product.XBasis;
			Vector yBasis = product.YBasis;

			// Unit vector of the new x axis; a zero x axis keeps the current rotation.
			double length = xBasis.Length;
			double cos = length == 0 ? Math.Cos(angle * Math.PI / 180) : xBasis.X / length;
			double sin = length == 0 ? Math.Sin(angle * Math.PI / 180) : xBasis.Y / length;

			// (sx, sy, a) and (-sx, -sy, a + 180) give the same matrix. Keep the sign of the x scaling,
			// unless matrix mirrors: then take the rotation closest to the current one.
			double degrees = Math.Atan2(sin, cos) * 180 / Math.PI;
			// This tests for a negative determinant of matrix alone; otherwise a negative x
			// scaling stays negative.
			bool flip = matrix.M11 * matrix.M22 < matrix.M12 * matrix.M21
				? Math.Abs(Math.IEEERemainder(degrees + 180 - angle, 360)) < Math.Abs(Math.IEEERemainder(degrees - angle, 360))
				: scaling.X < 0;
			if (flip)
			{
				cos = -cos;
				sin = -sin;
				degrees += 180;
			}

			// Computed first because the shear is divided by it; SafeScale keeps it away from
			// zero.
			double scaleY = SafeScale(yBasis.Y * cos - yBasis.X * sin);
			scaling = new Scaling(SafeScale(xBasis.X * cos + xBasis.Y * sin), scaleY);
			shear = (float)SafeShear((yBasis.X * cos + yBasis.Y * sin) / scaleY);
			// Picks the equal angle nearest the current one instead of wrapping: from 350, a
			// result of -5 degrees is stored as 355.
			angle = (float)(angle + Math.IEEERemainder(degrees - angle, 360));
			// The offset is where the product sends the reference point, less that point, so
			// GetMatrix(reference) gives back the product's translation.
			offset = product.TransformPoint(reference) - reference;
		}

		public override string ToString()
		{
			return string.Format("{{Scaling = {0}, Shearing = {1}, Rotation = {2}, Offset = {3}}}", scaling, shear, angle, offset);
		}
		public override bool Equals(object obj)
		{
			return obj is Transformation && this == (Transformation)obj;
		}
		public override int GetHashCode()
		{
			return scaling.GetHashCode() ^ shear.GetHashCode() ^ angle.GetHashCode() ^ offset.GetHashCode();
		}
		public static bool operator ==(Transformation left, Transformation right)
		{
			return
				left.scaling == right.scaling &&
				left.shear == right.shear &&
				left.angle == right.angle &&
				left.offset == right.offset;
		}
		public static bool operator !=(Transformation left, Transformation right)
		{
			return !(left == right);
		}
	}

}

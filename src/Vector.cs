using System;
using System.ComponentModel;
using System.Drawing;

namespace TorraNor.Drawing
{
	/// <summary>
	/// Represents a point or a displacement on a two-dimensional plane.
	/// </summary>
	[Serializable]
	[TypeConverter(typeof(TorraNor.Drawing.Design.VectorConverter))]
	public struct Vector
	{
		/// <summary>
		/// A vector whose X and Y are zero.
		/// </summary>
		public static readonly Vector Empty = new Vector(0f, 0f);

		private float x;
		private float y;

		/// <summary>
		/// Creates a <b>Vector</b> with the specified coordinates.
		/// </summary>
		public Vector(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		/// <summary>
		/// Creates a <b>Vector</b> from a point.
		/// </summary>
		public Vector(PointF point)
			: this(point.X, point.Y)
		{
		}

		/// <summary>
		/// Creates a <b>Vector</b> going from the origin to the far corner of a size.
		/// </summary>
		public Vector(SizeF size)
			: this(size.Width, size.Height)
		{
		}

		/// <summary>
		/// Gets or sets the x coordinate.
		/// </summary>
		public float X
		{
			get { return x; }
			set { x = value; }
		}

		/// <summary>
		/// Gets or sets the y coordinate.
		/// </summary>
		public float Y
		{
			get { return y; }
			set { y = value; }
		}

		/// <summary>
		/// Gets whether X and Y are both zero.
		/// </summary>
		public bool IsEmpty
		{
			get { return x == 0 && y == 0; }
		}

		/// <summary>
		/// Gets or sets the length; setting it rescales the vector and keeps its direction.
		/// </summary>
		public double Length
		{
			// Computed in double from LengthSquared.
			get { return Math.Sqrt(LengthSquared); }
			set
			{
				double length = Length;
				// A zero vector has no direction, so setting its length does nothing. Example: (3,
				// 4) set to 10 becomes (6, 8); a negative length reverses the vector.
				if (length == 0)
					return;
				x = (float) (x * value / length);
				y = (float) (y * value / length);
			}
		}

		/// <summary>
		/// Gets the square of the length.
		/// </summary>
		public double LengthSquared
		{
			// Widening before multiplying lets coordinates near 1e20 be squared without
			// overflowing float.
			get { return (double) x * x + (double) y * y; }
		}

		/// <summary>
		/// Gets the clockwise angle from the x axis, in degrees from 0 up to 360.
		/// </summary>
		public double DegreeAngle
		{
			get
			{
				double angle = Math.Atan2(y, x) * 180.0 / Math.PI;
				// Atan2 gives -180 to 180, and negative results move up by 360, so (0, -1) gives
				// 270 rather than -90.
				return angle < 0 ? angle + 360 : angle;
			}
		}

		/// <summary>
		/// Gets this vector turned by 90 degrees clockwise.
		/// </summary>
		public Vector Perpendicular
		{
			// Example: (1, 0) becomes (0, 1).
			get { return new Vector(-y, x); }
		}

		/// <summary>
		/// Returns this vector rotated clockwise about the origin by the specified degrees.
		/// </summary>
		public Vector Rotate(double degrees)
		{
			double radians = degrees * Math.PI / 180.0;
			double cos = Math.Cos(radians);
			double sin = Math.Sin(radians);
			// Results are not exact: turning (1, 0) by 90 degrees gives an x near 6e-17, not 0.
			return new Vector((float) (x * cos - y * sin), (float) (x * sin + y * cos));
		}

		/// <summary>
		/// Returns this point rotated clockwise about the specified center by the specified degrees.
		/// </summary>
		public Vector Rotate(double degrees, Vector center)
		{
			return (this - center).Rotate(degrees) + center;
		}

		/// <summary>
		/// Returns the dot product of this vector and the specified one.
		/// </summary>
		public double Dot(Vector other)
		{
			return (double) x * other.x + (double) y * other.y;
		}

		/// <summary>
		/// Returns the shear that makes this vector, taken as a y axis, lean away from the
		/// perpendicular of the specified x axis.
		/// </summary>
		public float GetShear(Vector xBasis)
		{
			// The absolute value means the sign follows Dot(xBasis) alone. Example: this (1, 1)
			// against xBasis (1, 0) gives 1. A vector parallel to xBasis divides by zero in
			// double, giving infinity or NaN rather than an exception.
			return (float) (Dot(xBasis) / Math.Abs(Dot(xBasis.Perpendicular)));
		}

		public override bool Equals(object obj)
		{
			return obj is Vector && this == (Vector) obj;
		}

		public override int GetHashCode()
		{
			// Shifting y's hash makes (a, b) and (b, a) usually hash apart.
			return x.GetHashCode() ^ (y.GetHashCode() << 1);
		}

		public override string ToString()
		{
			return string.Format("{{X={0}, Y={1}}}", x, y);
		}

		public static Vector operator +(Vector left, Vector right)
		{
			return new Vector(left.x + right.x, left.y + right.y);
		}

		public static Vector operator -(Vector left, Vector right)
		{
			return new Vector(left.x - right.x, left.y - right.y);
		}

		public static Vector operator -(Vector v)
		{
			return new Vector(-v.x, -v.y);
		}

		public static Vector operator *(Vector left, double right)
		{
			return new Vector((float) (left.x * right), (float) (left.y * right));
		}

		public static Vector operator /(Vector left, double right)
		{
			// Dividing by zero gives infinities or NaN, not an exception.
			return new Vector((float) (left.x / right), (float) (left.y / right));
		}

		public static bool operator ==(Vector left, Vector right)
		{
			// Exact comparison: a vector with a NaN coordinate never equals itself.
			return left.x == right.x && left.y == right.y;
		}

		public static bool operator !=(Vector left, Vector right)
		{
			return !(left == right);
		}

		public static implicit operator PointF(Vector v)
		{
			return new PointF(v.x, v.y);
		}

		public static implicit operator Vector(PointF point)
		{
			return new Vector(point.X, point.Y);
		}

		public static implicit operator Vector(Point point)
		{
			return new Vector(point.X, point.Y);
		}

		public static explicit operator Vector(FSize size)
		{
			return new Vector(size.Width, size.Height);
		}
	}
}

using System;
using System.Drawing;
using System.ComponentModel;

using TorraNor.Drawing.Design;

namespace TorraNor.Drawing
{
	/// <summary>
	/// Represents a scaling operation.
	/// </summary>
	[TypeConverter(typeof(TorraNor.Drawing.Design.ScalingConverter))]
	[Serializable]
	public struct Scaling
	{
		/// <summary>
		/// This scaling does not change an object. X and Y are equal to 1.
		/// </summary>
		public static readonly Scaling Identity = new Scaling(1f, 1f);

		/// <summary>
		/// This scaling changes any object X and Y values to zero. X and Y are equal to 0.
		/// </summary>
		public static readonly Scaling Zero;

		/// <summary>
		/// Zero is never assigned, so it keeps the struct default with both factors 0.
		/// default(Scaling) and new Scaling() are the same value, not the identity.
		/// </summary>
		private float sx, sy;

		/// <summary>
		/// Initializes a new instance of the <b>Scaling</b> structure using the specified
		/// values.
		/// </summary>
		/// <param name="scaleX">The x value of the new <b>Scaling</b>.</param>
		/// <param name="scaleY">The y value of the new <b>Scaling</b>.</param>
		public Scaling(double scaleX, double scaleY)
		{
			// The doubles are narrowed to float: precision beyond float is lost, and magnitudes
			// above float.MaxValue become infinity. The double operators below all pass through
			// this constructor.
			this.sx = (float)scaleX;
			this.sy = (float)scaleY;
		}

		/// <summary>
		/// Initializes a new instance of the <b>Scaling</b> structure using the specified
		/// values.
		/// </summary>
		/// <param name="scaleX">The x value of the new <b>Scaling</b>.</param>
		/// <param name="scaleY">The y value of the new <b>Scaling</b>.</param>
		public Scaling(float scaleX, float scaleY)
		{
			this.sx = scaleX;
			this.sy = scaleY;
		}

		/// <summary>
		/// Initializes a new instance of the <b>Scaling</b> structure using the specified
		/// values.
		/// </summary>
		/// <param name="scale">The x and y scaling factor.</param>
		public Scaling(float scale)
		{
			this.sx = scale;
			this.sy = scale;
		}

		/// <summary>
		/// Creates a uniform <b>Scaling</b>, whose X and Y are both equal to the specified factor.
		/// </summary>
		/// <param name="factor">The x and y scaling factor.</param>
		/// <returns>The new <b>Scaling</b>.</returns>
		public static Scaling FromFactor(float factor)
		{
			return new Scaling(factor);
		}

		/// <summary>
		/// Gets or sets the x coordinate of this <b>Scaling</b>.
		/// </summary>
		/// <value>The X axis scaling factor.</value>
		[Description("The x axis scale factor.")]
		public float X
		{
			get { return sx; }
			set { sx = value; }
		}

		/// <summary>
		/// Gets or sets the y coordinate of this <b>Scaling</b>.
		/// </summary>
		/// <value>The Y axis scaling factor.</value>
		[Description("The y axis scale factor.")]
		public float Y
		{
			get { return sy; }
			set { sy = value; }
		}

		/// <summary>
		/// Gets whether the <b>Scaling</b> is an <see cref="Identity">identity scaling</see>
		/// </summary>
		[Browsable(false)]
		public bool IsIdentity
		{
			// Exact comparison: a factor of 1.0000001, as float rounding can leave, makes this
			// false.
			get { return sx == 1 && sy == 1; }
		}

		/// <summary>
		/// Gets whether the <b>Scaling</b> is not an <i>identity</i> scaling.
		/// </summary>
		[Browsable(false)]
		public bool IsScaled
		{
			// The exact negation of IsIdentity, NaN included: a NaN factor makes IsIdentity false
			// and IsScaled true.
			get { return sx != 1 || sy != 1; }
		}

		/// <summary>
		/// Tests whether obj is a <b>Scaling</b> and is the same as this Scaling.
		/// </summary>
		/// <param name="obj">The object to test.</param>
		/// <returns>This method returns true if obj is a Scaling structure equivalent to this Scaling 
		/// structure; otherwise, false.</returns>
		public override bool Equals(object obj)
		{
			// Only a boxed Scaling can match; any other type, or null, gives false.
			return obj is Scaling && this == (Scaling)obj;
		}

		/// <summary>
		/// Returns a hash code for this <b>Scaling</b>, suitable for use in hashing algorithms and
		/// data structures like a hash table.
		/// </summary>
		/// <returns>The hash value for this <b>Scaling</b>.</returns>
		public override int GetHashCode()
		{
			// Equal factors cancel under XOR, so every uniform scaling, Identity included, hashes
			// to 0. Swapped factors such as (2, 3) and (3, 2) hash alike.
			return sx.GetHashCode() ^ sy.GetHashCode();
		}

		/// <summary>
		/// Compares two <b>Scaling</b> structures. The result specifies whether the values X and
		/// Y of the two <b>Scaling</b> structures are equal.
		/// </summary>
		/// <param name="left">The first <b>Scaling</b>.</param>
		/// <param name="right">The second <b>Scaling</b>.</param>
		/// <returns>This operator returns true if left's X and Y values are the same as right's;
		/// otherwise false.</returns>
		public static bool operator ==(Scaling left, Scaling right)
		{
			// Exact float comparison: a Scaling with a NaN factor is not equal to itself, and
			// Equals is false for it too. 0 and -0 compare equal.
			return left.sx == right.sx && left.sy == right.sy;
		}

		/// <summary>
		/// Determines whether two scalings differ. The result specifies whether the values SX and
		/// SY of the two <b>Scaling</b> structures are unequal.
		/// </summary>
		/// <param name="left">The first <b>Scaling</b> to test for equality.</param>
		/// <param name="right">The second <b>Scaling</b> to test for equality.</param>
		/// <returns>This operator returns true if left's SX and SY values are not the same as 
		/// right's; otherwise false.</returns>
		public static bool operator !=(Scaling left, Scaling right)
		{
			return !(left == right);
		}

		/// <summary>
		/// Reverses a <b>Scaling</b>. Negates the X and Y values.
		/// </summary>
		/// <param name="v">The <b>Scaling</b> to negate.</param>
		/// <remarks>
		/// For instance if the value of <b>v</b> is <i>("x"="2","y"="10")</i> then -<b>v</b>
		/// is <i>("x"="-2","y"="-10")</i>.
		/// </remarks>
		/// <returns>A <b>Scaling</b> that is the negative of v.</returns>
		public static Scaling operator -(Scaling v)
		{
			return new Scaling(-v.sx, -v.sy);
		}

		/// <summary>
		/// Multiplies two <b>Scaling</b> structures. 
		/// </summary>
		/// <remarks>
		/// This operator multiplies each of the X and Y
		/// values of the left Scaling by its corresponding X or Y value of right.
		/// </remarks>
		/// <param name="left">The first <b>Scaling</b> to multiply.</param>
		/// <param name="right">The second <b>Scaling</b> to multiply.</param>
		/// <returns>A <b>Scaling</b> that is the result of multiplying left and right.</returns>
		public static Scaling operator *(Scaling left, Scaling right)
		{
			return new Scaling(left.sx * right.sx, left.sy * right.sy);
		}

		/// <summary>
		/// Divides a <b>Scaling</b> by another. 
		/// </summary>
		/// <remarks>
		/// This operator divides each of the X and Y
		/// values of the left Scaling by its corresponding X or Y value of right.
		/// </remarks>
		/// <param name="left">The <b>Scaling</b> to be divided.</param>
		/// <param name="right">The divisor <b>Scaling</b>.</param>
		/// <returns>A <b>Scaling</b> that is the result of dividing left by right.</returns>
		public static Scaling operator /(Scaling left, Scaling right)
		{
			// Float division never throws. A zero factor in right gives infinity, or NaN when the
			// left factor is also 0: (2, 0) / (0, 0) is (+inf, NaN).
			return new Scaling(left.sx / right.sx, left.sy / right.sy);
		}

		/// <summary>
		/// Multiplies the components of the specified <b>Scaling</b> by the specified value.
		/// </summary>
		/// <param name="left">A <b>Scaling</b>.</param>
		/// <param name="right">A single-precision floating-point value to use to scale.</param>
		/// <returns>The <b>Scaling</b> that results from multiplying each component of the specified 
		/// <b>Scaling</b> by the specified value.</returns>
		/// <remarks>
		/// The <b>*</b> operator multiplies left's X by right. And left's Y by right.
		/// </remarks>
		public static Scaling operator *(Scaling left, float right)
		{
			return new Scaling(left.sx * right, left.sy * right);
		}

		/// <summary>
		/// Multiplies the components of the specified <b>Scaling</b> by the specified value.
		/// </summary>
		/// <param name="left">A single-precision floating-point value to multiply.</param>
		/// <param name="right">A <b>Scaling</b> to be multiplied.</param>
		/// <returns>The <b>Scaling</b> that results from multiplying each component of the specified 
		/// <b>Scaling</b> by the specified value.</returns>
		/// <remarks>
		/// The <b>*</b> operator multiplies right's X, and right's Y by left.
		/// </remarks>
		public static Scaling operator *(float left, Scaling right)
		{
			return new Scaling(left * right.sx, left * right.sy);
		}

		/// <summary>
		/// Divides the components of the specified <b>Scaling</b> by the specified value.
		/// </summary>
		/// <param name="left">A <b>Scaling</b>.</param>
		/// <param name="right">A single-precision floating-point value.</param>
		/// <remarks>
		/// The <b>/</b> operator divides left's X and left's Y by right.
		/// </remarks>
		/// <returns>The <b>Scaling</b> that results from dividing each component of the specified
		/// <b>Scaling</b> by the specified value.</returns>
		public static Scaling operator /(Scaling left, float right)
		{
			return new Scaling(left.sx / right, left.sy / right);
		}

		/// <summary>
		/// Divides the specified value by the components of the specified <b>Scaling</b>.
		/// </summary>
		/// <param name="left">A single-precision floating-point value.</param>
		/// <param name="right">A <b>Scaling</b>.</param>
		/// <remarks>
		/// The <b>/</b> operator divides left by right's X and by right's Y.
		/// </remarks>
		/// <returns>The <b>Scaling</b> that results from dividing the specified value by each
		/// component of the specified <b>Scaling</b>.</returns>
		public static Scaling operator /(float left, Scaling right)
		{
			// This is the reciprocal the RectangleF and FSize division operators use. 1 / (2, 4)
			// gives (0.5, 0.25), and a zero factor gives infinity.
			return new Scaling(left / right.sx, left / right.sy);
		}

		/// <summary>
		/// Multiplies the components of the specified <b>Scaling</b> by the specified value.
		/// </summary>
		/// <param name="left">A <b>Scaling</b>.</param>
		/// <param name="right">A double-precision floating-point value to use for scaling.</param>
		/// <returns>The <b>Scaling</b> that results from multiplying each component of the specified 
		/// <b>Scaling</b> by the specified value.</returns>
		/// <remarks>
		/// The <b>*</b> operator multiplies left's X by right. And left's Y by right.
		/// </remarks>
		public static Scaling operator *(Scaling left, double right)
		{
			// The float factor is widened to double, so the product is computed in double and
			// narrowed once by the double constructor.
			return new Scaling(left.sx * right, left.sy * right);
		}

		/// <summary>
		/// Multiplies the components of the specified <b>Scaling</b> by the specified value.
		/// </summary>
		/// <param name="left">A double-precision floating-point value to be multiplied.</param>
		/// <param name="right">A <b>Scaling</b>.</param>
		/// <returns>The <b>Scaling</b> that results from multiplying each component of the specified 
		/// <b>Scaling</b> by the specified value.</returns>
		/// <remarks>
		/// The <b>*</b> operator multiplies right's X, and right's Y by left.
		/// </remarks>
		public static Scaling operator *(double left, Scaling right)
		{
			return new Scaling(left * right.sx, left * right.sy);
		}

		/// <summary>
		/// Divides the components of the specified <b>Scaling</b> by the specified value.
		/// </summary>
		/// <param name="left">A <b>Scaling</b>.</param>
		/// <param name="right">A double-precision floating-point value.</param>
		/// <remarks>
		/// The <b>/</b> operator divides left's X and left's Y by right.
		/// </remarks>
		/// <returns>The <b>Scaling</b> that results from dividing each component of the specified
		/// <b>Scaling</b> by the specified value.</returns>
		public static Scaling operator /(Scaling left, double right)
		{
			return new Scaling(left.sx / right, left.sy / right);
		}

		/// <summary>
		/// Divides the specified value by the components of the specified <b>Scaling</b>.
		/// </summary>
		/// <param name="left">A double-precision floating-point value.</param>
		/// <param name="right">A <b>Scaling</b>.</param>
		/// <remarks>
		/// The <b>/</b> operator divides left by right's X and by right's Y.
		/// </remarks>
		/// <returns>The <b>Scaling</b> that results from dividing the specified value by each
		/// component of the specified <b>Scaling</b>.</returns>
		public static Scaling operator /(double left, Scaling right)
		{
			return new Scaling(left / right.sx, left / right.sy);
		}

		/// <summary>
		/// Multiplies a vector by a <see cref="Scaling">Scaling</see> object.
		/// </summary>
		/// <param name="left">The vector to multiply.</param>
		/// <param name="right">The scaling to apply.</param>
		/// <remarks>
		/// The <b>*</b> operator multiplies left's X by right.X; left's Y by right.Y.
		/// </remarks>
		/// <returns>A <see cref="TorraNor.Drawing.Vector"/> containing the scaled vector.</returns>
		public static Vector operator *(Vector left, Scaling right)
		{
			return new Vector(left.X * right.sx, left.Y * right.sy);
		}

		/// <summary>
		/// Multiplies a vector by a <see cref="Scaling">Scaling</see> object.
		/// </summary>
		/// <param name="left">The scaling to apply.</param>
		/// <param name="right">The vector to multiply.</param>
		/// <remarks>
		/// The <b>*</b> operator multiplies right's X by left.X; right's Y by left.Y.
		/// </remarks>
		/// <returns>A <see cref="TorraNor.Drawing.Vector"/> containing the scaled vector.</returns>
		public static Vector operator *(Scaling left, Vector right)
		{
			return new Vector(left.sx * right.X, left.sy * right.Y);
		}

		/// <summary>
		/// Divides a vector by a <see cref="Scaling">Scaling</see> object.
		/// </summary>
		/// <param name="left">The vector to divide.</param>
		/// <param name="right">The divisor scaling.</param>
		/// <remarks>
		/// The <b>/</b> operator divides left's X by right.X; left's Y by right.Y.
		/// </remarks>
		/// <returns>A <see cref="TorraNor.Drawing.Vector"/> containing the divided vector.</returns>
		public static Vector operator /(Vector left, Scaling right)
		{
			return new Vector(left.X / right.sx, left.Y / right.sy);
		}

		/// <summary>
		/// Scales the size and the location of the specified <see cref="RectangleF"/>.
		/// </summary>
		/// <param name="left">The rectangle to scale.</param>
		/// <param name="right">The scaling to apply.</param>
		/// <returns>A scaled version of the specified rectangle.</returns>
		/// <remarks>
		/// The <b>*</b> operator multiplies both the <b>Width</b> and <b>Height</b> of left by
		/// right.X and right.Y respectively, and the X and Y coordinates of left's <b>Location</b>
		/// by right.X and right.Y respectively. The result is built from the two scaled corners.
		/// </remarks>
		public static RectangleF operator *(RectangleF left, Scaling right)
		{
			// The location is scaled as a point, so the rectangle also moves relative to the
			// origin. (10, 10, 4, 4) scaled by 2 starts at (20, 20).
			Vector v = (Vector)left.Location * right;
			// The far corner is the scaled location plus the scaled size. A negative factor puts
			// it left or above: (1, 1, 2, 2) scaled by (-1, 1) gives corners (-1, 1) and (-3, 3).
			return CoordMath.CreateRectangleF(v, v + new Vector(left.Size) * right);
		}

		/// <summary>
		/// Scales the size and the location of the specified <see cref="RectangleF"/>.
		/// </summary>
		/// <param name="left">The scaling to apply.</param>
		/// <param name="right">The rectangle to scale.</param>
		/// <returns>A scaled version of the specified rectangle.</returns>
		/// <remarks>
		/// The <b>*</b> operator multiplies both the <b>Width</b> and <b>Height</b> of right by
		/// left.X and left.Y respectively, and the X and Y coordinates of right's <b>Location</b>
		/// by left.X and left.Y respectively.
		/// </remarks>
		public static RectangleF operator *(Scaling left, RectangleF right)
		{
			// Factors apply per axis, so operand order does not matter and this reuses the other
			// overload.
			return right * left;
		}
		
		/// <summary>
		/// Divides the size and the location of the specified <see cref="RectangleF"/> by
		/// the specified scaling.
		/// </summary>
		/// <param name="left">The rectangle to divide.</param>
		/// <param name="right">The scaling to apply.</param>
		/// <returns>A divided version of the specified rectangle.</returns>
		public static RectangleF operator /(RectangleF left, Scaling right)
		{
			// Division is multiplication by the reciprocal: (4, 8, 2, 4) / (2, 4) is (4, 8, 2, 4)
			// * (0.5, 0.25) = (2, 2, 1, 1). A zero factor turns the matching location and size
			// into infinity or NaN.
			return left * (1/right);
		}

		/// <summary>
		/// Scales the size of the specified <see cref="FSize">FSize</see> structure.
		/// </summary>
		/// <param name="left">The size to scale.</param>
		/// <param name="right">The scaling to apply.</param>
		/// <returns>A the scaled version of the specified size.</returns>
		/// <remarks>
		/// The <b>*</b> operator multiplies both the <b>Width</b> and <b>Height</b> of left by
		/// right.X and right.Y respectively. The X and Y of the
		/// <b>Scaling</b> object must not be negative, otherwise the behavior is undefined.
		/// </remarks>
		public static FSize operator *(FSize left, Scaling right)
		{
			return new FSize(left.Width * right.X, left.Height * right.Y);
		}

		/// <summary>
		/// Scales the size of the specified <see cref="FSize">FSize</see> structure.
		/// </summary>
		/// <param name="left">The scaling to apply.</param>
		/// <param name="right">The size to scale.</param>
		/// <returns>A the scaled version of the specified size.</returns>
		/// <remarks>
		/// The <b>*</b> operator multiplies both the <b>Width</b> and <b>Height</b> of right by
		/// left.X and left.Y respectively. The X and Y of the
		/// <b>Scaling</b> object must not be negative, otherwise the behavior is undefined.
		/// </remarks>
		public static FSize operator *(Scaling left, FSize right)
		{
			return right * left;
		}

		/// <summary>
		/// Divides the size of the specified <see cref="FSize">FSize</see> structure by the
		/// specified scaling.
		/// </summary>
		/// <param name="left">The size to divide.</param>
		/// <param name="right">The scaling to apply.</param>
		/// <returns>A the divided version of the specified size.</returns>
		public static FSize operator /(FSize left, Scaling right)
		{
			// The same reciprocal as the RectangleF division: (6, 6) / (2, 3) gives (3, 2).
			return left * (1/right);
		}

		/// <summary>
		/// Returns a textual description of this <b>Scaling</b>.
		/// </summary>
		/// <returns>A string.</returns>
		public override string ToString()
		{
			// Doubled braces are literal braces, so Scaling(2, 3) reads "{SX = 2, SY = 3}". The
			// numbers use the current culture, so the decimal separator can be a comma.
			return string.Format("{{SX = {0}, SY = {1}}}", sx, sy);
		}
	}
}

using System.Drawing;
using System.Drawing.Drawing2D;

using TorraNor.Drawing.Design;

namespace TorraNor.Drawing
{
	/// <summary>
	/// Represents an affine transformation (scaling followed by a translation) on a two-dimensional plane.
	/// </summary>
	public struct ScalingTranslation
	{
		/// <summary>
		/// Creates a <b>ScalingTranslation</b> using a <see cref="Scaling"/> and a reference point.
		/// </summary>
		/// <param name="scaling">A scaling object.</param>
		/// <param name="reference">The point that the scaling is centered at.</param>
		/// <returns>A ScalingTranslation equivalent to scaling by the x and y factors defined by scaling,
		/// centered at the specified point.</returns>
		public static ScalingTranslation FromScalingReference(Scaling scaling, Vector reference)
		{
			// The offset keeps reference fixed, since reference*s + reference - reference*s =
			// reference. With reference (10, 10) and factor 2 the offset is (-10, -10): (10, 10)
			// stays put and (11, 10) maps to (12, 10).
			return new ScalingTranslation(
				scaling, 
				reference - (reference*scaling));
		}

		/// <summary>
		/// An identity transformation. Does not alter the space it is applied to.
		/// </summary>
		public static readonly ScalingTranslation Identity = new ScalingTranslation(Scaling.Identity);

		/// <summary>
		/// default(ScalingTranslation) holds Scaling.Zero and maps every point to its offset.
		/// Identity is the value that changes nothing.
		/// </summary>
		private Scaling scaling;
		private Vector offset;

		/// <summary>
		/// Creates a <b>ScalingTranslation</b> with the specified values.
		/// </summary>
		/// <param name="scaleX">The scale value along the x axis.</param>
		/// <param name="scaleY">The scale value along the y axis.</param>
		public ScalingTranslation(float scaleX, float scaleY)
			: this(new Scaling(scaleX, scaleY))
		{
		}

		/// <summary>
		/// Creates a <b>ScalingTranslation</b> with the specified values.
		/// </summary>
		/// <param name="scaleX">The scale value along the x axis.</param>
		/// <param name="scaleY">The scale value along the y axis.</param>
		/// <param name="offset">The offset.</param>
		public ScalingTranslation(float scaleX, float scaleY, Vector offset)
			: this(new Scaling(scaleX, scaleY), offset)
		{
		}

		/// <summary>
		/// Creates a <b>ScalingTranslation</b> with the specified <see cref="Scaling"/>.
		/// </summary>
		/// <param name="scaling">The scaling.</param>
		public ScalingTranslation(Scaling scaling)
			: this(scaling, Vector.Empty)
		{
		}

		/// <summary>
		/// Creates a <b>ScalingTranslation</b> with the specified <see cref="Scaling"/> and offset.
		/// </summary>
		/// <param name="scaling">The scaling.</param>
		/// <param name="offset">The offset.</param>
		public ScalingTranslation(Scaling scaling, Vector offset)
		{
			this.scaling = scaling;
			this.offset = offset;
		}

		/// <summary>
		/// Creates a <b>ScalingTranslation</b> that maps one rectangle onto another.
		/// </summary>
		/// <param name="from">The rectangle to map.</param>
		/// <param name="to">The rectangle <paramref name="from"/> is mapped onto.</param>
		/// <remarks>A zero width or height of <paramref name="from"/> gives a scale of 1 along that axis.</remarks>
		public ScalingTranslation(RectangleF from, RectangleF to)
		{
			this.scaling = new Scaling(
				from.Width == 0 ? 1f : to.Width / from.Width,
				from.Height == 0 ? 1f : to.Height / from.Height);
			// Chosen so from.Location lands on to.Location. From (10, 10, 10, 20) onto (0, 0, 20,
			// 10) gives scaling (2, 0.5) and offset (0, 0) - (20, 5) = (-20, -5). Along an axis
			// where from has zero size, only the location is mapped and to's size is ignored.
			this.offset = (Vector)to.Location - (Vector)from.Location * scaling;
		}

		/// <summary>
		/// Gets or sets this ScalingTranslation's <see cref="Scaling">Scaling</see> object.
		/// </summary>
		/// <value>The current scaling used in this transformation.</value>
		public Scaling Scaling
		{
			get { return scaling; }
			set { scaling = value; }
		}

		/// <summary>
		/// Gets or sets the scale value along the x axis.
		/// </summary>
		/// <value>The current scaling value in the x axis.</value>
		public float ScaleX
		{
			get { return scaling.X; }
			// This works because scaling is a field. The same assignment through the Scaling
			// property would not compile, as it would change a returned copy.
			set { scaling.X = value; }
		}

		/// <summary>
		/// Gets or sets the scale value along the y axis.
		/// </summary>
		/// <value>The current scaling value in the y axis.</value>
		public float ScaleY
		{
			get { return scaling.Y; }
			set { scaling.Y = value; }
		}

		/// <summary>
		/// Gets or sets the offset.
		/// </summary>
		/// <value>The offset <see cref="Vector"/>.</value>
		public Vector Offset
		{
			get { return offset; }
			set { offset = value; }
		}

		/// <summary>
		/// Gets or sets the x value of this ScalingTranslation's offset.
		/// </summary>
		public float OffsetX
		{
			get { return offset.X; }
			set { offset.X = value; }
		}

		/// <summary>
		/// Gets or sets the y value of this ScalingTranslation's offset.
		/// </summary>
		public float OffsetY
		{
			get { return offset.Y; }
			set { offset.Y = value; }
		}

		/// <summary>
		/// Gets whether this object is identical to <see cref="Identity"/>.
		/// </summary>
		public bool IsIdentity
		{
			get { return scaling.IsIdentity && offset.IsEmpty; }
		}

		/// <summary>
		/// Resets this object to be equal to <see cref="Identity"/>.
		/// </summary>
		public void Reset()
		{
			this.scaling = TorraNor.Drawing.Scaling.Identity;
			this.offset = Vector.Empty;
		}
		
		/// <summary>
		/// Gets the equivalent GDI+ <see cref="Matrix"/>.
		/// </summary>
		/// <returns>A GDI+ <b>Matrix</b> object.</returns>
		public Matrix GetMatrix()
		{
			// The arguments are m11, m12, m21, m22, dx, dy, so GDI+ maps (x, y) to (x*ScaleX +
			// OffsetX, y*ScaleY + OffsetY), as TransformPoint does. The caller owns the Matrix and
			// must dispose it.
			return new Matrix(scaling.X, 0, 0, scaling.Y, offset.X, offset.Y);
		}

		/// <summary>
		/// Translates by the specified vector.
		/// </summary>
		/// <param name="offset">A <see cref="TorraNor.Drawing.Vector"/>.</param>
		public void Translate(Vector offset)
		{
			// The offset is added after scaling and is not itself scaled. With factor 2 and
			// Translate((1, 0)), the point (3, 0) maps to (7, 0).
			this.offset += offset;
		}

		/// <summary>
		/// Returns the coordinates of the specified rectangle after it has been transformed.
		/// </summary>
		/// <param name="r">The rectangle to transform.</param>
		/// <returns>A rectangle with transformed coordinates.</returns>
		public RectangleF TransformRectangle(RectangleF r)
		{
			return new RectangleF(
				(PointF)	TransformPoint((Vector)r.Location), 
				(SizeF)	((FSize)r.Size * scaling));
		}
		
		/// <summary>
		/// Returns the coordinates of the specified rectangle after it has been transformed
		/// non-translating it.
		/// </summary>
		/// <param name="r">The rectangle to transform.</param>
		/// <returns>A rectangle with transformed coordinates.</returns>
		/// <remarks>
		/// The result rectangle has the same <see cref="RectangleF.Location"/> than original rectangle.
		/// </remarks>
		public RectangleF TransformRectangleNoTranslation(RectangleF r)
		{
			return new RectangleF(
				r.Location,
				(SizeF) ((FSize)r.Size * scaling));
		}

		/// <summary>
		/// Returns the coordinates of the specified point after it has been transformed.
		/// </summary>
		/// <param name="point">The point to transform.</param>
		/// <returns>A point with transformed coordinates.</returns>
		public Vector TransformPoint(Vector point)
		{
			// Scale first, then translate; the offset is in target coordinates.
			return point*scaling + offset;
		}

		/// <summary>
		/// Returns the coordinates of the specified vector after it has been transformed, ignoring
		/// the <see cref="OffsetX"/> and <see cref="OffsetY"/> properties.
		/// </summary>
		/// <param name="vector">A <see cref="Vector"/> to transform.</param>
		/// <returns>Returns the coordinates of the specified vector after it has been transformed.</returns>
		public Vector TransformVector(Vector vector)
		{
			return vector * scaling;
		}

		/// <summary>
		/// Returns the specified angle having been transformed using this transformation.
		/// </summary>
		/// <param name="angle">The angle to transform.</param>
		/// <returns>The transformed angle.</returns>
		public float TransformAngle(float angle)
		{
			Vector unit = new Vector(1f, 0f);
			// A uniform positive scaling keeps the direction, so only non-uniform or negative
			// factors change the returned angle.
			unit = TransformVector(unit.Rotate(angle));
			return (float)unit.DegreeAngle;
		}
		
		/// <summary>
		/// Transforms an array of rectangles by this ScalingTranslation.
		/// </summary>
		/// <param name="rectangles">The array of rectangles to transform.</param>
		/// <param name="count">The number of rectangles in the array.</param>
		public void TransformRectangles(RectangleF[] rectangles, int count)
		{
			// count is not checked against the array. A count above Length throws
			// IndexOutOfRangeException, and zero or less leaves the array untouched. Rectangles
			// are replaced in place.
			for (int i = 0; i < count; i++)
			{
				rectangles[i] = TransformRectangle(rectangles[i]);
			}
		}
		
		/// <summary>
		/// Concatenates this <see cref="ScalingTranslation">ScalingTranslation</see> object with the
		/// specified <see cref="ScalingTranslation">ScalingTranslation</see> object.
		/// </summary>
		/// <param name="st">The <b>ScalingTranslation</b> object by which to concatenate this object.</param>
		/// <returns>A new <see cref="ScalingTranslation">ScalingTranslation</see> object holding the result.</returns>
		public ScalingTranslation Multiply(ScalingTranslation st)
		{
			// The result applies this transformation first, then st: p*s1*s2 + o1*s2 + o2. With
			// this = (2, offset (1, 0)) and st = (3, offset (0, 5)), the result has factor 6 and
			// offset (3, 5), and (1, 1) maps to (9, 11).
			return new ScalingTranslation(scaling*st.scaling, st.offset+offset*st.scaling);
		}

		internal void PrependTransformation(Matrix m)
		{
			// Prepending the translation and then the scale makes a point pass through scale,
			// translate, then the old m, which equals TransformPoint followed by m. Swapping the
			// two calls would scale the offset. Steps that change nothing are skipped.
			if (offset != Vector.Empty)
			{
				m.Translate(offset.X, offset.Y, MatrixOrder.Prepend);
			}
			if (scaling.IsScaled)
			{
				m.Scale(scaling.X, scaling.Y, MatrixOrder.Prepend);
			}
		}

		/// <summary>
		/// Tests whether the specified object is a <b>ScalingTranslation</b> object and is identical
		/// to this ScalingTranslation object.
		/// </summary>
		/// <param name="obj">The object to test.</param>
		/// <returns>This method returns true if obj is a ScalingTranslation object identical to this 
		/// ScalingTranslation object; otherwise, false.</returns>
		public override bool Equals(object obj)
		{
			return obj is ScalingTranslation && this == (ScalingTranslation)obj;
		}

		/// <summary>
		/// Generates a hash code for this <b>ScalingTranslation</b> object.
		/// </summary>
		/// <returns>The generated hash code.</returns>
		public override int GetHashCode()
		{
			return scaling.GetHashCode() ^ offset.GetHashCode();
		}

		/// <summary>
		/// Compares two <b>ScalingTranslation</b> objects. The result specifies whether the values 
		/// of the Scaling and Offset properties of the two
		/// <b>ScalingTranslation</b> objects are equal.
		/// </summary>
		/// <param name="left">A <b>ScalingTranslation</b> to compare.</param>
		/// <param name="right">A <b>ScalingTranslation</b> to compare.</param>
		/// <returns>This method returns true if the <b>Scaling</b> and
		/// <b>Offset</b> properties of left and right are equal; otherwise, false.</returns>
		public static bool operator ==(ScalingTranslation left, ScalingTranslation right)
		{
			return left.scaling == right.scaling && left.offset == right.offset;
		}

		/// <summary>
		/// Determines whether two <b>ScalingTranslation</b> objects are different. The result
		/// specifies whether the values of the <b>Scaling</b> and
		/// <see cref="ScalingTranslation.Offset">Offset</see> properties of the two
		/// <b>ScalingTranslation</b> objects are unequal.
		/// </summary>
		/// <param name="left">A <b>ScalingTranslation</b> to compare.</param>
		/// <param name="right">A <b>ScalingTranslation</b> to compare.</param>
		/// <returns>This method returns true if the <b>Scaling</b> and
		/// <b>Offset</b> properties of left and right are not equal; otherwise, false.</returns>
		public static bool operator !=(ScalingTranslation left, ScalingTranslation right)
		{
			return !(left == right);
		}

		/// <summary>
		/// Converts a <see cref="Scaling"/> to a <see cref="ScalingTranslation">ScalingTranslation</see>.
		/// The offset is zero, this is the same as applying the scaling object to space.
		/// </summary>
		/// <returns>A transformation equal to the specified scaling object.</returns>
		/// <remarks>
		/// The offset will be <see cref="Vector.Empty"/>.
		/// </remarks>
		public static implicit operator ScalingTranslation(Scaling scaling)
		{
			return new ScalingTranslation(scaling);
		}

		/// <summary>
		/// Multiplies two <see cref="ScalingTranslation">ScalingTranslation</see> objects.
		/// </summary>
		/// <param name="left">A <b>ScalingTranslation</b> to multiply.</param>
		/// <param name="right">A <b>ScalingTranslation</b> to multiply.</param>
		/// <returns>A <b>ScalingTranslation</b> that results from multiplying left by right.
		/// </returns>
		public static ScalingTranslation operator *(ScalingTranslation left, ScalingTranslation right)
		{
			// Left is applied first, then right. The factors commute but the offsets do not, so
			// operand order matters.
			return left.Multiply(right);
		}

		/// <summary>
		/// Transforms a rectangle by the specified transformation. This operator
		/// calls <see cref="TransformRectangle"/>.
		/// </summary>
		/// <param name="left">The transformation to apply.</param>
		/// <param name="right">The rectangle to transform.</param>
		/// <returns>The transformed <b>RectangleF</b>.</returns>
		public static RectangleF operator *(ScalingTranslation left, RectangleF right)
		{
			return left.TransformRectangle(right);
		}

		/// <summary>
		/// Transforms a rectangle by the specified transformation. This operator
		/// calls <see cref="TransformRectangle"/>.
		/// </summary>
		/// <param name="left">The rectangle to transform.</param>
		/// <param name="right">The transformation to apply.</param>
		/// <returns>The transformed <b>RectangleF</b>.</returns>
		public static RectangleF operator *(RectangleF left, ScalingTranslation right)
		{
			return right * left;
		}
	}
}

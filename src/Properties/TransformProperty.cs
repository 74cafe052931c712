namespace TorraNor.Drawing.Properties {
	using System;
	using System.Drawing;


	/*/
	/// <summary>
	/// Contains the transformation for an element.
	/// </summary>
	//*/
	[Serializable]
	internal class TransformProperty: PropertyBase {
		static TransformProperty() {
			Key = CreateKey();
			SetTemplate(Key, new TransformProperty());
		}


		/*/
		/// <summary>
		/// Creates a new <see cref="TransformProperty"/>.
		/// </summary>
		//*/
		public TransformProperty() {
			// computeReference is true, so the reference location is not computed here; it is
			// computed from Parent.Bounds on first read.
			t = Transformation.Identity;
			reference = TransformationReference.Default;
			computeReference = true;
		}


		/*/
		/// <summary>
		/// Creates a new <see cref="TransformProperty"/> as a copy of the specified original.
		/// </summary>
		/// <param name="original">
		/// Another <see cref="TransformProperty"/> to initialize the new instance from.
		/// </param>
		//*/
		public TransformProperty(TransformProperty original) {
			t = original.t;
			reference = original.reference;
			// The reference is copied, but the copy still recomputes it against its own
			// Parent.Bounds on first use instead of trusting the cached location.
			computeReference = true;
		}


		/*/
		/// <summary>
		/// The type key that identifies <see cref="TransformProperty"/> instances.
		/// </summary>
		//*/
		public static readonly int Key;


		protected internal override int TypeKey { get { return Key; } }


		/*/
		/// <summary>
		/// Gets a value indicating whether the transformation is the identity transformation.
		/// </summary>
		//*/
		public virtual bool IsIdentity { get { return t.IsIdentity; } }



		#region Transformation

		/*/
		/// <summary>
		/// Gets or sets the offset.
		/// </summary>
		//*/
		public Vector Offset {
			get { return t.Offset; }
			set {
				// Assigning an equal value returns early, so no Shape change is raised; the other
				// transformation setters follow the same rule.
				if (t.Offset == value)
					return;
				t.Offset = value;
				Changed(ChangeType.Shape);
			}
		}


		/*/
		/// <summary>
		/// Gets or sets the scaling.
		/// </summary>
		//*/
		public Scaling Scaling {
			get { return t.Scaling; }
			set {
				if (t.Scaling == value)
					return;
				t.Scaling = value;
				Changed(ChangeType.Shape);
			}
		}


		/*/
		/// <summary>
		/// Gets or sets the shearing.
		/// </summary>
		//*/
		public float Shearing {
			get { return t.Shearing; }
			set {
				if (t.Shearing == value)
					return;
				t.Shearing = value;
				Changed(ChangeType.Shape);
			}
		}


		/*/
		/// <summary>
		/// Gets or sets the rotation.
		/// </summary>
		//*/
		public float Rotation {
			get { return t.Rotation; }
			set {
				if (t.Rotation == value)
					return;
				t.Rotation = value;
				Changed(ChangeType.Shape);
			}
		}


		/*/
		/// <summary>
		/// Contains the reference point.
		/// </summary>
		//*/
		private TransformationReference reference;


		/*/
		/// <summary>
		/// Gets or sets the transformation.
		/// </summary>
		//*/
		public Transformation Transformation {
			get { return t; }
			set {
				if (t == value)
					return;
				t = value;
				Changed(ChangeType.Shape);
			}
		}


		/*/
		/// <summary>
		/// Contains the transformation.
		/// </summary>
		//*/
		private Transformation t;


		/*/
		/// <summary>
		/// Gets the transformation matrix.
		/// </summary>
		//*/
		public FMatrix Matrix {
			get {
				// The identity shortcut avoids reading ReferencePoint, which could trigger a
				// recompute from Parent.Bounds.
				if (t.IsIdentity)
					return FMatrix.Identity;
				return t.GetMatrix(ReferencePoint);
			}
		}


		/*/
		/// <summary>
		/// Gets or sets the reference point description.
		/// </summary>
		//*/
		public TransformationReference Reference {
			get {
				if (computeReference)
					ComputeReferencePoint();
				return reference;
			}
			set {
				// A change happens when the type differs, or, for Absolute and Relative, when the
				// location differs. For the other types a new Location in value is ignored. Note
				// that && binds tighter than ||.
				if (reference.Type != value.Type
				|| (value.Type == TransformationReferenceType.Absolute || value.Type == TransformationReferenceType.Relative)
				   && value.Location != reference.Location) {
					
					// Absolute and Relative carry their own location and are taken as given. Other
					// types take only the type, and their location is recomputed from the parent
					// bounds.
					if (value.Type == TransformationReferenceType.Relative
					|| value.Type == TransformationReferenceType.Absolute) {
						reference = value;
					}
					else {
						reference.Type = value.Type;
						ComputeReferencePoint();
					}
				
					Changed(ChangeType.Shape);
				}
			}
		}
		
		private bool computeReference;
		
		/*/
		/// <summary>
		/// Gets the reference point.
		/// </summary>
		//*/
		public Vector ReferencePoint {
			get {
				if (computeReference)
					ComputeReferencePoint();
				if (reference.Type == TransformationReferenceType.Relative) {
					RectangleF bounds = Parent.Bounds;
					// A Relative location is a fraction of the parent bounds. For example, bounds
					// (10, 20, 100, 50) with location (0.5, 0.5) give (10 + 50, 20 + 25) = (60,
					// 45).
					return (Vector) bounds.Location + new Vector(bounds.Width * reference.Location.X, bounds.Height * reference.Location.Y);
				}
				return reference.Location;
			}
		}
		
		private void ComputeReferencePoint() {
			// The cached location is computed from the current parent bounds, and it is not
			// recomputed again until BoundsChanged sets the flag.
			reference.UpdateLocation(Parent.Bounds);
			computeReference = false;
		}
		
		#endregion Transformation


		/*/
		/// <summary>
		/// Copies the property to a new instance of the same type and returns it.
		/// </summary>
		/// <returns>
		/// A copy of the property.
		/// </returns>
		//*/
		public override PropertyBase Clone() {
			return new TransformProperty(this);
		}


		/*/
		/// <summary>
		/// Invalidates the cached reference point, causing it to be recaculated when needed.
		/// </summary>
		//*/
		public void BoundsChanged() {
			// An Absolute point does not depend on the bounds, so it is never invalidated here.
			if (reference.Type != TransformationReferenceType.Absolute)
				computeReference = true;
		}




		/*/
		/// <summary>
		/// Gets a value indicating whether the reference point is actually used by the transformation.
		/// </summary>
		//*/
		public bool ReferencePointUsed {
			// Returns false while a recompute is pending, for Absolute references, and when the
			// transformation is only an offset, because an offset alone does not use the reference
			// point.
			get { return !computeReference && reference.Type != TransformationReferenceType.Absolute && (t.IsScaled || t.IsSheared || t.IsRotated); }
		}


		/*/
		/// <summary>
		/// Multiplies the current transformation with the specified matrix.
		/// </summary>
		/// <param name="m">
		/// Another matrix to multiply the current transformation with.
		/// </param>
		//*/
		public void Multiply(FMatrix m) {
			// An identity matrix returns early, so no Shape change is raised; Rotate and Scale do
			// the same for a zero angle and an identity scaling.
			if (m.IsIdentity)
				return;
			t.Multiply(m, ReferencePoint);
			Changed(ChangeType.Shape);
		}


		/*/
		/// <summary>
		/// Rotates the element.
		/// </summary>
		/// <param name="angle">
		/// The angle to rotate by (in radians).
		/// </param>
		/// <param name="reference">
		/// The rotation center point (relative to the internal bounds).
		/// </param>
		//*/
		public void Rotate(float angle, Vector reference) {
			if (angle == 0)
				return;
			t.Rotate(angle, reference, ReferencePoint);
			Changed(ChangeType.Shape);
		}


		/*/
		/// <summary>
		/// Scales the element.
		/// </summary>
		/// <param name="scaling">
		/// The scale to scale by.
		/// </param>
		/// <param name="reference">
		/// The scaling center point (relative to the internal bounds).
		/// </param>
		//*/
		public void Scale(Scaling scaling, Vector reference) {
			if (scaling.IsIdentity)
				return;
			t.Scale(scaling, reference, ReferencePoint);
			Changed(ChangeType.Shape);
		}


		/*/
		/// <summary>
		/// Scales the coordinates of the property.
		/// </summary>
		/// <param name="scaling">
		/// The scaling of the <see cref="Picture.Dpi"/> of the parent <see cref="Picture"/>.
		/// </param>
		//*/
		protected internal override void ScaleCoordinates(Scaling scaling) {
			// The offset is always scaled. The reference location is scaled only when it is
			// Absolute, because the other types are derived from the bounds or stored as
			// fractions. Changed is raised even when the scaling is the identity.
			t.Offset *= scaling;
			if (reference.Type == TransformationReferenceType.Absolute)
				reference.Location *= scaling;
			Changed(ChangeType.Shape);
		}


		/*/
		/// <summary>
		/// Prepares drawing of the <see cref="Element"/> the property belongs to by <see cref="Element.Prepare"/>.
		/// </summary>
		/// <param name="context">
		/// The <see cref="DrawContext"/> to use.
		/// </param>
		//*/
		public override void BeginDraw(DrawContext context) {
			// EndDraw pops under the same IsIdentity test, keeping the context's transformation
			// stack balanced.
			if (!IsIdentity)
				context.PushTransformation(this);
		}


		/*/
		/// <summary>
		/// Prepares drawing of the <see cref="Element"/> the property belongs to by <see cref="Element.EndPrepare"/>.
		/// </summary>
		/// <param name="context">
		/// The <see cref="DrawContext"/> to use.
		/// </param>
		//*/
		public override void EndDraw(DrawContext context) {
			if (!IsIdentity)
				context.PopTransformation();
		}


		/*/
		/// <summary>
		/// Prepends the transformation to the specified Matrix.
		/// </summary>
		/// <param name="m">
		/// The <see cref="System.Drawing.Drawing2D.Matrix"/> for prepending the transformation.
		/// </param>
		//*/
		protected internal virtual void PrependTransformation(System.Drawing.Drawing2D.Matrix m) {
			t.PrependTransformation(m, ReferencePoint);
		}
	}
}

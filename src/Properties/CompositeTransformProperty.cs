namespace TorraNor.Drawing.Properties {
	using System;
	using System.Drawing;


	/*/
	/// <summary>
	/// A class used for a standard <see cref="Transformation"/> with automatic bounding box.
	/// </summary>
	//*/
	[Serializable]
	internal sealed class CompositeTransformProperty: TransformProperty {
		
		/// <summary>
		/// Registers the type key and the template before Key is first read.
		/// </summary>
		static CompositeTransformProperty() {
			Key = CreateKey();
			SetTemplate(Key, new CompositeTransformProperty());
		}
		
		
		/*/
		/// <summary>
		/// Creates a new <see cref="CompositeTransformProperty"/>.
		/// </summary>
		//*/
		public CompositeTransformProperty() {
			// Starts as identity, so Bounds equals the internal bounds until it is moved or
			// resized.
			tsMatrix = ScalingTranslation.Identity;
		}


		/*/
		/// <summary>
		/// Creates a new <see cref="CompositeTransformProperty"/> as a copy of the specified original.
		/// </summary>
		/// <param name="original">
		/// Another <see cref="CompositeTransformProperty"/> to initialize the new instance from.
		/// </param>
		//*/
		public CompositeTransformProperty(CompositeTransformProperty original): base(original) {
			tsMatrix = original.tsMatrix;
			internalBounds = original.internalBounds;
			if (original.clipData != null) {
				// The clip data is copied field by field into a new instance so that the copy does
				// not share clip state; EndDraw writes to EraseRectangle.
				clipData = new ClipRectangleData();
				clipData.DrawRectangle = original.clipData.DrawRectangle;
				clipData.EraseRectangle = original.clipData.EraseRectangle;
			}
		}


		/*/
		/// <summary>
		/// The type key that identifies <see cref="CompositeTransformProperty"/> instances.
		/// </summary>
		//*/
		public static readonly new int Key;


		protected internal override int TypeKey { get { return Key; } }
		
		
		/*/
		/// <summary>
		/// Gets a value indicating whether the transformation is the identity transformation.
		/// </summary>
		//*/
		public override bool IsIdentity { get { return base.IsIdentity && tsMatrix.IsIdentity; } }
		
		
		private ScalingTranslation tsMatrix;


		/*/
		/// <summary>
		/// Gets or sets the location.
		/// </summary>
		//*/
		public Vector Location {
			// This is the top-left corner of the transformed internal bounds, not the translation
			// part of the matrix.
			get { return (Vector) (tsMatrix * internalBounds).Location; }
			set {
				RectangleF bounds = tsMatrix * internalBounds;
				// The shift is the difference between the requested and the current location. For
				// example, a current location of (10,20) and a request for (15,20) translate by
				// (5,0).
				Vector newOffset = value - (Vector) bounds.Location;
				if (newOffset.IsEmpty)
					return;
				tsMatrix.Translate(newOffset);
				Changed(ChangeType.Bounds);
			}
		}
		
		
		/// <summary>
		/// Serialized only when the transform moves the shape away from its internal location.
		/// </summary>
		public bool ShouldSerializeLocation() { return Location != (Vector) internalBounds.Location; }
		
		
		public void ResetLocation() { Location = (Vector) internalBounds.Location; }
		
		
		/*/
		/// <summary>
		/// Gets or sets the size.
		/// </summary>
		//*/
		public FSize Size {
			// Translation does not affect size, so only the scaling is applied.
			get { return (FSize) tsMatrix.TransformRectangleNoTranslation(internalBounds).Size; }
			// Keeps the current location and rebuilds the transform through Bounds.
			set { Bounds = new RectangleF((PointF) Location, value); }
		}
		
		
		/// <summary>
		/// A translation alone does not make the size serializable.
		/// </summary>
		public bool ShouldSerializeSize() { return !tsMatrix.Scaling.IsIdentity; }
		
		
		public void ResetSize() { Size = (FSize) internalBounds.Size; }
		
		
		/*/
		/// <summary>
		/// Gets or sets the display rectangle.
		/// </summary>
		//*/
		public RectangleF Bounds {
			get { return tsMatrix * internalBounds; }
			set {
				// Builds the transform that maps the internal bounds onto the requested rectangle.
				ScalingTranslation stMatrix = new ScalingTranslation(internalBounds, value);
				// An unchanged transform raises no change notification.
				if (stMatrix == tsMatrix)
					return;
				tsMatrix = stMatrix;
				Changed(ChangeType.Bounds);
			}
		}
		
		
		/*/
		/// <summary>
		/// Gets the shape rectangle.
		/// </summary>
		//*/
		public RectangleF InternalBounds { get { return internalBounds; } }
		
		private RectangleF internalBounds;
		
		internal void SetInternalBounds(RectangleF value) {
			if (internalBounds == value)
				return;
			internalBounds = value;
			// tsMatrix is kept as it is, so the displayed Bounds moves and scales together with
			// the new internal bounds.
			BoundsChanged();
		}
		
		
		private ClipRectangleData clipData;
		
		/*/
		/// <summary>
		/// Gets or sets the clip rectangle.  The clip rectangle must scale proportionally with the <see cref="Bounds"/>.
		/// </summary>
		//*/
		public RectangleF ClipRectangle {
			get { return clipData == null ? RectangleF.Empty : clipData.DrawRectangle; }
			set {
				// A zero width or height removes the clip entirely rather than storing an empty
				// clip.
				if (value.Width == 0 || value.Height == 0) {
					ResetClip();
					return;
				}
				// A newly created clip starts with an empty erase rectangle.
				if (clipData == null)
					clipData = new ClipRectangleData();
				else if (clipData.DrawRectangle == value)
					return;
				clipData.DrawRectangle = value;
				Changed(ChangeType.Shape);
			}
		}
		
		
		/*/
		/// <summary>
		/// Resets the clip rectangle.
		/// </summary>
		//*/
		public void ResetClip() {
			if (clipData == null)
				return;
			clipData = null;
			Changed(ChangeType.Shape);
		}
		

		/*/
		/// <summary>
		/// Gets the transformation from child to parent coordinates.
		/// </summary>
		/// <returns>
		/// The child-to-parent transformation <see cref="FMatrix"/> for the property it is called on.
		/// </returns>
		//*/
		public FMatrix GetChildToParentMatrix() {
			// Skips the multiplication when the base transformation adds nothing.
			if (base.IsIdentity)
				return tsMatrix;
			return tsMatrix * Matrix;
		}


		/*/
		/// <summary>
		/// Copies the property to a new instance of the same type and returns it.
		/// </summary>
		/// <returns>
		/// A copy of the property.
		/// </returns>
		//*/
		public override PropertyBase Clone() {
			return new CompositeTransformProperty(this);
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
			base.ScaleCoordinates(scaling);
			// Only the translation part is scaled; the scale factors and the clip rectangles are
			// handled separately.
			tsMatrix.Offset *= scaling;
			if (clipData != null) {
				clipData.DrawRectangle *= scaling;
				clipData.EraseRectangle *= scaling;
			}
			Changed(ChangeType.Bounds);
		}


		/*/
		/// <summary>
		/// Prepares drawing of the <see cref="Element"/> the property belongs to by <see cref="Element.Prepare"/>.
		/// </summary>
		/// <param name="context">
		/// The <see cref="DrawContext"/> to use.
		/// </param>
		//*/
		public override void BeginPrepareDraw(DrawContext context) {
			if (clipData != null)
				context.PushClip(clipData.EraseRectangle, clipData.DrawRectangle);
			base.BeginPrepareDraw(context);
		}


		/*/
		/// <summary>
		/// Prepares drawing of the <see cref="Element"/> the property belongs to by <see cref="Element.EndPrepare"/>.
		/// </summary>
		/// <param name="context">
		/// The <see cref="DrawContext"/> to use.
		/// </param>
		//*/
		public override void EndPrepareDraw(DrawContext context) {
			// Pops before the base call, mirroring the push that comes before the base call in
			// BeginPrepareDraw.
			if (clipData != null)
				context.PopClip();
			base.EndPrepareDraw(context);
		}


		/*/
		/// <summary>
		/// Prepares drawing of the <see cref="Element"/> the property belongs to by <see cref="Element.Draw"/>.
		/// </summary>
		/// <param name="context">
		/// The <see cref="DrawContext"/> to use.
		/// </param>
		//*/
		public override void BeginDraw(DrawContext context) {
			if (clipData != null)
				context.PushClip(clipData.EraseRectangle, clipData.DrawRectangle);
			base.BeginDraw(context);
		}


		/*/
		/// <summary>
		/// Prepares drawing of the <see cref="Element"/> the property belongs to by <see cref="Element.EndDraw"/>.
		/// </summary>
		/// <param name="context">
		/// The <see cref="DrawContext"/> to use.
		/// </param>
		//*/
		public override void EndDraw(DrawContext context) {
			if (clipData != null) {
				context.PopClip();
				// After each completed draw the erase rectangle catches up with the drawn one.
				// Until then, a changed ClipRectangle still pushes the previous area for erasing.
				clipData.EraseRectangle = clipData.DrawRectangle;
			}
			base.EndDraw(context);
		}


		/*/
		/// <summary>
		/// Prepends the transformation to the specified Matrix.
		/// </summary>
		/// <param name="m">
		/// The <see cref="System.Drawing.Drawing2D.Matrix"/> for prepending the transformation.
		/// </param>
		//*/
		protected internal sealed override void PrependTransformation(System.Drawing.Drawing2D.Matrix m) {
			base.PrependTransformation(m);
			// An identity transform is not prepended.
			if (!tsMatrix.IsIdentity)
				tsMatrix.PrependTransformation(m);
		}
		
		
		/*/
		/// <summary>
		/// Contains extra information for the clip rectangle functionality.
		/// </summary>
		//*/
		private class ClipRectangleData {
			/// <summary>
			/// Holds the DrawRectangle from the last completed draw.
			/// </summary>
			public RectangleF EraseRectangle;
			public RectangleF DrawRectangle;
		}
	}
}

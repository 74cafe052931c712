namespace TorraNor.Drawing.Properties {
	using System;
	using TorraNor.Drawing.Styles;


	/*/
	/// <summary>
	/// Contains a reference to a style.
	/// </summary>
	//*/
	[Serializable]
	internal sealed class StyleReferenceProperty: PropertyBase {
		/// <summary>
		/// Registers the type key and an unnamed template once for this type.
		/// </summary>
		static StyleReferenceProperty() {
			Key = CreateKey();
			SetTemplate(Key, new StyleReferenceProperty());
		}


		/*/
		/// <summary>
		/// Creates a new <see cref="StyleReferenceProperty"/>.
		/// </summary>
		//*/
		public StyleReferenceProperty() {
			// An empty name means no style, and BeginDraw then does nothing.
			styleName = "";
		}
		
		
		/*/
		/// <summary>
		/// Creates a new <see cref="StyleReferenceProperty"/> as a copy of the specified original.
		/// </summary>
		/// <param name="original">
		/// An <see cref="StyleReferenceProperty"/> to initialize the new instance from.
		/// </param>
		//*/
		private StyleReferenceProperty(StyleReferenceProperty original) {
			// Only the name is copied, not the bound style. The copy binds and registers its own
			// reference on its first draw, and disposing it leaves the original's reference alone.
			styleName = original.styleName;
		}
		
		
		/*/
		/// <summary>
		/// Releases all resources used by <see cref="StyleReferenceProperty"/>.
		/// </summary>
		//*/
		public override void Dispose() {
			// ReleaseStyle runs first because it needs Parent to remove the reference.
			ReleaseStyle();
			base.Dispose();
		}
		
		
		/*/
		/// <summary>
		/// Releases the style reference.
		/// </summary>
		//*/
		private void ReleaseStyle() {
			if (style != null) {
				// The reference was added with Parent, so it is removed with Parent. Changing
				// Parent while a style is bound would remove a different reference.
				style.RemoveReference(Parent);
				style = null;
			}
		}


		/*/
		/// <summary>
		/// The type key that identifies <see cref="StyleReferenceProperty"/> instances.
		/// </summary>
		//*/
		public static readonly int Key;


		protected internal override int TypeKey { get { return Key; } }


		/*/
		/// <summary>
		/// Gets or sets the name of the referenced <see cref="Style"/> in the document.
		/// </summary>
		//*/
		public string StyleName {
			get { return styleName; }
			set {
				// Null is stored as "" so the equality check and the empty check in BeginDraw
				// treat both alike.
				if (value == null)
					value = "";
				if (styleName == value)
					return;
				styleName = value;
				// Dropping the binding makes the next BeginDraw look up the style under the new
				// name.
				ReleaseStyle();
				Parent.Changed(ChangeType.Shape);
			}
		}
		
		private string styleName;
		
		
		/*/
		/// <summary>
		/// Gets the instance of the referenced <see cref="Style"/> in the document, or <b>null</b> if there is no <see cref="Style"/> with the <see cref="StyleName"/> in the document.
		/// </summary>
		//*/
		public Style Style { get { return style; } }
		
		private Style style;
		
		
		/*/
		/// <summary>
		/// Unbinds the style if it matches the specified value.
		/// </summary>
		/// <param name="style">
		/// The style to unbind from.
		/// </param>
		//*/
		public void UnbindStyle(Style style) {
			// Clears the binding without calling RemoveReference. The name is kept, so a later
			// BeginDraw can bind to another style with that name.
			if (style == this.style) {
				this.style = null;
				Parent.Changed(ChangeType.Shape);
			}
		}
		
		
		/*/
		/// <summary>
		/// Updates the reference the style has been changed.
		/// </summary>
		/// <param name="style">
		/// The style whose name has been changed.
		/// </param>
		//*/
		public void StyleNameChanged(Style style) {
			// Keeps the stored name in step with a rename of the bound style, so a later lookup by
			// name finds the same style.
			if (style == this.style)
				styleName = style.Name;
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
			return new StyleReferenceProperty(this);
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
			// The style is bound on first use. When no style with the name exists, nothing is
			// pushed and style stays null, so EndDraw pops nothing.
			if (styleName == null || styleName == "")
				return;
			if (style == null) {
				style = context.FindStyle(styleName);
				if (style == null)
					return;
				style.AddReference(Parent);
			}
			style.PushSubStyles(context);
		}


		/*/
		/// <summary>
		/// Prepares drawing of the <see cref="Element"/> the property belongs to by <see cref="Element.EndPrepare"/>.
		/// </summary>
		/// <param name="context">
		/// The <see cref="DrawContext"/> to use.
		/// </param>
		//*/
		public override void EndDraw(DrawContext context)  {
			if (style != null)
				style.PopSubStyles(context);
		}
	}
}

namespace TorraNor.Drawing.Properties {
	using System;
	using TorraNor.Drawing.Styles;


	/*/
	/// <summary>
	/// Contains a <see cref="TextStyle"/> instance.
	/// </summary>
	//*/
	[Serializable]
	internal sealed class TextStyleProperty: SubStyleProperty {
		/// <summary>
		/// Registers the type key and an empty template once for this type.
		/// </summary>
		static TextStyleProperty() {
			Key = CreateKey();
			SetTemplate(Key, new TextStyleProperty());
		}


		/*/
		/// <summary>
		/// Creates a new <see cref="TextStyleProperty"/>.
		/// </summary>
		//*/
		public TextStyleProperty() {
		}


		/*/
		/// <summary>
		/// Creates a new <see cref="TextStyleProperty"/> as a copy of the specified <see cref="TextStyle"/>.
		/// </summary>
		/// <param name="textStyle">
		/// A <see cref="TextStyle"/> to initialize the new instance from.
		/// </param>
		//*/
		public TextStyleProperty(TextStyle textStyle):
				base(textStyle) {
		}


		/*/
		/// <summary>
		/// Creates a new <see cref="TextStyleProperty"/> as a copy of the specified original.
		/// </summary>
		/// <param name="original">
		/// An <see cref="TextStyleProperty"/> to initialize the new instance from.
		/// </param>
		//*/
		private TextStyleProperty(TextStyleProperty original):
				base(original) {
		}


		/*/
		/// <summary>
		/// The type key that identifies <see cref="TextStyleProperty"/> instances.
		/// </summary>
		//*/
		public static readonly int Key;


		protected internal override int TypeKey { get { return Key; } }
		
		
		public TextStyle TextStyle {
			// The cast is valid because this class only ever passes a TextStyle, or null, to the
			// base.
			get { return (TextStyle) subStyle; }
			set { SetSubStyle(value); }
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
			// The base copy constructor clones the text style, so the copy and the original can
			// change independently.
			return new TextStyleProperty(this);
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
			if (subStyle == null)
				return;
			// The early return avoids calling ScaleCoordinates on the null that TextStyle returns.
			TextStyle.ScaleCoordinates(scaling);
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
			// Pushes only when a text style exists. EndDraw pops under the same test, so the two
			// stay paired while the sub-style is not replaced between them.
			if (subStyle != null)
				context.PushTextStyle(TextStyle);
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
			if (subStyle != null)
				context.PopTextStyle();
		}
	}
}

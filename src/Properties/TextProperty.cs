namespace TorraNor.Drawing.Properties {
	using System;
	using System.Drawing;
	using System.Security.Permissions;


	/*/
	/// <summary>
	/// Contains a string of text.
	/// </summary>
	//*/
	[Serializable]
	internal sealed class TextProperty: PropertyBase {
		static TextProperty() {
			Key = CreateKey();
			SetTemplate(Key, new TextProperty());
		}


		/*/
		/// <summary>
		/// Creates a new <see cref="TextProperty"/>.
		/// </summary>
		//*/
		public TextProperty() {
			text = "";
		}


		/*/
		/// <summary>
		/// Creates a new <see cref="TextProperty"/> as a copy of the specified original.
		/// </summary>
		/// <param name="original">
		/// Another <see cref="TextProperty"/> to initialize the new instance from.
		/// </param>
		//*/
		private TextProperty(TextProperty original) {
			// Only the text is copied. PixelBounds starts as Rectangle.Empty in the clone, because
			// it is set during Element.Prepare.
			text = original.text;
		}


		/*/
		/// <summary>
		/// The type key that identifies <see cref="TextProperty"/> instances.
		/// </summary>
		//*/
		public static readonly int Key;


		protected internal override int TypeKey { get { return Key; } }


		/*/
		/// <summary>
		/// Gets or sets the string of text.
		/// </summary>
		//*/
		public string Text {
			get { return text; }
			set {
				// Assigning an equal string returns early, so no Shape change is raised for an
				// assignment that changes nothing.
				if (text == value)
					return;
				text = value;
				Changed(ChangeType.Shape);
			}
		}
		
		private string text;
		
		
		
		/*/
		/// <summary>
		/// Gets or sets the pixel bounds of the <see cref="Label"/> as rendered by <see cref="Element.Prepare"/>.  (Internal use only)
		/// </summary>
		//*/
		public Rectangle PixelBounds {
			get { return pixelBounds; }
			set { pixelBounds = value; }
		}
		
		private Rectangle pixelBounds;


		/*/
		/// <summary>
		/// Copies the property to a new instance of the same type and returns it.
		/// </summary>
		/// <returns>
		/// A copy of the property.
		/// </returns>
		//*/
		public override PropertyBase Clone() {
			return new TextProperty(this);
		}
		
		
		/*/
		/// <summary>
		/// Resets the property to its default values.
		/// </summary>
		//*/
		public override void Reset() {
			// Reset clears the text without raising Changed and leaves PixelBounds as it is.
			text = "";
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
			// Empty text is never published to the context. EndDraw uses the same test, so
			// ResetTextProperty runs only when the context was actually set.
			if (text != "")
				context.TextProperty = this;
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
			if (text != "")
				context.ResetTextProperty();
		}
	}
}

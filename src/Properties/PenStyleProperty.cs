namespace TorraNor.Drawing.Properties {
	using System;
	using TorraNor.Drawing.Styles;


	/*/
	/// <summary>
	/// Contains a <see cref="PenStyle"/> instance.
	/// </summary>
	//*/
	[Serializable]
	internal sealed class PenStyleProperty: SubStyleProperty {
		static PenStyleProperty() {
			Key = CreateKey();
			SetTemplate(Key, new PenStyleProperty());
		}


		/*/
		/// <summary>
		/// Creates a new <see cref="PenStyleProperty"/>.
		/// </summary>
		//*/
		public PenStyleProperty() {
		}


		/*/
		/// <summary>
		/// Creates a new <see cref="PenStyleProperty"/> as a copy of the specified <see cref="PenStyle"/>.
		/// </summary>
		/// <param name="penStyle">
		/// A <see cref="PenStyle"/> to initialize the new instance from.
		/// </param>
		//*/
		public PenStyleProperty(PenStyle penStyle):
				base(penStyle) {
		}


		/*/
		/// <summary>
		/// Creates a new <see cref="PenStyleProperty"/> as a copy of the specified original.
		/// </summary>
		/// <param name="original">
		/// An <see cref="PenStyleProperty"/> to initialize the new instance from.
		/// </param>
		//*/
		private PenStyleProperty(PenStyleProperty original):
				base(original) {
		}


		/*/
		/// <summary>
		/// The type key that identifies <see cref="PenStyleProperty"/> instances.
		/// </summary>
		//*/
		public static readonly int Key;


		protected internal override int TypeKey { get { return Key; } }


		public PenStyle PenStyle {
			// Returns null when no sub-style is set.
			get { return (PenStyle) subStyle; }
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
			// Uses the private copy constructor so the base copies the sub-style.
			return new PenStyleProperty(this);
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
			// The width is scaled only when it was set explicitly, and only by the X factor. For
			// example, a width of 2 at scaling.X 1.5 becomes 3.
			if (subStyle == null || !PenStyle.WidthIsSet)
				return;
			// This changes the PenStyle instance held by this property in place.
			PenStyle.Width *= scaling.X;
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
			// EndDraw tests the same condition, so push and pop stay paired as long as the style
			// is not replaced between the two calls.
			if (subStyle != null)
				context.PushPenStyle(PenStyle);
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
				context.PopPenStyle();
		}
	}
}

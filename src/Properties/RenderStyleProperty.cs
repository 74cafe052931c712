namespace TorraNor.Drawing.Properties {
	using System;
	using TorraNor.Drawing.Styles;


	/*/
	/// <summary>
	/// Contains a <see cref="RenderStyle"/> instance.
	/// </summary>
	//*/
	[Serializable]
	internal class RenderStyleProperty: SubStyleProperty {
		static RenderStyleProperty() {
			Key = CreateKey();
			SetTemplate(Key, new RenderStyleProperty());
		}


		/*/
		/// <summary>
		/// Creates a new <see cref="RenderStyleProperty"/>.
		/// </summary>
		//*/
		public RenderStyleProperty() {
		}


		/*/
		/// <summary>
		/// Creates a new <see cref="RenderStyleProperty"/> as a copy of the specified <see cref="RenderStyle"/>.
		/// </summary>
		/// <param name="renderStyle">
		/// A <see cref="RenderStyle"/> to initialize the new instance from.
		/// </param>
		//*/
		public RenderStyleProperty(RenderStyle renderStyle):
				base(renderStyle) {
		}


		/*/
		/// <summary>
		/// Creates a new <see cref="RenderStyleProperty"/> as a copy of the specified original.
		/// </summary>
		/// <param name="original">
		/// An <see cref="RenderStyleProperty"/> to initialize the new instance from.
		/// </param>
		//*/
		private RenderStyleProperty(RenderStyleProperty original):
				base(original) {
		}


		/*/
		/// <summary>
		/// The type key that identifies <see cref="RenderStyleProperty"/> instances.
		/// </summary>
		//*/
		public static readonly int Key;


		protected internal override int TypeKey { get { return Key; } }
		
		
		/// <summary>
		/// The style is stored in the base subStyle field and cast back on read, so that field must
		/// only hold a RenderStyle. Writes go through SetSubStyle rather than assigning the field
		/// directly.
		/// </summary>
		public RenderStyle RenderStyle {
			get { return (RenderStyle) subStyle; }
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
			// Copying is delegated to the SubStyleProperty copy constructor.
			return new RenderStyleProperty(this);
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
			// A style is pushed only when one is set. EndDraw pops under the same null test, so
			// every push on the context's style stack is matched by exactly one pop.
			if (subStyle != null)
				context.PushRenderStyle(RenderStyle);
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
			// The null test here must stay the same as in BeginDraw; otherwise a push and a pop
			// would no longer match.
			if (subStyle != null)
				context.PopRenderStyle();
		}
	}
}

/*
 * Attaches a brush style to an element's property list: drawing pushes the style onto the draw
 * context before the element and pops it after. The static constructor reserves a type key and
 * registers an empty instance as the template that PropertyBase.CreateDefault clones.
 */
using TorraNor.Drawing.Styles;

namespace TorraNor.Drawing.Properties {
	sealed class BrushStyleProperty : SubStyleProperty {
		public static readonly int Key;

		static BrushStyleProperty() {
			Key = PropertyBase.CreateKey();
			SetTemplate(Key, new BrushStyleProperty());
		}

		public BrushStyleProperty() {}

		public BrushStyleProperty(BrushStyle brushStyle)
			: base(brushStyle) {}

		BrushStyleProperty(BrushStyleProperty original)
			: base(original) {}

		protected internal override int TypeKey {
			get { return Key; }
		}
		

		public BrushStyle BrushStyle {
			// Throws InvalidCastException if the held sub-style is not a BrushStyle.
			get { return (BrushStyle) subStyle; }

			set { SetSubStyle(value); }
		}

		public override PropertyBase Clone() {
			return new BrushStyleProperty(this);
		}

		public override void BeginDraw(DrawContext context) {
			// Both push and pop check subStyle, so they stay paired as long as the sub-style isn't
			// replaced between BeginDraw and EndDraw.
			if (subStyle != null)
				context.PushBrushStyle(BrushStyle);
		}

		public override void EndDraw(DrawContext context) {
			if (subStyle != null)
				context.PopBrushStyle();
		}
	}
}

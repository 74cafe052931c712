using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using TorraNor.Drawing.Styles.Design;


namespace TorraNor.Drawing.Styles {
	/// <summary>
	/// The base of the SubStyles that describe how an area is filled
	/// (solid, hatch, linear gradient, texture).
	/// </summary>
	[Editor(typeof(BrushStyleEditor), typeof(System.Drawing.Design.UITypeEditor))]
	public abstract class BrushStyle : SubStyle {
		/// <summary>
		/// The opacity (between 0 and 1) of the fill.
		/// </summary>
		public abstract float Opacity { get; set; }

		/// <summary>
		/// Reports if the opacity has been set to a value other than 100%.
		/// </summary>
		public abstract bool OpacityIsSet { get; }

		/// <summary>
		/// Sets the opacity to 100%.
		/// </summary>
		public abstract void ResetOpacity();

		/// <summary>
		/// The kind of brush this style produces.
		/// </summary>
		protected internal abstract PenType PenType { get; }

		/// <summary>
		/// Combines this BrushStyle with another one; values set here win over those of <c>s</c>.
		/// </summary>
		/// <param name="s">The BrushStyle to combine with.</param>
		/// <returns>A new BrushStyle.</returns>
		public abstract BrushStyle Union(BrushStyle s);

		/// <summary>
		/// Determines if the given brush style is equal in value to this style.
		/// </summary>
		/// <param name="brushStyle">The BrushStyle to compare.</param>
		/// <returns><c>true</c> if they have the same value, <c>false</c> otherwise.</returns>
		public abstract bool Equivalent(BrushStyle brushStyle);

		/// <summary>
		/// Reports whether the brush depends on the element being drawn
		/// (so it must be made again for each element).
		/// </summary>
		internal virtual bool IsContextDependent {
			// By default the brush is the same for every element, so one brush can serve all of
			// them.
			get {
				return false;
			}
		}

		/// <summary>
		/// Creates a Brush from this style without a drawing context,
		/// e.g. for previews. The caller disposes it.
		/// </summary>
		/// <returns>A new Brush.</returns>
		public Brush ToBrush() {
			// The cast selects the DrawContext overload for the null argument.
			return ToBrush((DrawContext)null);
		}

		/// <summary>
		/// Creates the Brush that fills the element the context is drawing.
		/// </summary>
		/// <param name="context">The drawing context, or null.</param>
		/// <returns>A new Brush.</returns>
		internal abstract Brush ToBrush(DrawContext context);

		/// <summary>
		/// Creates a Brush for an area with the given bounds. Brushes that do not depend
		/// on the area ignore them.
		/// </summary>
		/// <param name="drawBounds">The bounds of the area that is filled.</param>
		/// <returns>A new Brush.</returns>
		internal virtual Brush ToBrush(RectangleF drawBounds) {
			// The bounds are ignored here. Styles whose brush depends on the area override this.
			return ToBrush((DrawContext)null);
		}

		/// <summary>
		/// Creates the Brush a pen is made from while the context draws an element.
		/// </summary>
		/// <param name="context">The drawing context.</param>
		/// <returns>A new Brush.</returns>
		internal virtual Brush ToPenBrush(DrawContext context) {
			// By default a pen is made from the same brush as the fill. Styles that need a
			// different pen brush override this.
			return ToBrush(context);
		}
	}
}

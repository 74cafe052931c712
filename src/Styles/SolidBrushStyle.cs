using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Design;
using TorraNor.Drawing.Styles.Design;


namespace TorraNor.Drawing.Styles {
	/// <summary>
	/// A brush style that produces a solid-filled area.
	/// </summary>
	[TypeConverter(typeof(SolidBrushStyleConverter))]
	public sealed class SolidBrushStyle : BrushStyle {
		public static readonly Color DefaultColor = Color.FromArgb(0xE8, 0xE8, 0xFB);

		private Color color;
		private bool colorSet;

		/// <summary>
		/// Create a SolidBrushStyle with no color set and full opacity.
		/// </summary>
		public SolidBrushStyle() {
			color = ColorUtility.OpaqueColor(Color.Empty);
			colorSet = false;
		}

		/// <summary>
		/// Create a SolidBrushStyle that fills with the given color.
		/// </summary>
		/// <param name="color">The fill color.</param>
		public SolidBrushStyle(Color color) {
			this.color = color;
			colorSet = true;
		}

		/// <summary>
		/// Create a SolidBrushStyle with no color set
		/// and the given opacity.
		/// </summary>
		/// <param name="opacity">The opacity of the fill.</param>
		public SolidBrushStyle(float opacity) :this() {
			Opacity = opacity;
		}

		/// <summary>
		/// Create a SolidBrushStyle that fills with a color
		/// of the given opacity.
		/// </summary>
		/// <param name="opacity">The opacity for color.</param>
		public SolidBrushStyle(Color color, float opacity) : this(color) {
			Opacity = opacity;
		}

		/// <summary>
		/// The fill color of the SolidBrushStyle. 
		/// </summary>
		public Color Color {
			get {
				return color;
			}
			set {
				if (!colorSet) colorSet = true;
				if (ColorUtility.CopyRGB(value, ref color)) {
					OnChanged(ChangeType.Display);
				}
			}
		}

		private bool ShouldSerializeColor() {
			return ColorIsSet;
		}

		/// <summary>
		/// Returns <c>true</c> if the fill color has been set. However,
		/// if <c>false</c> the default color SolidBrushStyle.DefaultColor
		/// will be used.
		/// </summary>
		public bool ColorIsSet {
			get {
				return colorSet;
			}
		}

		/// <summary>
		/// Resets the fill color. The default color will be used.
		/// </summary>
		public void ResetColor() {
			colorSet = false;
		}

		/// <summary>
		/// The opacity (between 0 and 1) of the color.
		/// </summary>
		public override float Opacity {
			get {
				return ColorUtility.GetOpacity(color);
			}
			set {
				if (ColorUtility.SetOpacity(ref color, value)) {
					OnChanged(ChangeType.Display);
				}
			}
		}

		private bool ShouldSerializeOpacity() {
			return OpacityIsSet;
		}

		/// <summary>
		/// Reports if the opacity has been set to a value other than 100%.
		/// </summary>
		public override bool OpacityIsSet {
			get {
				return color.A != 255;
			}
		}

		/// <summary>
		/// Sets the fill opacity to 100%.
		/// </summary>
		public override void ResetOpacity() {
			Opacity = 1;
		}
        
		//for internal use only
		internal int Alpha {
			get {
				return color.A;
			}
		}

		/// <summary>
		/// Reports whether this SolidBrushStyle has any values assigned to it.
		/// </summary>
		/// <returns><c>true</c> if the SolidBrushStyle does not have any values, <c>false</c> if it does.</returns>
		public override bool IsDefault {
			get {
				return !ColorIsSet && !OpacityIsSet;
			}
		}

		/// <summary>
		/// Gets the actual brush type.
		/// </summary>
		protected internal override PenType PenType {
			get {
				return PenType.SolidColor;
			}
		}

		/// <summary>
		/// Creates and returns an exact copy of this SolidBrushStyle.
		/// </summary>
		/// <returns>A copy of this SolidBrushStyle.</returns>
		public override SubStyle Clone() {
			SolidBrushStyle style = new SolidBrushStyle();
			if (ColorIsSet) {
				style.Color = color;
			}
			if (OpacityIsSet) {
				style.Opacity = Opacity;
			}
			return style;
		}

		/// <summary>
		/// Combines this SolidBrushStyle with a <see cref="BrushStyle"/> and returns the result.
		/// </summary>
		/// <param name="s">The BrushStyle to combine.</param>
		/// <returns>A new BrushStyle object that combines the settings of this SolidBrushStyle and the BrushStyle <c>s</c>.
		/// If <c>s</c> is not a supported sub-style type, then a copy of this SolidBrushStyle is returned.</returns>
		public override BrushStyle Union(BrushStyle s) {
			if (this.IsDefault) {
				return (BrushStyle)s.Clone();
			}
			SolidBrushStyle solid = s as SolidBrushStyle;
			if (solid == null) {
				return (BrushStyle)this.Clone();
			}
			SolidBrushStyle style = new SolidBrushStyle();
			if (ColorIsSet) {
				style.Color = color;
			} else if (solid.ColorIsSet) {
				style.Color = solid.Color;
			}
			style.Opacity = Opacity * solid.Opacity;
			return style;
		}

		/// <summary>
		/// Modifies the caller subStyle to become its intersection with the given sub-style. 
		/// May be Reset() if no intersection.
		/// </summary>
		/// <param name="subStyle">The sub-style that is intersected with caller sub-style.</param>
		protected internal override void Intersect(SubStyle subStyle) {
			SolidBrushStyle solid = subStyle as SolidBrushStyle;
			if (solid == null) {
				Reset();
				return;
			}
			if (!ColorIsSet || !solid.ColorIsSet || !ColorUtility.EqualRGB(color, solid.Color)) {
				ResetColor();
			}
			if (Opacity != solid.Opacity) {
				ResetOpacity();
			}
		}

		/// <summary>
		/// Clears all values in the SolidBrushStyle
		/// </summary>
		public override void Reset() {
			ResetColor();
			ResetOpacity();
		}

		/// <summary>
		/// Determines if the given brush style is equal in value to this style.
		/// </summary>
		/// <param name="brushStyle">The BrushStyle to compare.</param>
		/// <returns><c>true</c> if they have the same value, <c>false</c> otherwise.</returns>
		public override bool Equivalent(BrushStyle brushStyle) {
			SolidBrushStyle solid = brushStyle as SolidBrushStyle;
			if (solid == null) return false;
			if (solid.ColorIsSet != ColorIsSet) return false;
			if (ColorIsSet && !ColorUtility.EqualRGB(solid.Color, color)) return false;
			if (solid.Opacity != Opacity) return false;
			return true;
		}

		internal override Brush ToBrush(DrawContext context) {
			return new SolidBrush(color);
		}
	}
}

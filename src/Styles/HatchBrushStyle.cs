using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using TorraNor.Drawing.Styles.Design;


namespace TorraNor.Drawing.Styles {
	/// <summary>
	/// A brush style that fills an area with a hatch pattern of a foreground color
	/// over a background color.
	/// </summary>
	[TypeConverter(typeof(HatchBrushStyleConverter))]
	public sealed class HatchBrushStyle : BrushStyle {
		public static readonly Color DefaultForegroundColor = Color.FromArgb(0x00, 0x00, 0x00);
		public static readonly Color DefaultBackgroundColor = Color.FromArgb(0xFF, 0xFF, 0xFF);
		private const HatchStyle DefaultHatchStyle = HatchStyle.BackwardDiagonal;

		private HatchStyle hatchStyle;
		private bool hatchStyleSet;
		private Color foregroundColor;
		private bool foregroundColorSet;
		private Color backgroundColor;
		private bool backgroundColorSet;

		/// <summary>
		/// Create a HatchBrushStyle with no values set: the default colors at full opacity.
		/// </summary>
		public HatchBrushStyle() {
			// The fields start at the defaults with full alpha while every set flag stays false.
			hatchStyle = DefaultHatchStyle;
			foregroundColor = DefaultForegroundColor;
			backgroundColor = DefaultBackgroundColor;
		}

		/// <summary>
		/// Create a HatchBrushStyle with the given hatch pattern.
		/// </summary>
		/// <param name="hatchStyle">The hatch pattern.</param>
		public HatchBrushStyle(HatchStyle hatchStyle) : this() {
			HatchStyle = hatchStyle;
		}

		/// <summary>
		/// Create a HatchBrushStyle with the given hatch pattern and foreground color.
		/// </summary>
		/// <param name="hatchStyle">The hatch pattern.</param>
		/// <param name="foregroundColor">The color of the lines; its alpha is the foreground opacity.</param>
		public HatchBrushStyle(HatchStyle hatchStyle, Color foregroundColor) : this(hatchStyle) {
			// This assigns the field rather than the property, so the alpha of the argument
			// becomes the foreground opacity; the property setter would keep the current alpha.
			this.foregroundColor = foregroundColor;
			foregroundColorSet = true;
		}

		/// <summary>
		/// Create a HatchBrushStyle with the given hatch pattern, foreground and background colors.
		/// </summary>
		/// <param name="hatchStyle">The hatch pattern.</param>
		/// <param name="foregroundColor">The color of the lines; its alpha is the foreground opacity.</param>
		/// <param name="backgroundColor">The color between the lines; its alpha is the background opacity.</param>
		public HatchBrushStyle(HatchStyle hatchStyle, Color foregroundColor, Color backgroundColor)
			: this(hatchStyle, foregroundColor) {
			this.backgroundColor = backgroundColor;
			backgroundColorSet = true;
		}

		/// <summary>
		/// The hatch pattern.
		/// </summary>
		public HatchStyle HatchStyle {
			get {
				return hatchStyle;
			}
			set {
				// The first assignment marks the pattern as set even if it equals the default, so
				// from then on it is serialized and takes part in Union and Intersect.
				if (hatchStyleSet && hatchStyle == value) return;
				hatchStyle = value;
				hatchStyleSet = true;
				OnChanged(ChangeType.Display);
			}
		}

		/// <summary>
		/// The designer serializer finds this method by name, so the hatch pattern is written only
		/// once it has been set.
		/// </summary>
		private bool ShouldSerializeHatchStyle() {
			return HatchStyleIsSet;
		}

		/// <summary>
		/// Returns <c>true</c> if the hatch pattern has been set.
		/// </summary>
		public bool HatchStyleIsSet {
			get {
				return hatchStyleSet;
			}
		}

		/// <summary>
		/// Resets the hatch pattern to the default one.
		/// </summary>
		public void ResetHatchStyle() {
			if (!hatchStyleSet) return;
			hatchStyleSet = false;
			hatchStyle = DefaultHatchStyle;
			OnChanged(ChangeType.Display);
		}

		/// <summary>
		/// The color of the hatch lines. Setting it keeps the foreground opacity.
		/// </summary>
		public Color ForegroundColor {
			get {
				return foregroundColor;
			}
			set {
				// The first assignment always marks the color as set and reports a change, even
				// when its RGB equals the current one. Only the RGB of value is taken; its alpha
				// is ignored.
				bool changed = !foregroundColorSet;
				foregroundColorSet = true;
				if (ColorUtility.CopyRGB(value, ref foregroundColor)) changed = true;
				if (changed) OnChanged(ChangeType.Display);
			}
		}

		private bool ShouldSerializeForegroundColor() {
			return ForegroundColorIsSet;
		}

		/// <summary>
		/// Returns <c>true</c> if the foreground color has been set; otherwise
		/// DefaultForegroundColor is used.
		/// </summary>
		public bool ForegroundColorIsSet {
			get {
				return foregroundColorSet;
			}
		}

		/// <summary>
		/// Resets the foreground color to DefaultForegroundColor, keeping its opacity.
		/// </summary>
		public void ResetForegroundColor() {
			if (!foregroundColorSet) return;
			foregroundColorSet = false;
			// Only RGB is restored, so a foreground opacity set earlier survives the reset.
			ColorUtility.CopyRGB(DefaultForegroundColor, ref foregroundColor);
			OnChanged(ChangeType.Display);
		}

		/// <summary>
		/// The color between the hatch lines. Setting it keeps the background opacity.
		/// </summary>
		public Color BackgroundColor {
			get {
				return backgroundColor;
			}
			set {
				bool changed = !backgroundColorSet;
				backgroundColorSet = true;
				if (ColorUtility.CopyRGB(value, ref backgroundColor)) changed = true;
				if (changed) OnChanged(ChangeType.Display);
			}
		}

		private bool ShouldSerializeBackgroundColor() {
			return BackgroundColorIsSet;
		}

		/// <summary>
		/// Returns <c>true</c> if the background color has been set; otherwise
		/// DefaultBackgroundColor is used.
		/// </summary>
		public bool BackgroundColorIsSet {
			get {
				return backgroundColorSet;
			}
		}

		/// <summary>
		/// Resets the background color to DefaultBackgroundColor, keeping its opacity.
		/// </summary>
		public void ResetBackgroundColor() {
			if (!backgroundColorSet) return;
			backgroundColorSet = false;
			ColorUtility.CopyRGB(DefaultBackgroundColor, ref backgroundColor);
			OnChanged(ChangeType.Display);
		}

		/// <summary>
		/// The opacity (between 0 and 1) of the hatch lines.
		/// </summary>
		public float ForegroundOpacity {
			get {
				return ColorUtility.GetOpacity(foregroundColor);
			}
			set {
				if (ColorUtility.SetOpacity(ref foregroundColor, value)) {
					OnChanged(ChangeType.Display);
				}
			}
		}

		private bool ShouldSerializeForegroundOpacity() {
			return ForegroundOpacityIsSet;
		}

		/// <summary>
		/// Reports if the foreground opacity has been set to a value other than 100%.
		/// </summary>
		public bool ForegroundOpacityIsSet {
			get {
				// Opacity has no flag of its own: it counts as set whenever alpha is not 255, so
				// setting 100% explicitly is the same as never setting it.
				return foregroundColor.A != 255;
			}
		}

		/// <summary>
		/// Sets the foreground opacity to 100%.
		/// </summary>
		public void ResetForegroundOpacity() {
			// This goes through the setter, so a change is reported only if alpha was not already
			// 255.
			ForegroundOpacity = 1f;
		}

		/// <summary>
		/// The opacity (between 0 and 1) of the background.
		/// </summary>
		public float BackgroundOpacity {
			get {
				return ColorUtility.GetOpacity(backgroundColor);
			}
			set {
				if (ColorUtility.SetOpacity(ref backgroundColor, value)) {
					OnChanged(ChangeType.Display);
				}
			}
		}

		private bool ShouldSerializeBackgroundOpacity() {
			return BackgroundOpacityIsSet;
		}

		/// <summary>
		/// Reports if the background opacity has been set to a value other than 100%.
		/// </summary>
		public bool BackgroundOpacityIsSet {
			get {
				return backgroundColor.A != 255;
			}
		}

		/// <summary>
		/// Sets the background opacity to 100%.
		/// </summary>
		public void ResetBackgroundOpacity() {
			BackgroundOpacity = 1f;
		}

		/// <summary>
		/// The opacity of the whole fill. Setting it sets the foreground and background opacity.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override float Opacity {
			get {
				return ColorUtility.GetOpacity(foregroundColor, backgroundColor);
			}
			set {
				if (ColorUtility.SetOpacity(ref foregroundColor, ref backgroundColor, value)) {
					OnChanged(ChangeType.Display);
				}
			}
		}

		/// <summary>
		/// Reports if the foreground or the background opacity is other than 100%.
		/// </summary>
		public override bool OpacityIsSet {
			get {
				return ForegroundOpacityIsSet || BackgroundOpacityIsSet;
			}
		}

		/// <summary>
		/// Sets the foreground and background opacity to 100%.
		/// </summary>
		public override void ResetOpacity() {
			ResetForegroundOpacity();
			ResetBackgroundOpacity();
		}

		/// <summary>
		/// Reports whether this HatchBrushStyle has any values assigned to it.
		/// </summary>
		public override bool IsDefault {
			get {
				// Opacity counts too, so a style whose only change is a reduced opacity is not
				// default, and Union does not simply return s.
				return !HatchStyleIsSet && !ForegroundColorIsSet && !BackgroundColorIsSet && !OpacityIsSet;
			}
		}

		/// <summary>
		/// Gets the actual brush type.
		/// </summary>
		protected internal override PenType PenType {
			get {
				return PenType.HatchFill;
			}
		}

		/// <summary>
		/// Creates and returns an exact copy of this HatchBrushStyle.
		/// </summary>
		/// <returns>A copy of this HatchBrushStyle.</returns>
		public override SubStyle Clone() {
			HatchBrushStyle style = new HatchBrushStyle();
			if (HatchStyleIsSet) {
				style.HatchStyle = hatchStyle;
			}
			if (ForegroundColorIsSet) {
				style.ForegroundColor = foregroundColor;
			}
			if (BackgroundColorIsSet) {
				style.BackgroundColor = backgroundColor;
			}
			// The color setters keep the new style's full alpha, so the opacities must be copied
			// separately.
			style.ForegroundOpacity = ForegroundOpacity;
			style.BackgroundOpacity = BackgroundOpacity;
			return style;
		}

		/// <summary>
		/// Combines this HatchBrushStyle with a <see cref="BrushStyle"/> and returns the result.
		/// </summary>
		/// <param name="s">The BrushStyle to combine.</param>
		/// <returns>A new BrushStyle: values set here win over those of <c>s</c>, opacities multiply.
		/// If <c>s</c> is not a HatchBrushStyle, a copy of this HatchBrushStyle.</returns>
		public override BrushStyle Union(BrushStyle s) {
			// A style with nothing set defers wholly to s, even when s is another brush type.
			if (this.IsDefault) {
				return (BrushStyle)s.Clone();
			}
			HatchBrushStyle hatch = s as HatchBrushStyle;
			if (hatch == null) {
				return (BrushStyle)this.Clone();
			}
			HatchBrushStyle style = new HatchBrushStyle();
			if (HatchStyleIsSet) {
				style.HatchStyle = hatchStyle;
			} else if (hatch.HatchStyleIsSet) {
				style.HatchStyle = hatch.HatchStyle;
			}
			if (ForegroundColorIsSet) {
				style.ForegroundColor = foregroundColor;
			} else if (hatch.ForegroundColorIsSet) {
				style.ForegroundColor = hatch.ForegroundColor;
			}
			if (BackgroundColorIsSet) {
				style.BackgroundColor = backgroundColor;
			} else if (hatch.BackgroundColorIsSet) {
				style.BackgroundColor = hatch.BackgroundColor;
			}
			// Opacities multiply rather than override, e.g. 0.5 here and 0.8 in hatch give 0.4.
			style.ForegroundOpacity = ForegroundOpacity * hatch.ForegroundOpacity;
			style.BackgroundOpacity = BackgroundOpacity * hatch.BackgroundOpacity;
			return style;
		}

		/// <summary>
		/// Modifies this HatchBrushStyle to become its intersection with the given sub-style. 
		/// Reset() if that is not a HatchBrushStyle.
		/// </summary>
		/// <param name="subStyle">The sub-style that is intersected with this one.</param>
		protected internal override void Intersect(SubStyle subStyle) {
			HatchBrushStyle hatch = subStyle as HatchBrushStyle;
			if (hatch == null) {
				Reset();
				return;
			}
			// A value survives only if both styles set it to the same thing; otherwise it goes
			// back to its default.
			if (!HatchStyleIsSet || !hatch.HatchStyleIsSet || hatchStyle != hatch.HatchStyle) {
				ResetHatchStyle();
			}
			// Only RGB is compared here; alpha is settled by the opacity checks below.
			if (!ForegroundColorIsSet || !hatch.ForegroundColorIsSet || !ColorUtility.EqualRGB(foregroundColor, hatch.ForegroundColor)) {
				ResetForegroundColor();
			}
			if (!BackgroundColorIsSet || !hatch.BackgroundColorIsSet || !ColorUtility.EqualRGB(backgroundColor, hatch.BackgroundColor)) {
				ResetBackgroundColor();
			}
			// Differing opacities fall back to fully opaque. The floats are compared exactly.
			if (ForegroundOpacity != hatch.ForegroundOpacity) {
				ResetForegroundOpacity();
			}
			if (BackgroundOpacity != hatch.BackgroundOpacity) {
				ResetBackgroundOpacity();
			}
		}

		/// <summary>
		/// Clears all values in the HatchBrushStyle.
		/// </summary>
		public override void Reset() {
			ResetHatchStyle();
			ResetForegroundColor();
			ResetBackgroundColor();
			// The color resets keep alpha, so opacity has to be reset on its own to return to
			// fully opaque.
			ResetOpacity();
		}

		/// <summary>
		/// Determines if the given brush style is equal in value to this style.
		/// </summary>
		/// <param name="brushStyle">The BrushStyle to compare.</param>
		/// <returns><c>true</c> if they have the same value, <c>false</c> otherwise.</returns>
		public override bool Equivalent(BrushStyle brushStyle) {
			HatchBrushStyle hatch = brushStyle as HatchBrushStyle;
			if (hatch == null) return false;
			if (hatch.HatchStyleIsSet != HatchStyleIsSet) return false;
			// Values are compared only when set; unset ones hold the defaults on both sides.
			if (HatchStyleIsSet && hatch.HatchStyle != hatchStyle) return false;
			if (hatch.ForegroundColorIsSet != ForegroundColorIsSet) return false;
			if (ForegroundColorIsSet && !ColorUtility.EqualRGB(hatch.ForegroundColor, foregroundColor)) return false;
			if (hatch.BackgroundColorIsSet != BackgroundColorIsSet) return false;
			if (BackgroundColorIsSet && !ColorUtility.EqualRGB(hatch.BackgroundColor, backgroundColor)) return false;
			// Opacity is compared whether or not it was set, since it is derived from alpha.
			if (hatch.ForegroundOpacity != ForegroundOpacity) return false;
			if (hatch.BackgroundOpacity != BackgroundOpacity) return false;
			return true;
		}

		internal override Brush ToBrush(DrawContext context) {
			// This uses the fields whether or not they are set; unset ones hold the defaults, with
			// whatever alpha the opacities gave them.
			return new HatchBrush(hatchStyle, foregroundColor, backgroundColor);
		}
	}
}

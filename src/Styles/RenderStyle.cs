using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using TorraNor.Drawing.Styles.Design;


namespace TorraNor.Drawing.Styles {
	/// <summary>
	/// Control the rendering quality of a Picture.
	/// </summary>
	/// <remarks>
	/// Many of the settings in this style class are provided by the like named properties in System.Drawing.Graphics.
	/// While these values can be changed during OnPaint in Picture's OnAfterPaintDefaults method, the recommended
	/// way of changing them is via a RenderStyle element. A RenderStyle element will make changes at the right time
	/// in the painting process but will leave the original values intact for Picture, Pane, and other Elements.
	/// </remarks>
	[Editor(typeof(RenderStyleEditor), typeof(UITypeEditor))]
	[TypeConverter(typeof(RenderStyleConverter))]
	public partial class RenderStyle : SubStyle {
		/// <summary>
		/// Create a RenderStyle with no values set.
		/// </summary>
		public RenderStyle() {
			// All bits are zero, so nothing is set and every getter returns member 0 (Default) of
			// its enum.
			data = new Data();
		}

		/// <summary>
		/// Create a RenderStyle with the given smoothing mode.
		/// </summary>
		/// <param name="smoothingMode">The smoothing mode.</param>
		public RenderStyle(SmoothingMode smoothingMode) : this() {
			SmoothingMode = smoothingMode;
		}

		/// <summary>
		/// Create a RenderStyle with the given pixel offset mode.
		/// </summary>
		/// <param name="pixelOffsetMode">The pixel offset mode.</param>
		public RenderStyle(PixelOffsetMode pixelOffsetMode) : this() {
			PixelOffsetMode = pixelOffsetMode;
		}

		/// <summary>
		/// Create a RenderStyle with the given compositing quality.
		/// </summary>
		/// <param name="compositingQuality">The compositing quality.</param>
		public RenderStyle(CompositingQuality compositingQuality) : this() {
			CompositingQuality = compositingQuality;
		}

		/// <summary>
		/// Create a RenderStyle with the given settings.
		/// </summary>
		/// <remarks>
		/// It is okay to intentially specify a value of the enum type of the
		/// parameter that happens to be 0 (i.e., the default). Doing this ensures
		/// that the value will be explicitly set.
		/// </remarks>
		/// <param name="smoothingMode">The smoothing mode.</param>
		/// <param name="pixelOffsetMode">The pixel offset mode.</param>
		/// <param name="compositingQuality">The compositing quality.</param>
		public RenderStyle(SmoothingMode smoothingMode, PixelOffsetMode pixelOffsetMode, 
				CompositingQuality compositingQuality) : this(smoothingMode) 
		{
			PixelOffsetMode = pixelOffsetMode;
			CompositingQuality = compositingQuality;
		}

		/// <summary>
		/// The smoothing mode of the Picture
		/// </summary>
		/// <remarks>
		/// <para>Set to -1 to have no effect. This can be assigned at any time.</para>
		/// <para>The smoothing mode specifies whether lines, curves, and the edges of
		/// filled areas use smoothing (also called anti-aliasing). Smoothing reduces
		/// the jagged appearance of unsmoothed lines by using slightly different pixel
		/// colors along diagonal lines and curves.</para>
		/// </remarks>
		public SmoothingMode SmoothingMode {
			get {
				return data.SmoothingMode;
			}
			set {
				// -1 is the Invalid member of each of these GDI+ enums. It is ignored, and the
				// section could not hold it anyway, since it stores only 0 to 7.
				if (value == (SmoothingMode)(-1)) return;
				// An equal value that is already set raises nothing. An equal value that is unset,
				// such as an explicit Default, marks it set and raises Shape. PixelOffsetMode and
				// CompositingQuality follow the same pattern.
				if (value == SmoothingMode) {
					if (data.SmoothingModeSet) return;
				} else {
					data.SmoothingMode = value;
				}
				if (!data.SmoothingModeSet) {
					data.SmoothingModeSet = true;
				}
				OnChanged(ChangeType.Shape);
			}
		}

		private bool ShouldSerializeSmoothingMode() {
			return data.SmoothingModeSet;
		}

		/// <summary>
		/// Determines if the smoothing mode has been set.
		/// </summary>
		/// <returns><c>true</c> if the smoothing mode has been set, <c>false</c> otherwise</returns>
		public bool SmoothingModeIsSet {
			get {
				return data.SmoothingModeSet;
			}
		}

		/// <summary>
		/// Clears the smoothing mode.
		/// </summary>
		public void ResetSmoothingMode() {
			//prevent redundant resets
			if (!data.SmoothingModeSet) return;

			// Only the flag is cleared. The stored mode stays, and the getter still returns it.
			data.SmoothingModeSet = false;
			OnChanged(ChangeType.Shape);
		}

		/// <summary>
		/// Specifies the offset of the drawing origin to the upper-left corner of clipping region.
		/// </summary>
		/// <remarks>
		/// <para>Set to -1 to have no effect. This can be assigned at any time.</para>
		/// <para>
		/// If the graphics object created for SubElements (not the foreground or background graphics objects)
		/// needs to translate the drawing origin, it will account for any pixel offset. Hence, you will not need
		/// to include any corrections for this in your code.
		/// </para>
		/// </remarks>
		public PixelOffsetMode PixelOffsetMode {
			get {
				return data.PixelOffsetMode;
			}
			set {
				if (value == (PixelOffsetMode)(-1)) return;
				if (value == PixelOffsetMode) {
					if (data.PixelOffsetModeSet) return;
				} else {
					data.PixelOffsetMode = value;
				}
				if (!data.PixelOffsetModeSet) {
					data.PixelOffsetModeSet = true;
				}
				OnChanged(ChangeType.Shape);
			}
		}

		private bool ShouldSerializePixelOffsetMode() {
			return data.PixelOffsetModeSet;
		}

		/// <summary>
		/// Determines if the pixel offset mode has been set.
		/// </summary>
		/// <returns><c>true</c> if the pixel offset mode has been been set, <c>false</c> otherwise</returns>
		public bool PixelOffsetModeIsSet {
			get {
				return data.PixelOffsetModeSet;
			}
		}

		/// <summary>
		/// Clears the pixel offset mode.
		/// </summary>
		public void ResetPixelOffsetMode() {
			//prevent redundant resets
			if (!data.PixelOffsetModeSet) return;

			 data.PixelOffsetModeSet = false;
			OnChanged(ChangeType.Shape);
		}

		/// <summary>
		/// Specifies the quality level to use during image compositing.
		/// </summary>
		/// <remarks>
		/// <para>Set to -1 to have no effect. This can be assigned at any time.</para>
		/// <para>
		/// CompositingQuality also controls how source images are rendered onto a destination image. Compositing considers
		/// the alpha values (transparency) of both the source and destination colors.
		/// </para>
		/// </remarks>
		public CompositingQuality CompositingQuality {
			get {
				return data.CompositingQuality;
			}
			set {
				if (value == (CompositingQuality)(-1)) return;
				if (value == CompositingQuality) {
					if (data.CompositingQualitySet) return;
				} else {
					data.CompositingQuality = value;
				}
				if (!data.CompositingQualitySet) {
					data.CompositingQualitySet = true;
				}
				OnChanged(ChangeType.Shape);
			}
		}

		private bool ShouldSerializeCompositingQuality() {
			return data.CompositingQualitySet;
		}

		/// <summary>
		/// Determines if the compositing quality has been set.
		/// </summary>
		/// <returns><c>true</c> if compositing quality has been set, <c>false</c> otherwise</returns>
		public bool CompositingQualityIsSet {
			get {
				return data.CompositingQualitySet;
			}
		}

		/// <summary>
		/// Clears the compositing quality.
		/// </summary>
		public void ResetCompositingQuality() {
			//prevent redundant resets
			if (!data.CompositingQualitySet) return;

			 data.CompositingQualitySet = false;
			OnChanged(ChangeType.Shape);
		}

		#region ISubStyle Members

		/// <summary>
		/// Reports whether this RenderStyle has any values assigned to it.
		/// </summary>
		/// <returns><c>true</c> if the RenderStyle does not have any values, <c>false</c> if it does.</returns>
		public override bool IsDefault {
			get {
				// Looks only at the set flags; stored values left behind by a reset do not count.
				return !data.SmoothingModeSet && !data.PixelOffsetModeSet && !data.CompositingQualitySet;
			}
		}

		/// <summary>
		/// Creates and returns an exact copy of this RenderStyle.
		/// </summary>
		/// <returns>A copy of this RenderStyle.</returns>
		public override SubStyle Clone() {
			// The setters on a new style mark each copied value as set, so which values are set
			// carries over to the copy.
			RenderStyle style = new RenderStyle();
			if (data.SmoothingModeSet) {
				style.SmoothingMode = SmoothingMode;
			}
			if (data.PixelOffsetModeSet) {
				style.PixelOffsetMode = PixelOffsetMode;
			}
			if (data.CompositingQualitySet) {
				style.CompositingQuality = CompositingQuality;
			}
			return style;
		}

		/// <summary>
		/// Clears all values in the RenderStyle
		/// </summary>
		public override void Reset() {
			ResetSmoothingMode();
			ResetPixelOffsetMode();
			ResetCompositingQuality();
		}

		#endregion

		/// <summary>
		/// Determines if the given render style is equal in value to this style.
		/// </summary>
		/// <param name="renderStyle">The RenderStyle to compare.</param>
		/// <returns><c>true</c> if they have the same value, <c>false</c> otherwise.</returns>
		public bool Equivalent(RenderStyle renderStyle) {
			if (renderStyle == null) return false;

			if (SmoothingModeIsSet != renderStyle.SmoothingModeIsSet) return false;
			if (SmoothingModeIsSet && SmoothingMode != renderStyle.SmoothingMode) return false;

			if (PixelOffsetModeIsSet != renderStyle.PixelOffsetModeIsSet) return false;
			if (PixelOffsetModeIsSet && PixelOffsetMode != renderStyle.PixelOffsetMode) return false;

			if (CompositingQualityIsSet != renderStyle.CompositingQualityIsSet) return false;
			if (CompositingQualityIsSet && CompositingQuality != renderStyle.CompositingQuality) return false;

			return true;
		}
		
		/// <summary>
		/// Combines this RenderStyle with a <see cref="RenderStyle"/> and returns the result.
		/// </summary>
		/// <param name="s">The RenderStyle to combine with.</param>
		/// <returns>A new RenderStyle object that combines the settings of this RenderStyle and the RenderStyle <c>s</c></returns>
		public RenderStyle Union(RenderStyle s) {
			// This style wins for each property, and s fills only its gaps. s must not be null.
			RenderStyle style = new RenderStyle();
			if (data.SmoothingModeSet) {
				style.SmoothingMode = SmoothingMode;
			} else if (s.SmoothingModeIsSet) {
				style.SmoothingMode = s.SmoothingMode;
			}
			if (data.PixelOffsetModeSet) {
				style.PixelOffsetMode = PixelOffsetMode;
			} else if (s.PixelOffsetModeIsSet) {
				style.PixelOffsetMode = s.PixelOffsetMode;
			}
			if (data.CompositingQualitySet) {
				style.CompositingQuality = CompositingQuality;
			} else if (s.CompositingQualityIsSet) {
				style.CompositingQuality = s.CompositingQuality;
			}
			return style;
		}

		/// <summary>
		/// Modifies the caller subStyle to become its intersection with the given sub-style. 
		/// May be Reset() if no intersection.
		/// </summary>
		/// <param name="subStyle">The sub-style that is intersected with caller sub-style.</param>
		protected internal override void Intersect(SubStyle subStyle) {
			// The cast throws unless subStyle is a RenderStyle. A value survives only if both
			// styles set it to the same mode.
			RenderStyle renderStyle = (RenderStyle)subStyle;
			if (!SmoothingModeIsSet || !renderStyle.SmoothingModeIsSet || data.SmoothingMode != renderStyle.SmoothingMode) {
				ResetSmoothingMode();
			}
			if (!PixelOffsetModeIsSet || !renderStyle.PixelOffsetModeIsSet || data.PixelOffsetMode != renderStyle.PixelOffsetMode) {
				ResetPixelOffsetMode();
			}
			if (!CompositingQualityIsSet || !renderStyle.CompositingQualityIsSet || data.CompositingQuality != renderStyle.CompositingQuality) {
				ResetCompositingQuality();
			}
		}
        
		/// <summary>
		/// Changes the settings of <c>graphics</c> to match the stored RenderStyle.
		/// </summary>
		/// <param name="g">The Graphics object that will be modified to contain the active RenderStyle settings.</param>
		public void ModifyGraphics(Graphics g) {
			// A null Graphics is ignored.
			if (g == null) return;

			// Unset values leave g's current settings untouched.
			if (data.SmoothingModeSet) g.SmoothingMode = SmoothingMode;
			if (data.PixelOffsetModeSet) g.PixelOffsetMode = PixelOffsetMode;
			if (data.CompositingQualitySet) g.CompositingQuality = CompositingQuality;

			// Runs even when nothing was set, using whatever pixel offset mode g now has, whether
			// this style set it or not.
			CoordMath.SynchronizeConversion(g.PixelOffsetMode);
		}

		/// <summary>
		/// One instance is shared by every user of Empty, so any change to it is seen by all of
		/// them.
		/// </summary>
		internal static readonly RenderStyle Empty = new RenderStyle();

		/// <summary>
		/// Must stay a field. Data is a struct, so assignments such as data.SmoothingMode = value
		/// only reach this instance's bits through a field.
		/// </summary>
		private Data data;

		/// <summary>
		/// Packs the three enum values and their set flags into one BitVector32.
		/// </summary>
		struct Data {
			static BitVector32.Section smoothingMode;
			static BitVector32.Section smoothingModeSet;
			static BitVector32.Section pixelOffsetMode;
			static BitVector32.Section pixelOffsetModeSet;
			static BitVector32.Section compositingQuality;
			static BitVector32.Section compositingQualitySet;
			BitVector32 bv;

			/// <summary>
			/// Layout from the low bit: 3 bits smoothing, 1 flag, 3 pixel offset, 1 flag, 3
			/// compositing, 1 flag, which is 12 bits in all. A maximum of 4 gives 3 bits, which
			/// covers every non-negative member of each enum (0 to 4).
			/// </summary>
			static Data() {
				smoothingMode = BitVector32.CreateSection(0x04);
				smoothingModeSet = BitVector32.CreateSection(0x01, smoothingMode);
				pixelOffsetMode = BitVector32.CreateSection(0x04, smoothingModeSet);
				pixelOffsetModeSet = BitVector32.CreateSection(0x01, pixelOffsetMode);
				compositingQuality = BitVector32.CreateSection(0x04, pixelOffsetModeSet);
				compositingQualitySet = BitVector32.CreateSection(0x01, compositingQuality);
			}

			public SmoothingMode SmoothingMode {
				get {
					return (SmoothingMode)bv[smoothingMode];
				}
				set {
					bv[smoothingMode] = (int)value;
				}
			}

			public bool SmoothingModeSet {
				get {
					return IsSet(smoothingModeSet);
				}
				set {
					SetBool(smoothingModeSet, value);
				}
			}

			public PixelOffsetMode PixelOffsetMode {
				get {
					return (PixelOffsetMode)bv[pixelOffsetMode];
				}
				set {
					bv[pixelOffsetMode] = (int)value;
				}
			}

			public bool PixelOffsetModeSet {
				get {
					return IsSet(pixelOffsetModeSet);
				}
				set {
					SetBool(pixelOffsetModeSet, value);
				}
			}

			public CompositingQuality CompositingQuality {
				get {
					return (CompositingQuality)bv[compositingQuality];
				}
				set {
					bv[compositingQuality] = (int)value;
				}
			}

			public bool CompositingQualitySet {
				get {
					return IsSet(compositingQualitySet);
				}
				set {
					SetBool(compositingQualitySet, value);
				}
			}

			private bool IsSet(BitVector32.Section section) {
				// A flag section holds only 0 or 1.
				return (bv[section] == 1);
			}

			private void SetBool(BitVector32.Section section, bool value) {
				if (value) {
					bv[section] = 0x01;
				} else {
					bv[section] = 0x00;
				}
			}
		}
	}
}

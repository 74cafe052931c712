/*
 * Describes a GDI+ pen as a group of optional settings, each either set or left at its default,
 * and builds a System.Drawing Pen from the settings that are set. Enum-valued settings and one "is
 * set" flag per setting are packed into a single BitVector32, while width, dash pattern, dash
 * offset and the two custom caps live in their own fields. Value setters go through SetProperty,
 * which marks the flag and raises OnChanged, and the Reset methods clear only that flag through
 * Reset. The flags then decide what ShouldSerialize, IsDefault, Clone, Equivalent, Union,
 * Intersect and ToPen look at; settings whose flag is clear are skipped by all of them.
 */
namespace TorraNor.Drawing.Styles {
    using System;
    using System.Collections.Specialized;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.ComponentModel;
    using Section = System.Collections.Specialized.BitVector32.Section;

    using TorraNor.Drawing.Styles.Design;

    /// <summary>
    /// PenStyleConverter and PenStyleEditor are attached so that property grids can convert and
    /// edit a PenStyle as one value.
    /// </summary>
    [TypeConverter(typeof(PenStyleConverter)),
    Editor(typeof(PenStyleEditor), typeof(System.Drawing.Design.UITypeEditor))]
    public sealed class PenStyle : BrushStyleParent {
        public const float DefaultWidth = 0f;
        public const PenAlignment DefaultAlignment = PenAlignment.Center;
        public const DashStyle DefaultDashStyle = DashStyle.Solid;
        /// <summary>
        /// Used as this type's BrushDefaultColor and as the pen colour in ToPen when no colour
        /// comes from a brush.
        /// </summary>
        public static readonly Color DefaultColor = Color.FromKnownColor(KnownColor.Black);
        /// <summary>
        /// Stands in whenever no pattern is stored or an empty one is given; the DashPattern getter
        /// hands out only copies of it.
        /// </summary>
        static readonly float[] DefaultDashPattern = new float[] { 1f, 1f };
        internal static readonly PenStyle Empty = new PenStyle();

        /// <summary>
        /// Each later section is chained to the one before, so the sections sit side by side in
        /// data in declaration order. A section is as wide as its maximum needs: 4 (PenAlignment up
        /// to Right) and 5 (DashStyle up to Custom) take 3 bits each, DashCap and LineJoin (maximum
        /// 3) take 2 bits, and TransformWidth takes 1 bit.
        /// </summary>
        static Section  alignmentSection  = BitVector32.CreateSection(4);
        static Section  dashStyleSection  = BitVector32.CreateSection(5, alignmentSection);
        /// <summary>
        /// LineCap values go as high as 0xFF for Custom, so caps are stored as LineCapData and
        /// converted in GetLineCap and SetLineCap to keep these two sections small.
        /// </summary>
        static Section  startCapSection   = BitVector32.CreateSection((short)LineCapData.Max, dashStyleSection);
        static Section  endCapSection     = BitVector32.CreateSection((short)LineCapData.Max, startCapSection);
        static Section  dashCapSection    = BitVector32.CreateSection(3, endCapSection);
        static Section  transformWidthSection = BitVector32.CreateSection(1, dashCapSection);
        static Section  lineJoinSection   = BitVector32.CreateSection(3, transformWidthSection);
        /// <summary>
        /// The set flags take the last section; its maximum of 0x200 needs 10 bits (mask 0x3FF),
        /// which holds all ten flags OR'd together.
        /// </summary>
        static Section  setFlagsSection   = BitVector32.CreateSection((short)Properties.Max, lineJoinSection);
        /// <summary>
        /// One bit per setting that has an "is set" state. Max aliases the highest flag and only
        /// sizes setFlagsSection. The custom caps have no flag; their state comes from
        /// CustomStartCapIsSet and CustomEndCapIsSet.
        /// </summary>
        [Flags] enum Properties {
            None                = 0x00000000,
            Width               = 0x00000001,
            Alignment           = 0x00000002,
            DashStyle           = 0x00000004,
            DashPattern         = 0x00000008,
            DashOffset          = 0x00000010,
            TransformWidth      = 0x00000020,
            StartCap            = 0x00000040,
            EndCap              = 0x00000080,
            DashCap             = 0x00000100,
            LineJoin            = 0x00000200,
            Max                 = 0x00000200
        };

        float width;
        /// <summary>
        /// Null means no pattern is stored; otherwise it holds an array already passed through
        /// ValidDashPattern.
        /// </summary>
        float[] dashPattern;
        float dashOffset;

        BitVector32 data;
        /// <summary>
        /// Caps owned by this style: SetCap sets their Parent to this and clears it again when they
        /// are replaced.
        /// </summary>
        CustomCap startCap, endCap;

        public PenStyle() {
            Initialize();
        }

        public PenStyle(Color color) : base(color) {
            Initialize();
        }

        /// <summary>
        /// Width is assigned through its setter, so WidthIsSet becomes true even for a width of 0.
        /// </summary>
        public PenStyle(Color color, float width) : this(color) {
            Width = width;
        }

        public PenStyle(BrushStyle brushStyle) : base(brushStyle) {
            Initialize();
        }

        public PenStyle(BrushStyle brushStyle, float width) : this(brushStyle) {
            Width = width;
        }

        /// <summary>
        /// Pens default to black, so the inherited colour handling uses DefaultColor.
        /// </summary>
        internal override Color BrushDefaultColor {
            get { return DefaultColor; }
        }

        public float Width {
            get { return width; }
            // SetProperty is called even when the value is unchanged. The first assignment still
            // sets the flag and raises a change; for example, Width = 0 on a fresh style marks the
            // width as set.
            set {
                bool changed = false;
                if (width != value) {
                    width = value;
                    changed = true;
                }
                SetProperty(Properties.Width, changed);
            }
        }

        /// <summary>
        /// The component model finds ShouldSerialize and Reset methods by their name, so Width is
        /// written only while its flag is set.
        /// </summary>
        bool ShouldSerializeWidth() {
            return WidthIsSet;
        }

        public bool WidthIsSet {
            get { return IsSet(Properties.Width); }
        }

        /// <summary>
        /// Only the flag is cleared; the field keeps its old value, so after Width = 3 and
        /// ResetWidth the getter still returns 3, while ToPen, Clone and the other flag-driven
        /// methods treat the width as unset.
        /// </summary>
        public void ResetWidth() {
            Reset(Properties.Width);
        }

        public bool TransformWidth {
            // TransformWidth has a 1-bit section where 1 means true.
            get { return data[transformWidthSection] == 1 ? true : false; }
            set {
                bool changed = false;
                // Compares through the getter, so only a real flip rewrites the bit.
                if (TransformWidth != value) {
                    data[transformWidthSection] = value ? 1 : 0;
                    changed = true;
                }
                SetProperty(Properties.TransformWidth, changed);
            }
        }

        bool ShouldSerializeTransformWidth() {
            return TransformWidthIsSet;
        }

        public bool TransformWidthIsSet {
            get { return IsSet(Properties.TransformWidth); }
        }

        public void ResetTransformWidth() {
            Reset(Properties.TransformWidth);
        }

        public PenAlignment Alignment {
            // The section holds the enum's integer value unchanged; the same cast is used for
            // DashStyle, DashCap and LineJoin.
            get { return (PenAlignment)data[alignmentSection]; }
            set {
                bool changed = false;
                if (Alignment != value) {
                    data[alignmentSection] = (int)value;
                    changed = true;
                }
                SetProperty(Properties.Alignment, changed);
            }
        }

        bool ShouldSerializeAlignment() {
            return AlignmentIsSet;
        }

        public bool AlignmentIsSet {
            get { return IsSet(Properties.Alignment); }
        }

        public void ResetAlignment() {
            Reset(Properties.Alignment);
        }

        public DashStyle DashStyle {
            get { return (DashStyle)data[dashStyleSection]; }
            set {
                bool changed = false;
                if (DashStyle != value) {
                    data[dashStyleSection] = (int)value;
                    changed = true;
                }
                SetProperty(Properties.DashStyle, changed);
            }
        }

        bool ShouldSerializeDashStyle() {
            return DashStyleIsSet;
        }

        public bool DashStyleIsSet {
            get { return IsSet(Properties.DashStyle); }
        }

        public void ResetDashStyle() {
            Reset(Properties.DashStyle);
        }

        public float[] DashPattern {
            // Returns a copy, so changing the returned array never changes the style; with nothing
            // stored it returns a fresh {1, 1}.
            get { return dashPattern == null ? (float[])DefaultDashPattern.Clone() : (float[])dashPattern.Clone(); }
            set {
                // Null removes the pattern: the field is cleared and Reset drops the flag, raising
                // a change only if the flag was set.
                if (value == null) {
                    dashPattern = null;
                    ResetDashPattern();
                    return;
                }
                bool changed = false;
                // The raw value is compared with the stored, already adjusted array. After setting
                // {2, 0}, which is stored as {2, 1}, setting {2, 0} again counts as a change and
                // raises a notification.
                if (!SameDashPattern(value)) {
                    dashPattern = ValidDashPattern(value);
                    changed = true;
                }
                SetProperty(Properties.DashPattern, changed);
            }
        }

        bool ShouldSerializeDashPattern() {
            return DashPatternIsSet;
        }

        public bool DashPatternIsSet {
            get { return IsSet(Properties.DashPattern); }
        }

        public void ResetDashPattern() {
            Reset(Properties.DashPattern);
        }

        /// <summary>
        /// Exact element-by-element float comparison against the stored array. It returns false
        /// whenever nothing is stored, even if value equals the default {1, 1}.
        /// </summary>
        bool SameDashPattern(float[] value) {
            if (dashPattern == null || value.Length != dashPattern.Length)
                return false;
            for (int i = 0; i < value.Length; i++) {
                if (value[i] != dashPattern[i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Returns a new array in every case. Empty input gives a copy of {1, 1}, and each 0
        /// becomes 1, so {0, 2} turns into {1, 2}.
        /// </summary>
        static float[] ValidDashPattern(float[] newPattern) {
            if (newPattern == null || newPattern.Length == 0)
                return (float[])DefaultDashPattern.Clone();

            // The framework enforces an even number of items in the dash pattern array, so
            // we emulate that here.
            float[] array;
            // An odd-length pattern is padded by repeating its last entry; for example {3, 1, 2}
            // becomes {3, 1, 2, 2}.
            if (newPattern.Length % 2 != 0) {
                array = new float[newPattern.Length + 1];
                newPattern.CopyTo(array, 0);
                array[newPattern.Length] = array[newPattern.Length - 1];
            }
            else
                array = (float[])newPattern.Clone();

            for(int i = 0; i < array.Length; i++) {
                // 0 == 1, just as with widths.
                if (array[i] == 0)
                    array[i] = 1;
            }
            return array;
        }

        public float DashOffset {
            get { return dashOffset; }
            set {
                bool changed = false;
                // Uses exact float comparison, as Width does.
                if (dashOffset != value) {
                    dashOffset = value;
                    changed = true;
                }
                SetProperty(Properties.DashOffset, changed);
            }
        }

        bool ShouldSerializeDashOffset() {
            return DashOffsetIsSet;
        }

        public bool DashOffsetIsSet {
            get { return IsSet(Properties.DashOffset); }
        }

        public void ResetDashOffset() {
            Reset(Properties.DashOffset);
        }

        public LineCap StartCap {
            // Read and written through LineCapData because of the compact section; EndCap works
            // the same way on endCapSection.
            get { return GetLineCap(startCapSection); }
            set {
                bool changed = false;
                if (StartCap != value) {
                    SetLineCap(startCapSection, value);
                    changed = true;
                }
                SetProperty(Properties.StartCap, changed);
            }
        }

        bool ShouldSerializeStartCap() {
            return StartCapIsSet;
        }

        public bool StartCapIsSet {
            get { return IsSet(Properties.StartCap); }
        }

        public void ResetStartCap() {
            Reset(Properties.StartCap);
        }

        public LineCap EndCap {
            get { return GetLineCap(endCapSection); }
            set {
                bool changed = false;
                if (EndCap != value) {
                    SetLineCap(endCapSection, value);
                    changed = true;
                }
                SetProperty(Properties.EndCap, changed);
            }
        }

        bool ShouldSerializeEndCap() {
            return EndCapIsSet;
        }

        public bool EndCapIsSet {
            get { return IsSet(Properties.EndCap); }
        }

        public void ResetEndCap() {
            Reset(Properties.EndCap);
        }

        LineCap GetLineCap(Section section) {
            // Converts between the stored LineCapData code and the public LineCap value.
            return LineCapUtility.DataToLineCap((LineCapData)data[section]);
        }

        void SetLineCap(Section section, LineCap value) {
            data[section] = (int)LineCapUtility.LineCapToData(value);
        }

        public DashCap DashCap {
            get { return (DashCap)data[dashCapSection]; }
            set {
                bool changed = false;
                if (DashCap != value) {
                    data[dashCapSection] = (int)value;
                    changed = true;
                }
                SetProperty(Properties.DashCap, changed);
            }
        }
        
        bool ShouldSerializeDashCap() {
            return DashCapIsSet;
        }
        
        public bool DashCapIsSet {
            get { return IsSet(Properties.DashCap); }
        }
        
        public void ResetDashCap() {
            Reset(Properties.DashCap);
        }

        public LineJoin LineJoin {
            get { return (LineJoin)data[lineJoinSection]; }
            set {
                bool changed = false;
                if (LineJoin != value) {
                    data[lineJoinSection] = (int)value;
                    changed = true;
                }
                SetProperty(Properties.LineJoin, changed);
            }
        }
        
        bool ShouldSerializeLineJoin() {
            return LineJoinIsSet;
        }
        
        public bool LineJoinIsSet {
            get { return IsSet(Properties.LineJoin); }
        }
        
        public void ResetLineJoin() {
            Reset(Properties.LineJoin);
        }

        public CustomCap CustomStartCap {
            get { return startCap; }
            // Goes through SetCap rather than SetProperty, because custom caps have no flag of
            // their own.
            set { SetCap(ref startCap, value); }
        }

        bool ShouldSerializeCustomStartCap() {
            return CustomStartCapIsSet;
        }

        public bool CustomStartCapIsSet {
            // A stored cap counts only while StartCap is Custom. If StartCap is Flat and a cap has
            // been assigned, this is false, and Clone, Union, Equivalent, ToPen and serialization
            // all ignore the cap.
            get { return startCap != null && StartCap == LineCap.Custom; }
        }

        public void ResetCustomStartCap() {
            // Assigning null detaches the current cap and raises a Shape change.
            CustomStartCap = null;
        }

        public CustomCap CustomEndCap {
            get { return endCap; }
            set { SetCap(ref endCap, value); }
        }

        bool ShouldSerializeCustomEndCap() {
            return CustomEndCapIsSet;
        }

        public bool CustomEndCapIsSet {
            get { return endCap != null && EndCap == LineCap.Custom; }
        }

        public void ResetCustomEndCap() {
            CustomEndCap = null;
        }

        /// <summary>
        /// Keeps the rule that a cap belongs to at most one parent. Assigning the same reference
        /// does nothing; otherwise the old cap is detached first.
        /// </summary>
        void SetCap(ref CustomCap field, CustomCap value) {
            if (field == value)
                return;
            if (field != null)
                field.Parent = null;
            field = value;
            if (value == null) {
                CapChanged();
                return;
            }
            // A cap that already has a parent is cloned instead of shared. For example, assigning
            // CustomStartCap to CustomEndCap stores a copy, because the start cap's Parent is
            // already this.
            if (value.Parent != null)
                field = value = value.Clone();
            value.Parent = this;
            CapChanged();
        }

        /// <summary>
        /// Raises the same Shape change that SetCap raises.
        /// </summary>
        internal void CapChanged() {
            OnChanged(ChangeType.Shape);
        }

        public PenType PenType {
            // With no brush, the pen is a plain solid colour.
            get { return this.BrushStyle == null ? PenType.SolidColor : this.BrushStyle.PenType; }
        }

        public override bool IsDefault {
            get {
                // Default only when the inherited part is default and no pen setting is set,
                // including either custom cap.
                return base.IsDefault &&
                    !WidthIsSet && !TransformWidthIsSet && !AlignmentIsSet &&
                    !DashStyleIsSet && !DashPatternIsSet && !DashOffsetIsSet &&
                    !StartCapIsSet && !EndCapIsSet && !DashCapIsSet && !LineJoinIsSet &&
                    !CustomStartCapIsSet && !CustomEndCapIsSet;
            }
        }

        /// <summary>
        /// Each reset raises a change only for a setting that was actually set, so calling Reset on
        /// an already-default style raises nothing from these pen settings.
        /// </summary>
        public override void Reset() {
            base.Reset();
            ResetWidth();
            ResetTransformWidth();
            ResetAlignment();
            ResetDashStyle();
            ResetDashPattern();
            ResetDashOffset();
            ResetStartCap();
            ResetEndCap();
            ResetDashCap();
            ResetLineJoin();
            ResetCustomStartCap();
            ResetCustomEndCap();
        }

        /// <summary>
        /// Copies only the settings that are set, and copies them through the setters, so the
        /// clone's flags match. The brush and custom caps are cloned, so the copy shares no mutable
        /// objects; the dash pattern setter also builds a new array.
        /// </summary>
        public override SubStyle Clone() {
            PenStyle clone = new PenStyle();

            if (BrushStyleIsSet)
                clone.BrushStyle = (BrushStyle)BrushStyle.Clone();
            if (WidthIsSet)
                clone.Width = Width;
            if (TransformWidthIsSet)
                clone.TransformWidth = TransformWidth;
            if (AlignmentIsSet)
                clone.Alignment = Alignment;
            if (DashStyleIsSet)
                clone.DashStyle = DashStyle;
            if (DashPatternIsSet && dashPattern != null)
                clone.DashPattern = dashPattern;
            if (DashOffsetIsSet)
                clone.DashOffset = DashOffset;
            if (StartCapIsSet)
                clone.StartCap = StartCap;
            if (EndCapIsSet)
                clone.EndCap = EndCap;
            if (DashCapIsSet)
                clone.DashCap = DashCap;
            if (LineJoinIsSet)
                clone.LineJoin = LineJoin;

            if (CustomStartCapIsSet)
                clone.CustomStartCap = CustomStartCap.Clone();
            if (CustomEndCapIsSet)
                clone.CustomEndCap = CustomEndCap.Clone();

            return clone;
        }

        /// <summary>
        /// Two styles match when each setting is set on both or on neither, and when the values of
        /// settings set on both are equal; unset values are never compared.
        /// </summary>
        public bool Equivalent(PenStyle penStyle) {
            if (penStyle == null)
                return false;

            PenStyle other = penStyle;

            if (!base.Equivalent(other))
                return false;

            if (WidthIsSet != other.WidthIsSet)
                return false;
            if (WidthIsSet && Width != other.Width)
                return false;
            
            if (TransformWidthIsSet != other.TransformWidthIsSet)
                return false;
            if (TransformWidthIsSet && TransformWidth != other.TransformWidth)
                return false;
            
            if (AlignmentIsSet != other.AlignmentIsSet)
                return false;
            if (AlignmentIsSet && Alignment != other.Alignment)
                return false;
            
            if (DashStyleIsSet != other.DashStyleIsSet)
                return false;
            if (DashStyleIsSet && DashStyle != other.DashStyle)
                return false;
            
            if (DashPatternIsSet != other.DashPatternIsSet)
                return false;
            // other.DashPattern returns a copy, or {1, 1} when the other style stores none.
            if (DashPatternIsSet && !SameDashPattern(other.DashPattern))
                return false;
            
            if (DashOffsetIsSet != other.DashOffsetIsSet)
                return false;
            if (DashOffsetIsSet && DashOffset != other.DashOffset)
                return false;
            
            if (StartCapIsSet != other.StartCapIsSet)
                return false;
            if (StartCapIsSet && StartCap != other.StartCap)
                return false;
            
            if (EndCapIsSet != other.EndCapIsSet)
                return false;
            if (EndCapIsSet && EndCap != other.EndCap)
                return false;
            
            if (DashCapIsSet != other.DashCapIsSet)
                return false;
            if (DashCapIsSet && DashCap != other.DashCap)
                return false;
            
            if (LineJoinIsSet != other.LineJoinIsSet)
                return false;
            if (LineJoinIsSet && LineJoin != other.LineJoin)
                return false;
            
            if (CustomStartCapIsSet != other.CustomStartCapIsSet)
                return false;
            if (CustomStartCapIsSet && !CustomStartCap.Equivalent(other.CustomStartCap))
                return false;
            
            if (CustomEndCapIsSet != other.CustomEndCapIsSet)
                return false;
            if (CustomEndCapIsSet && !CustomEndCap.Equivalent(other.CustomEndCap))
                return false;

            return true;
        }

        /// <summary>
        /// Builds a new style in which each setting comes from this style when set here, otherwise
        /// from s when set there. For example, Width 2 here and Width 5 in s gives 2, while an
        /// unset Width here and 5 in s gives 5.
        /// </summary>
        public PenStyle Union(PenStyle s) {
            PenStyle result = new PenStyle();
            Union(s, result);

            if (WidthIsSet)
                result.Width = Width;
            else if (s.WidthIsSet)
                result.Width = s.Width;

            if (TransformWidthIsSet)
                result.TransformWidth = TransformWidth;
            else if (s.TransformWidthIsSet)
                result.TransformWidth = s.TransformWidth;

            if (AlignmentIsSet)
                result.Alignment = Alignment;
            else if (s.AlignmentIsSet)
                result.Alignment = s.Alignment;

            if (DashStyleIsSet)
                result.DashStyle = DashStyle;
            else if (s.DashStyleIsSet)
                result.DashStyle = s.DashStyle;

            // The dash pattern setter copies the array, so result does not share it with either
            // source.
            if (DashPatternIsSet && dashPattern != null)
                result.DashPattern = dashPattern;
            else if (s.DashPatternIsSet && s.dashPattern != null)
                result.DashPattern = s.dashPattern;

            if (DashOffsetIsSet)
                result.DashOffset = DashOffset;
            else if (s.DashOffsetIsSet)
                result.DashOffset = s.DashOffset;

            if (StartCapIsSet)
                result.StartCap = StartCap;
            else if (s.StartCapIsSet)
                result.StartCap = s.StartCap;

            if (EndCapIsSet)
                result.EndCap = EndCap;
            else if (s.EndCapIsSet)
                result.EndCap = s.EndCap;

            if (DashCapIsSet)
                result.DashCap = DashCap;
            else if (s.DashCapIsSet)
                result.DashCap = s.DashCap;

            if (LineJoinIsSet)
                result.LineJoin = LineJoin;
            else if (s.LineJoinIsSet)
                result.LineJoin = s.LineJoin;

            // Caps are cloned, because SetCap would clone any cap that already has a parent
            // anyway.
            if (CustomStartCapIsSet)
                result.CustomStartCap = CustomStartCap.Clone();
            else if (s.CustomStartCapIsSet)
                result.CustomStartCap = s.CustomStartCap.Clone();

            if (CustomEndCapIsSet)
                result.CustomEndCap = CustomEndCap.Clone();
            else if (s.CustomEndCapIsSet)
                result.CustomEndCap = s.CustomEndCap.Clone();

            return result;
        }

        /// <summary>
        /// Changes this style in place so that only settings set on both styles with equal values
        /// stay set. The cast throws InvalidCastException if subStyle is not a PenStyle.
        /// </summary>
        protected internal override void Intersect(SubStyle subStyle) {
            base.Intersect(subStyle);

            PenStyle penStyle = (PenStyle)subStyle;

            if (!WidthIsSet || !penStyle.WidthIsSet || Width != penStyle.Width)
                ResetWidth();

            if (!TransformWidthIsSet || !penStyle.TransformWidthIsSet || TransformWidth != penStyle.TransformWidth)
                ResetTransformWidth();

            if (!AlignmentIsSet || !penStyle.AlignmentIsSet || Alignment != penStyle.Alignment)
                ResetAlignment();

            if (!DashStyleIsSet || !penStyle.DashStyleIsSet || DashStyle != penStyle.DashStyle)
                ResetDashStyle();

            if (!DashPatternIsSet || !penStyle.DashPatternIsSet || !SameDashPattern(penStyle.DashPattern))
                ResetDashPattern();

            if (!DashOffsetIsSet || !penStyle.DashOffsetIsSet || DashOffset != penStyle.DashOffset)
                ResetDashOffset();

            if (!StartCapIsSet || !penStyle.StartCapIsSet || StartCap != penStyle.StartCap)
                ResetStartCap();

            if (!EndCapIsSet || !penStyle.EndCapIsSet || EndCap != penStyle.EndCap)
                ResetEndCap();

            if (!DashCapIsSet || !penStyle.DashCapIsSet || DashCap != penStyle.DashCap)
                ResetDashCap();

            if (!LineJoinIsSet || !penStyle.LineJoinIsSet || LineJoin != penStyle.LineJoin)
                ResetLineJoin();

            // Uses the cap's own Equivalent rather than reference equality, so separately built
            // caps that match are kept.
            if (!CustomStartCapIsSet || !penStyle.CustomStartCapIsSet || !CustomStartCap.Equivalent(penStyle.CustomStartCap))
                ResetCustomStartCap();

            if (!CustomEndCapIsSet || !penStyle.CustomEndCapIsSet || !CustomEndCap.Equivalent(penStyle.CustomEndCap))
                ResetCustomEndCap();
        }

        public Pen ToPen() {
            return ToPen((DrawContext)null);
        }

        public Pen ToPen(RectangleF r) {
            return ToPen((DrawContext)null, r);
        }

        /// <summary>
        /// Rectangle.Empty converts to an empty RectangleF; the rectangle is used only when a
        /// non-solid brush is built without a context.
        /// </summary>
        internal Pen ToPen(DrawContext context) {
            return ToPen(context, Rectangle.Empty);
        }

        /// <summary>
        /// Picks the pen's fill first, then applies only the settings that are set. Unset settings
        /// keep whatever the Pen constructor gave them; for width, that is the constructor's value,
        /// not DefaultWidth.
        /// </summary>
        Pen ToPen(DrawContext context, RectangleF r) {
            Pen pen;
            if (BrushStyleIsSet) {
                SolidBrushStyle solidBrush = BrushStyle as SolidBrushStyle;
                // A solid brush becomes a plain pen colour rather than a brush-filled pen.
                if (solidBrush != null) {
                    // If no colour is set, black is used with the brush's alpha; for example, an
                    // alpha of 128 gives half-transparent black.
                    if (solidBrush.ColorIsSet)
                        pen = new Pen(solidBrush.Color);
                    else
                        pen = new Pen(Color.FromArgb(solidBrush.Alpha, DefaultColor));
                }
                else if (context == null) {
                    // Without a context, the brush is built for rectangle r; with a context,
                    // ToPenBrush builds it. Either way, the temporary brush is disposed once the
                    // pen has been created.
                    using(Brush brush = BrushStyle.ToBrush(r))
                        pen = new Pen(brush); 
                }
                else {
                    using(Brush brush = BrushStyle.ToPenBrush(context))
                        pen = new Pen(brush); 
                }
            }
            else {
                // No brush set, so the pen is plain black.
                pen = new Pen(DefaultColor);
            }

            if (WidthIsSet)
                pen.Width = width;
            if (AlignmentIsSet)
                pen.Alignment = Alignment;
            if (DashStyleIsSet) {
                pen.DashStyle = DashStyle;
                // A dash pattern only matters for DashStyle.Custom, so it is applied only then,
                // falling back to {1, 1} when none is stored. DashOffset is applied separately.
                if (DashStyle == DashStyle.Custom) {
                    if (dashPattern == null || !DashPatternIsSet)
                        pen.DashPattern = DefaultDashPattern;
                    else
                        pen.DashPattern = dashPattern;
                }
            }
            if (DashOffsetIsSet)
                pen.DashOffset = DashOffset;
            if (StartCapIsSet) {
                pen.StartCap = StartCap;
                // A custom cap is applied only when StartCap is Custom and a cap is stored; the
                // temporary CustomLineCap is disposed after it is assigned. The end cap below
                // works the same way.
                if (StartCap == LineCap.Custom && CustomStartCapIsSet) {
                    using(CustomLineCap cap = CustomStartCap.ToCustomLineCap())
                        pen.CustomStartCap = cap;
                }
            }
            if (EndCapIsSet) {
                pen.EndCap = EndCap;
                if (EndCap == LineCap.Custom && CustomEndCapIsSet) {
                    using(CustomLineCap cap = CustomEndCap.ToCustomLineCap())
                        pen.CustomEndCap = cap;
                }
            }
            if (DashCapIsSet)
                pen.DashCap = DashCap;
            if (LineJoinIsSet)
                pen.LineJoin = LineJoin;

            return pen;
        }

        /// <summary>
        /// Only width scales, and only by the X factor: width 2 with X = 1.5 becomes 3. Going
        /// through the setter raises a Shape change; an unset width stays unset.
        /// </summary>
        protected internal override void ScaleCoordinates(Scaling scaling) {
            if (WidthIsSet)
                Width = Width * scaling.X;
        }

        /// <summary>
        /// Sets the flag on the first call. A newly set flag always counts as a change, even when
        /// the value is the same.
        /// </summary>
        void SetProperty(Properties property, bool valueChanged) {
            if ((SetFlags & property) == 0) {
                SetFlags |= property;
                valueChanged = true;
            }
            if (valueChanged)
                PropertyChanged(property);
        }

        /// <summary>
        /// Clears the flag and notifies only if the flag was set, so repeated resets are silent.
        /// </summary>
        void Reset(Properties property) {
            if ((SetFlags & property) != 0) {
                SetFlags = SetFlags & ~property;
                PropertyChanged(property);
            }
        }

        /// <summary>
        /// Width, TransformWidth, Alignment, the caps and LineJoin report Shape; the dash settings
        /// report Display. Every flag that the setters pass has a case here; any other value, such
        /// as None or a combination of flags, throws.
        /// </summary>
        void PropertyChanged(Properties property) {
            switch(property) {
                case Properties.Width:
                case Properties.TransformWidth:
                case Properties.Alignment:
                    OnChanged(ChangeType.Shape);
                    break;
                case Properties.DashOffset:
                case Properties.DashPattern:
                case Properties.DashStyle:
                    OnChanged(ChangeType.Display);
                    break;
                case Properties.StartCap:
                case Properties.EndCap:
                case Properties.DashCap:
                case Properties.LineJoin:
                    OnChanged(ChangeType.Shape);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        bool IsSet(Properties property) {
            // True if the given bit is present in the packed flags.
            return (SetFlags & property) != 0;
        }

        Properties SetFlags {
            // Reads and writes the whole flag set as one section of data, leaving the enum
            // sections untouched.
            get { return (Properties)data[setFlagsSection]; }
            set { data[setFlagsSection] = (int)value; }
        }
    }
}

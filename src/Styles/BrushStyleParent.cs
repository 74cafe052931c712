namespace TorraNor.Drawing.Styles {
    using System.ComponentModel;
    using System.Drawing;

    /// <summary>
    /// A SubStyle that draws with a <see cref="BrushStyle"/> of its own: the base of
    /// <see cref="PenStyle"/> and <see cref="TextStyle"/>.
    /// </summary>
    /// <remarks>
    /// While no BrushStyle is set, the derived style draws with the solid color
    /// BrushDefaultColor. Color and Opacity work on a <see cref="SolidBrushStyle"/>,
    /// which they create when needed.
    /// </remarks>
    public abstract class BrushStyleParent : SubStyle, ISubStyleParent {
        /// <summary>
        /// Once Initialize has run or the setter has assigned it, this BrushStyle's Parent is this
        /// style.
        /// </summary>
        BrushStyle brushStyle;

        /// <summary>
        /// Creates the style with no BrushStyle set.
        /// </summary>
        protected BrushStyleParent() {
        }

        /// <summary>
        /// Creates the style with a SolidBrushStyle of the given color.
        /// </summary>
        /// <param name="color">The color (its alpha is the opacity).</param>
        protected BrushStyleParent(Color color) {
            // Parent is not set here. Initialize attaches it once the derived object is built.
            brushStyle = new SolidBrushStyle(color);
        }

        /// <summary>
        /// Creates the style with the given BrushStyle (a copy of it if it already has an owner).
        /// </summary>
        /// <param name="brushStyle">The BrushStyle, or null.</param>
        protected BrushStyleParent(BrushStyle brushStyle) {
            // Until Initialize runs, this may still belong to another owner.
            this.brushStyle = brushStyle;
        }

        /// <summary>
        /// Attaches the BrushStyle given to the constructor to this style, so that its
        /// changes reach this style's owner. Every constructor of a derived class calls it
        /// once the object is built.
        /// </summary>
        protected void Initialize() {
            // A BrushStyle already attached is left alone, so a repeated call does not replace the
            // child with a copy.
            if (brushStyle == null || brushStyle.Parent == this)
                return;
            // A BrushStyle owned elsewhere is copied, so one instance never has two owners while
            // reporting its changes to only one.
            if (brushStyle.Parent != null)
                brushStyle = (BrushStyle)brushStyle.Clone();
            brushStyle.Parent = this;
        }

        /// <summary>
        /// The color drawn with while no color is set.
        /// </summary>
        internal abstract Color BrushDefaultColor { get; }

        /// <summary>
        /// The BrushStyle this style draws with, or null if none is set.
        /// A BrushStyle that already has an owner is copied.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public BrushStyle BrushStyle {
            get { return brushStyle; }
            set {
                // Without this check, the same instance would be detached and reattached, and a
                // change would be reported for nothing.
                if (value == brushStyle)
                    return;
                // The old BrushStyle is detached but not disposed here.
                if (brushStyle != null)
                    brushStyle.Parent = null;
                if (value != null && value.Parent != null)
                    value = (BrushStyle)value.Clone();
                brushStyle = value;
                if (brushStyle != null)
                    brushStyle.Parent = this;
                OnChanged(ChangeType.Display);
            }
        }

        /// <summary>
        /// Reports whether a BrushStyle is set.
        /// </summary>
        public bool BrushStyleIsSet {
            get { return brushStyle != null; }
        }

        /// <summary>
        /// Removes the BrushStyle; the default color is used.
        /// </summary>
        public void ResetBrushStyle() {
            BrushStyle = null;
        }

        /// <summary>
        /// The solid color drawn with (BrushDefaultColor while none is set).
        /// Setting it replaces a BrushStyle that is not a SolidBrushStyle.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Color Color {
            get {
                SolidBrushStyle solid = brushStyle as SolidBrushStyle;
                if (solid == null)
                    return BrushDefaultColor;
                if (solid.ColorIsSet)
                    return solid.Color;
                // A SolidBrushStyle with only opacity set paints the default color with its alpha.
                // Example: alpha 128 with a black default gives ARGB (128, 0, 0, 0).
                return Color.FromArgb(solid.Alpha, BrushDefaultColor);
            }
            set {
                SolidBrushStyle solid = brushStyle as SolidBrushStyle;
                // Setting a color replaces a hatch, gradient or texture BrushStyle entirely, and
                // its other settings are lost.
                if (solid == null)
                    BrushStyle = new SolidBrushStyle(value);
                else
                    solid.Color = value;
            }
        }

        /// <summary>
        /// The opacity (between 0 and 1) of the BrushStyle; 1 while none is set.
        /// Setting it while no BrushStyle is set creates a SolidBrushStyle.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public float Opacity {
            get { return brushStyle == null ? 1f : brushStyle.Opacity; }
            set {
                // An opacity of 1 with no BrushStyle creates nothing, because 1 is already what
                // the getter returns.
                if (brushStyle != null)
                    brushStyle.Opacity = value;
                else if (value != 1f)
                    BrushStyle = new SolidBrushStyle(value);
            }
        }

        /// <summary>
        /// Reports whether the brush depends on the element being drawn.
        /// </summary>
        internal bool IsContextDependent {
            get { return brushStyle != null && brushStyle.IsContextDependent; }
        }

        /// <summary>
        /// Reports whether no BrushStyle values are set.
        /// </summary>
        public override bool IsDefault {
            get { return brushStyle == null || brushStyle.IsDefault; }
        }

        /// <summary>
        /// Removes the BrushStyle.
        /// </summary>
        public override void Reset() {
            ResetBrushStyle();
        }

        /// <summary>
        /// Keeps the BrushStyle only as far as it is shared with the one of <c>subStyle</c>.
        /// </summary>
        /// <param name="subStyle">A BrushStyleParent.</param>
        protected internal override void Intersect(SubStyle subStyle) {
            BrushStyleParent other = subStyle as BrushStyleParent;
            // When either side has no BrushStyle, nothing is shared, so this one is removed.
            if (brushStyle == null || other == null || other.brushStyle == null) {
                ResetBrushStyle();
                return;
            }
            brushStyle.Intersect(other.brushStyle);
            // If the intersection leaves no values set, the BrushStyle is dropped so that
            // BrushStyleIsSet reports false.
            if (brushStyle.IsDefault)
                ResetBrushStyle();
        }

        /// <summary>
        /// Gives <c>result</c> the union of this BrushStyle and the one of <c>s</c>
        /// (the values set here win).
        /// </summary>
        /// <param name="s">The style to combine with.</param>
        /// <param name="result">The style that receives the combined BrushStyle.</param>
        protected void Union(BrushStyleParent s, BrushStyleParent result) {
            // When neither style has a BrushStyle, result's BrushStyle is left unchanged. Clones
            // keep both sources' children with their own owners.
            if (brushStyle != null) {
                if (s.brushStyle != null)
                    result.BrushStyle = brushStyle.Union(s.brushStyle);
                else
                    result.BrushStyle = (BrushStyle)brushStyle.Clone();
            }
            else if (s.brushStyle != null)
                result.BrushStyle = (BrushStyle)s.brushStyle.Clone();
        }

        /// <summary>
        /// Determines if the BrushStyle of <c>other</c> equals this one in value.
        /// </summary>
        /// <param name="other">The style to compare.</param>
        /// <returns><c>true</c> if both have no BrushStyle or equivalent ones.</returns>
        protected bool Equivalent(BrushStyleParent other) {
            // This check also keeps a null BrushStyle of other from reaching Equivalent.
            if (BrushStyleIsSet != other.BrushStyleIsSet)
                return false;
            return brushStyle == null || brushStyle.Equivalent(other.brushStyle);
        }

        /// <summary>
        /// Disposes the BrushStyle and detaches this style from its owner.
        /// </summary>
        public override void Dispose() {
            // The field and Parent are cleared before Dispose, so the child being disposed cannot
            // reach this style, and a ReleaseChild call finds nothing to clear.
            if (brushStyle != null) {
                BrushStyle old = brushStyle;
                brushStyle = null;
                old.Parent = null;
                old.Dispose();
            }
            base.Dispose();
        }

        /// <summary>
        /// Every change of the child is passed on with its change type.
        /// </summary>
        void ISubStyleParent.ChildChanged(SubStyle child, ChangeType type) {
            OnChanged(type);
        }

        void ISubStyleParent.ReleaseChild(SubStyle child) {
            // Only the current child is released. Its Parent is not touched here.
            if (child == brushStyle) {
                brushStyle = null;
                OnChanged(ChangeType.Display);
            }
        }
    }
}

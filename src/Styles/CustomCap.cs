namespace TorraNor.Drawing.Styles {
    using System.ComponentModel;
    using System.Drawing.Drawing2D;

    /// <summary>
    /// A line cap of its own shape, used by a <see cref="PenStyle"/> whose
    /// StartCap or EndCap is LineCap.Custom.
    /// </summary>
    public abstract class CustomCap {
        /// <summary>
        /// Set by the PenStyle that uses the cap. A cap belongs to at most one PenStyle at a time.
        /// </summary>
        PenStyle parent;

        /// <summary>
        /// The PenStyle that uses this cap, or null. A cap belongs to one PenStyle at a time.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public PenStyle Parent {
            get { return parent; }
            // A plain assignment: neither the old nor the new PenStyle is notified.
            set { parent = value; }
        }

        /// <summary>
        /// Tells the owning PenStyle that the cap has changed, so that it is redrawn.
        /// </summary>
        protected void OnChanged() {
            // Without a parent, a change is only stored in the cap. The next ToCustomLineCap call
            // picks it up.
            if (parent != null)
                parent.CapChanged();
        }

        /// <summary>
        /// Creates a copy of this cap that belongs to no PenStyle.
        /// </summary>
        /// <returns>The copy.</returns>
        public abstract CustomCap Clone();

        /// <summary>
        /// Determines if the given cap is equal in value to this one.
        /// </summary>
        /// <param name="other">The cap to compare.</param>
        /// <returns><c>true</c> if they have the same value, <c>false</c> otherwise.</returns>
        public abstract bool Equivalent(CustomCap other);

        /// <summary>
        /// Creates the GDI+ line cap for a Pen. The caller disposes it.
        /// </summary>
        /// <returns>A new CustomLineCap.</returns>
        public abstract CustomLineCap ToCustomLineCap();
    }
}

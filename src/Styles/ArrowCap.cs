namespace TorraNor.Drawing.Styles {
    using System.Drawing.Drawing2D;

    /// <summary>
    /// An arrow-head line cap (a GDI+ AdjustableArrowCap). Width and Height are in
    /// units of the pen width.
    /// </summary>
    public sealed class ArrowCap : CustomCap {
        /// <summary>
        /// Used as both width and height by the parameterless constructor, so a default arrow is
        /// three pen widths wide and three pen widths long.
        /// </summary>
        const float DefaultSize = 3f;

        float width;
        float height;
        float middleInset;
        float widthScale = 1f;
        bool filled = true;
        LineCap startCap = LineCap.Flat;
        LineCap endCap = LineCap.Flat;
        LineJoin strokeJoin = LineJoin.Miter;

        /// <summary>
        /// Creates a filled arrow cap of the default width and height.
        /// </summary>
        public ArrowCap() : this(DefaultSize, DefaultSize) {
        }

        /// <summary>
        /// Creates a filled arrow cap of the given width and height.
        /// </summary>
        /// <param name="width">The width of the arrow, in pen widths.</param>
        /// <param name="height">The height (length) of the arrow, in pen widths.</param>
        public ArrowCap(float width, float height) {
            // Sets the fields directly, so building a cap reports no change.
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// The width of the arrow, in pen widths.
        /// </summary>
        public float Width {
            get { return width; }
            set {
                // Assigning the current value returns before OnChanged, so the owning PenStyle is
                // not told to redraw. The other setters follow the same rule.
                if (width == value)
                    return;
                width = value;
                OnChanged();
            }
        }

        /// <summary>
        /// The height (length) of the arrow, in pen widths.
        /// </summary>
        public float Height {
            get { return height; }
            set {
                if (height == value)
                    return;
                height = value;
                OnChanged();
            }
        }

        /// <summary>
        /// How far the middle of the arrow's base is pulled in towards its point.
        /// </summary>
        public float MiddleInset {
            get { return middleInset; }
            set {
                if (middleInset == value)
                    return;
                middleInset = value;
                OnChanged();
            }
        }

        /// <summary>
        /// The factor the arrow is scaled by relative to the pen width.
        /// </summary>
        public float WidthScale {
            get { return widthScale; }
            set {
                if (widthScale == value)
                    return;
                widthScale = value;
                OnChanged();
            }
        }

        /// <summary>
        /// Whether the arrow is filled; otherwise only its outline is drawn.
        /// </summary>
        public bool Filled {
            get { return filled; }
            set {
                if (filled == value)
                    return;
                filled = value;
                OnChanged();
            }
        }

        /// <summary>
        /// The cap at the start of the outline of an unfilled arrow.
        /// </summary>
        public LineCap StartCap {
            get { return startCap; }
            set {
                if (startCap == value)
                    return;
                startCap = value;
                OnChanged();
            }
        }

        /// <summary>
        /// The cap at the end of the outline of an unfilled arrow.
        /// </summary>
        public LineCap EndCap {
            get { return endCap; }
            set {
                if (endCap == value)
                    return;
                endCap = value;
                OnChanged();
            }
        }

        /// <summary>
        /// How the lines of the outline of an unfilled arrow are joined.
        /// </summary>
        public LineJoin StrokeJoin {
            get { return strokeJoin; }
            set {
                if (strokeJoin == value)
                    return;
                strokeJoin = value;
                OnChanged();
            }
        }

        /// <summary>
        /// Copies the fields instead of going through the setters, so making the copy raises no
        /// change. The parent is not copied, so the copy belongs to no PenStyle.
        /// </summary>
        public override CustomCap Clone() {
            ArrowCap clone = new ArrowCap(width, height);
            clone.middleInset = middleInset;
            clone.widthScale = widthScale;
            clone.filled = filled;
            clone.startCap = startCap;
            clone.endCap = endCap;
            clone.strokeJoin = strokeJoin;
            return clone;
        }

        /// <summary>
        /// Floats are compared exactly. Parent is not compared, so caps used by different PenStyles
        /// can be equivalent.
        /// </summary>
        public override bool Equivalent(CustomCap other) {
            ArrowCap cap = other as ArrowCap;
            if (cap == null)
                return false;
            return width == cap.width && height == cap.height &&
                middleInset == cap.middleInset && widthScale == cap.widthScale &&
                filled == cap.filled && startCap == cap.startCap &&
                endCap == cap.endCap && strokeJoin == cap.strokeJoin;
        }

        /// <summary>
        /// Each call builds a new AdjustableArrowCap from the current values. Later changes to this
        /// cap do not reach one already made.
        /// </summary>
        public override CustomLineCap ToCustomLineCap() {
            AdjustableArrowCap cap = new AdjustableArrowCap(width, height, filled);
            cap.MiddleInset = middleInset;
            cap.WidthScale = widthScale;
            cap.SetStrokeCaps(startCap, endCap);
            cap.StrokeJoin = strokeJoin;
            return cap;
        }
    }
}

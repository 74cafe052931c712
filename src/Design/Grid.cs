/*
 * Draws a background grid and optional rulers for a design surface into an off-screen bitmap, then
 * copies that bitmap onto the target Graphics. Property setters raise Changed, which asks the
 * parent view to repaint and marks the buffer stale. Draw decides whether to rebuild the buffer:
 * when it grew, when the child-to-device matrix differs from the last one, or when something
 * changed. RedrawBuffer draws the rulers first and then the grid lines in the area left over. The
 * grid and the rulers share the same two GraphicsPath objects and the same Graphics object, so
 * each drawing step resets them first. The snap helpers round design coordinates to multiples of
 * Spacing.
 */
namespace TorraNor.Drawing.Design {
    using System.Windows.Forms ;
    using Cd = System.ComponentModel.Design ;
    using System ;
    using System.Drawing ;
    using System.Drawing.Drawing2D ;
    using System.Drawing.Imaging ;

    internal class Grid : IDisposable {

        /// <summary>
        /// Every minorLineCount-th grid line or ruler tick is drawn as a major one.
        /// </summary>
        public const int DefaultMinorLineCount = 10;

        public static readonly FSize DefaultSpacing = new FSize(10, 10);
        public static readonly Color DefaultBackColor = Color.White;
        public static readonly Color DefaultColor = Color.Aqua;
        
        /// <summary>
        /// Alpha values for the grid color before it is passed to ColorUtility.ColorCombine with
        /// the back color; major lines get twice the minor alpha.
        /// </summary>
        private static int majorAlpha = 64;
        private static int minorAlpha = 32;

        private FSize spacing;
        private int minorLineCount;

        /// <summary>
        /// Off-screen bitmap that holds the rendered grid and rulers. SetMinimumBufferSize replaces
        /// it only when a larger size is needed, so it never shrinks.
        /// </summary>
        private Bitmap buffer;
        private Size bufferSize;
        private Graphics graphics;
        private Pen pen;

        private Color backColor;
        private Color color;

        private RootDesignerView parent;

        /// <summary>
        /// Set by Changed and cleared after a rebuild, so that Draw repaints the buffer on the next
        /// call.
        /// </summary>
        private bool changed;
        private bool visible;
        private bool snap;
        /// <summary>
        /// Child-to-device matrix used for the last rebuild; a different matrix forces a redraw
        /// because world coordinates then map to other pixels.
        /// </summary>
        private FMatrix lastMatrix;
        private bool rulersVisible;

        /// <summary>
        /// Reused by both DrawRulers and RedrawBuffer. Each of them resets the paths before it adds
        /// figures.
        /// </summary>
        private GraphicsPath majorPath = new GraphicsPath();
        private GraphicsPath minorPath = new GraphicsPath();

        /// <summary>
        /// Design-space positions where ruler labels go, filled by AddTick for major ticks only.
        /// </summary>
        private PointList hRulerLabelPoints ;
        private PointList vRulerLabelPoints ;

        public Grid(RootDesignerView parent)
        {
            this.spacing = DefaultSpacing;
            this.parent = parent;
            this.backColor = DefaultBackColor;
            this.minorLineCount = DefaultMinorLineCount;
            this.color = DefaultColor;
            this.pen = new Pen(this.color);
            this.changed = false;
            this.visible = true;
            this.rulersVisible = true ;
            this.snap = true ;
            this.lastMatrix = FMatrix.Identity;
            this.hRulerLabelPoints = new PointList() ;
            this.vRulerLabelPoints = new PointList() ;
        }

        /// <summary>
        /// Releases the GDI+ resources and the parent reference. A second call skips the fields
        /// that are already null.
        /// </summary>
        public void Dispose() {
            if (this.pen != null) {
                this.pen.Dispose();
                this.pen = null;
            }
            if (this.graphics != null) {
                this.graphics.Dispose();
                this.graphics = null;
            }
            if (this.buffer != null) {
                this.buffer.Dispose();
                this.buffer = null;
            }
            this.majorPath.Dispose();
            this.minorPath.Dispose();
            this.parent = null;
        }

        public Color BackColor { 
            get {
                return this.backColor;
            }
            set {
                if (this.backColor == value)
                    return;
                this.backColor = value;
                this.Changed();
            }
        }

        public Color Color {
            get  {
                return this.color;
            }
            set {
                if (this.color == value)
                    return;
                this.color = value;
                this.Changed();
            }
        }

        public FSize Spacing {
            get {
                return this.spacing;
            }
            set {
                if (this.spacing == value)
                    return;
                // The equality check comes first, so setting the current value again passes even
                // though the range check has not run. A new value must have a positive width and
                // height, because the snap and tick code divide by it.
                Check.Argument(value.Width > 0 && value.Height > 0, "value", "Spacing Width and Height must be greater than 0.");
                this.spacing = value;
                this.Changed();
            }
        }

        public int MinorLineCount {
            get {
                return this.minorLineCount ;
            }
            set  {
                // Values below 1 are ignored rather than rejected, because the modulo in AddLine
                // and AddTick needs a nonzero divisor.
                if (this.minorLineCount == value || value < 1)
                    return;
                this.minorLineCount = value ;
                this.Changed();
            }
        }

        public bool Visible {
            get {
                return this.visible;
            }
            set {
                if (this.visible == value)
                    return;
                this.visible = value;
                this.Changed();
            }
        }

        /// <summary>
        /// Changes no rendering, so unlike the other setters it does not call Changed.
        /// </summary>
        public bool Snap {
            get {
                return this.snap ;
            }
            set {
                this.snap = value ;
            }
        }

        public bool RulersVisible {
            get {
                return rulersVisible ;
            }
            set {
                if (this.rulersVisible == value)
                    return ;
                rulersVisible = value ;
                Changed() ;
            }
        }

        /// <summary>
        /// Ruler width in pixels is one and a half times the parent font height; for a font height
        /// of 13 that is 19.5, rounded by CoordMath.Round.
        /// </summary>
        public int RulerThickness {
            get {
                return CoordMath.Round(this.parent.Font.GetHeight() * 1.5f) ;
            }
        }

        public Vector RulerOffset {
            get {
                int th = this.RulerThickness ;
                return new Vector(th, th) ;
            }
        }

        /// <summary>
        /// Invalidates the parent view so it repaints, and sets the changed flag so that Draw
        /// rebuilds the buffer instead of reusing it.
        /// </summary>
        private void Changed() {
            if (this.parent != null)
                this.parent.InvalidateGrid();
            this.changed = true;
        }

        internal Vector SnapPoint(Vector p) {
            if (this.snap)
                return this.ForceSnapPoint(p);
            return p;
        }

        /// <summary>
        /// Snaps whether or not Snap is on. Each coordinate is divided by the spacing, rounded and
        /// multiplied back: with a spacing of 10, an X of 23 gives 2.3, which rounds to 2 and snaps
        /// to 20.
        /// </summary>
        internal Vector ForceSnapPoint(Vector p) {
            return new Vector(
                CoordMath.Round(p.X / this.spacing.Width) * this.spacing.Width,
                CoordMath.Round(p.Y / this.spacing.Height) * this.spacing.Height);
        }

        internal FSize SnapSize(FSize s) {
            if (!this.snap)
                return s;
            return ForceSnapSize(s);
        }

        /// <summary>
        /// A dimension that snaps to zero or below becomes one spacing unit. With a spacing of 10,
        /// a width of 4 rounds to 0 and becomes 10, so a snapped size is never empty.
        /// </summary>
        internal FSize ForceSnapSize(FSize s) {
            Vector p = ForceSnapPoint((Vector)s);
            s.Width = (p.X > 0) ? p.X : this.spacing.Width;
            s.Height = (p.Y > 0) ? p.Y : this.spacing.Height;
            return s;
        }

        public void Draw(DrawEventArgs e) {
            FMatrix m = e.Picture.GetChildToDeviceMatrix();
            // SetMinimumBufferSize comes first in the || chain, so it runs on every call and
            // enlarges the buffer before any redraw. A size that is already large enough leaves
            // the old bitmap in place.
            bool redraw = SetMinimumBufferSize(e.ClipRectangle.Size) ||
                     m != this.lastMatrix ||
                     this.changed;
            if (redraw) {
                this.RedrawBuffer(m);
                this.changed = false;
                this.lastMatrix = m;
            }
            // Only the cached bitmap is copied here. The grid is redrawn only when the test above
            // found the buffer out of date.
            e.Graphics.DrawImageUnscaled(this.buffer, 0, 0);
        }

        /// <summary>
        /// dcBounds is the buffer rectangle in pixels, and wcBounds is the same area mapped through
        /// the inverse matrix into design coordinates. Lines are built in design coordinates and
        /// drawn through the forward matrix.
        /// </summary>
        public void RedrawBuffer(FMatrix matrix) {
            RectangleF dcBounds = new RectangleF(0, 0, this.bufferSize.Width, this.bufferSize.Height);
            FMatrix vm = matrix.Inverse ;
            RectangleF wcBounds = dcBounds * vm;
            if (rulersVisible)
                DrawRulers(matrix, wcBounds, dcBounds);
            // The rulers take a strip of width th along the top and left, so the grid area and its
            // world bounds shrink to the rest of the buffer.
            if (rulersVisible) {
                int th = RulerThickness ;
                dcBounds = new RectangleF(th, th, bufferSize.Width - th, bufferSize.Height - th) ;
                wcBounds = dcBounds * vm ;
            }
            // The background is filled even when the grid is hidden, so the old pixels in the
            // buffer are always cleared.
            using (Brush brush = new System.Drawing.SolidBrush(backColor))
                graphics.FillRectangle(brush, dcBounds.X, dcBounds.Y, dcBounds.Width, dcBounds.Height);
            if (!visible)
                return;
            Vector ws = new Vector(spacing) ;
            Vector ds = matrix.TransformVector(ws);
            bool skipMinor = false;
            FSize fs = spacing;
            // With lines closer than 3 pixels, only major lines are drawn. Closer than 0.3 pixels,
            // the step is also multiplied by 10: a spacing of 10 at scale 0.02 is 0.2 pixels, so
            // lines are placed every 100 units.
            if (ds.X < 3 || ds.Y < 3)
                skipMinor = true;
            if (ds.X < 0.3 || ds.Y < 0.3)
                fs *= 10;
            this.majorPath.Reset();
            this.minorPath.Reset();

            // The start and end indexes are truncated toward zero. With a left edge of -25, a
            // right edge of 37 and a step of 10, lines are placed from -20 to 30. A line that
            // lands outside the bounds is cut off by the SetClip call below.
            float endTick = (float)(int)(wcBounds.Right / fs.Width) * fs.Width;
            int i = (int)(wcBounds.Left / fs.Width);
            for (float t = fs.Width * i; t <= endTick; t = fs.Width * ++i)
                this.AddLine(skipMinor, i, t, wcBounds.Top, t, wcBounds.Bottom);
            endTick = (float)(int)(wcBounds.Bottom / fs.Height) * fs.Height;
            i = (int)(wcBounds.Top / fs.Height);
            for (float t = fs.Height * i; t <= endTick; t = fs.Height * ++i)
                this.AddLine(skipMinor, i, wcBounds.Left, t, wcBounds.Right, t);
            // Minor lines use the blend with minorAlpha; the pen color is switched to the major
            // blend after the minor path is drawn.
            this.pen.Color = ColorUtility.ColorCombine(backColor, Color.FromArgb(minorAlpha, color));

            using (Matrix m = matrix.GetMatrix()) {
                // A pen width of 0 makes GDI+ draw one-pixel lines whatever the zoom of the
                // transform.
                this.pen.Width = 0;
                this.graphics.SetClip(dcBounds);
                this.graphics.Transform = m;
                try {
                    if (!skipMinor)
                        this.graphics.DrawPath(this.pen, this.minorPath);
                    this.pen.Color = ColorUtility.ColorCombine(backColor, Color.FromArgb(majorAlpha, color));
                    this.graphics.DrawPath(this.pen, this.majorPath);
                    bool hasAxisX = false ;
                    bool hasAxisY = false ;
                    if (wcBounds.Top <= 0 && wcBounds.Bottom >= 0) hasAxisX = true ;
                    if (wcBounds.Left <= 0 && wcBounds.Right >= 0) hasAxisY = true ;
                    if (hasAxisX || hasAxisY) {
                        // The pen transform is set to the inverse matrix to undo the zoom of the
                        // graphics transform, so the translucent red axis lines stay 3 pixels wide
                        // at any zoom.
                        using (Matrix om = vm.GetMatrix()) {
                            pen.Transform = om;
                            pen.Color = Color.FromArgb(32, 255, 0, 0);
                            pen.Width = 3;
                            if (hasAxisX)
                                this.graphics.DrawLine(this.pen, wcBounds.Left, 0, wcBounds.Right, 0);
                            if (hasAxisY)
                                this.graphics.DrawLine(this.pen, 0, wcBounds.Top, 0, wcBounds.Bottom);
                            pen.ResetTransform();
                        }
                    }
                }
                finally {
                    // The shared Graphics object is reset even if drawing throws, so the next
                    // rebuild does not start with a stale transform or clip.
                    this.graphics.ResetTransform();
                    this.graphics.ResetClip();
                }
            }
        }

        /// <summary>
        /// Fills and outlines the top and left ruler strips, picks a tick step that suits the zoom,
        /// and collects the ticks in the shared paths. It then draws the ticks through the matrix
        /// and draws the labels in pixel space.
        /// </summary>
        private void DrawRulers(FMatrix matrix, RectangleF wcBounds, RectangleF dcBounds) {
            int th = RulerThickness ;
            Brush br = SystemBrushes.Control ;
            graphics.FillRectangle(br, 0, 0, bufferSize.Width, th - 1) ;
            graphics.FillRectangle(br, 0, th - 1, th, bufferSize.Height - th) ;
            Pen borderPen = SystemPens.ControlText ;
            graphics.DrawRectangle(borderPen, th, 0, bufferSize.Width - th, th - 1) ;
            graphics.DrawRectangle(borderPen, 0, th, th - 1, bufferSize.Height - th) ;

            int tickCount = MinorLineCount ;
            const int minSpace = 5 ;
            int maxSpace = tickCount * minSpace ;
            FSize spacing = this.spacing ;
            Vector ds = matrix.TransformVector((Vector)this.spacing) ;
            // The step is scaled by MinorLineCount until it is between 5 and 5 × MinorLineCount
            // pixels. With a count of 10, a spacing of 10 and a scale of 0.1, the step is 1 pixel,
            // so it becomes 100 units, or 10 pixels. Only the X scale is checked, and the result
            // is used for both rulers.
            while (ds.X < minSpace) {
                ds *= tickCount ;
                spacing *= tickCount ;
            }
            while (ds.X > maxSpace) {
                ds /= tickCount ;
                spacing /= tickCount ;
            }

            FMatrix vm = matrix.Inverse ;
            // The ruler thickness converted to design units, so that the ruler strips and tick
            // lengths can be built in the same coordinates as the ticks.
            float vth = (float)vm.TransformVector(new Vector(th, 0)).Length ;
            
            RectangleF hBounds = new RectangleF(wcBounds.Left + vth, wcBounds.Top, wcBounds.Width - vth, vth) ;
            RectangleF vBounds = new RectangleF(wcBounds.Left, wcBounds.Top + vth, vth, wcBounds.Height - vth) ;
            majorPath.Reset() ;
            minorPath.Reset() ;
            hRulerLabelPoints.Clear() ;
            vRulerLabelPoints.Clear() ;

            float endTick ;
            float t ;
            int i ;
            
            // Ticks start at the inner edge of the top ruler and point toward the outer edge, with
            // a length of one full ruler thickness before AddTick shortens minor ticks.
            Vector tickStep = new Vector(0f, -vth) ;
            ComputeTickRange(hBounds.Left, hBounds.Right, spacing.Width, out t, out endTick, out i) ;
            while (t <= endTick) {
                if (t >= hBounds.Left)
                    AddTick(i, new Vector(t, hBounds.Bottom), tickStep, hRulerLabelPoints) ;
                t = spacing.Width * ++i ; ;
            }
            
            ComputeTickRange(vBounds.Top, vBounds.Bottom, spacing.Height, out t, out endTick, out i) ;
            tickStep = new Vector(-vth, 0) ;
            while (t <= endTick) {
                if (t > vBounds.Top)
                    AddTick(i, new Vector(vBounds.Right, t), tickStep, vRulerLabelPoints) ;
                t = spacing.Height * ++i ;
            }

            pen.Color = Color.Black ;
            using (Matrix m = matrix.GetMatrix()) {
                pen.Width = 0f ;
                graphics.Transform = m ;
                try {
                    graphics.DrawPath(pen, minorPath) ;
                    graphics.DrawPath(pen, majorPath) ;
                }
                finally {
                    graphics.ResetTransform() ;
                }
                
                // The labels are drawn with an identity transform at points converted to pixels,
                // so the text keeps its size whatever the zoom.
                StringFormat stringFormat = new StringFormat() ;
                stringFormat.LineAlignment = StringAlignment.Near ;
                stringFormat.Alignment = StringAlignment.Near ;

                Brush brush = Brushes.Black ;
                Font uiFont = parent.Font ;
                using (Font f = new Font(uiFont.FontFamily, uiFont.SizeInPoints * 0.8f)) {
                    // The labels are moved 20% of the font height along X, away from their major
                    // tick.
                    float hFixup = f.GetHeight() * 0.2f ;
                    for (i = 0 ; i < this.hRulerLabelPoints.Count ; i++) {
                        Vector p = matrix.TransformPoint(this.hRulerLabelPoints[i]) ;
                        p.X += hFixup ;
                        string text = this.hRulerLabelPoints[i].X.ToString("G6") ;
                        graphics.DrawString(text, f, brush, p, stringFormat) ;
                    }
                    // The clip limits vertical labels to the left ruler below the corner square,
                    // so rotated text cannot spill into the corner or the grid.
                    RectangleF vClip = new RectangleF(dcBounds.Left, dcBounds.Top + th, th + 1, dcBounds.Height - th + 1) ;
                    graphics.SetClip(vClip) ;
                    try {
                        for (i = 0 ; i < this.vRulerLabelPoints.Count ; i++) {
                            Vector p = matrix.TransformPoint(this.vRulerLabelPoints[i]) ;
                            string text = this.vRulerLabelPoints[i].Y.ToString("G6") ;
                            m.Reset() ;
                            // Each vertical label is rotated -90° about its own anchor point, so
                            // it runs along the left ruler.
                            m.RotateAt(-90f, p) ;
                            graphics.Transform = m ;
                            p.X += hFixup ;
                            graphics.DrawString(text, f, brush, p, stringFormat) ;
                        }
                    }
                    finally {
                        graphics.ResetClip() ;
                        graphics.ResetTransform() ;
                    }
                }
                stringFormat.Dispose() ;
            }

        }

        /// <summary>
        /// Truncates both ends toward zero, as the grid loops do. For bounds 15 to 47 with a space
        /// of 10, the start index is 1 and the ticks run from 10 to 40. Callers skip a start that
        /// lies before the bounds.
        /// </summary>
        private void ComputeTickRange(float boundsLeftOrTop, float boundsRightOrBottom, float space, 
            out float startTick, out float endTick, out int startIndex) {
            endTick = (float)(int)(boundsRightOrBottom / space) * space ;
            startIndex = (int)(boundsLeftOrTop / space) ;
            startTick = space * startIndex ;
        }

        /// <summary>
        /// Major ticks use the full length and record their outer end as a label point. C#
        /// remainders keep the sign of the dividend, hence Math.Abs: with a count of 10, index -5
        /// gives -5, whose absolute value equals 10/2, so it gets the 35% mid tick. Other minor
        /// ticks get 25%.
        /// </summary>
        private void AddTick(int index, Vector position, Vector tick, PointList rulerLabelPoints) {
            GraphicsPath p ;
            if ((index % this.minorLineCount) == 0) {
                p = this.majorPath ;
                rulerLabelPoints.Add(position + tick) ;
            }
            else {
                p = this.minorPath ;
                if (Math.Abs((index % this.minorLineCount)) == (this.minorLineCount / 2))
                    tick.Length *= 0.35 ;
                else
                    tick.Length *= 0.25 ;
            }
            // StartFigure keeps each tick a separate segment instead of joining it to the previous
            // one.
            p.StartFigure() ;
            p.AddLine(position, position + tick) ;
        }

        private void AddLine(bool skipMinor, int index, float x1, float y1, float x2, float y2) {
            GraphicsPath p;
            // Index 0 and every multiple of minorLineCount, negative ones included, are major.
            // Minor lines are dropped entirely when skipMinor is set.
            if ((index % this.minorLineCount) == 0)
                p = this.majorPath;
            else {
                if (skipMinor)
                    return ;
                p = this.minorPath;
            }

            p.StartFigure();
            p.AddLine(x1, y1, x2, y2);
        }

        /// <summary>
        /// Returns true only when a new bitmap was allocated. A zero width or height keeps the
        /// existing buffer and returns false.
        /// </summary>
        private bool SetMinimumBufferSize(Size value) {
            if (this.buffer != null && value.Width <= this.bufferSize.Width && value.Height <= this.bufferSize.Height)
                return false;
            if (value.Width == 0 || value.Height == 0)
                return false;
            if (this.buffer != null)
                this.buffer.Dispose();
            if (this.graphics != null)
                this.graphics.Dispose();
            // The premultiplied ARGB format suits repeated DrawImageUnscaled calls.
            this.buffer = new Bitmap(value.Width, value.Height, PixelFormat.Format32bppPArgb);
            this.graphics = Graphics.FromImage(this.buffer);
            this.graphics.PixelOffsetMode = PixelOffsetMode.Default;
            this.graphics.SmoothingMode = SmoothingMode.Default;
            this.graphics.CompositingQuality = CompositingQuality.Default;
            this.bufferSize = value;
            return true;
        }
    }
}

/*
 * Selection rectangle adornment, drawn in pixels with a translucent hatched outline over a faint
 * highlight fill. The pen and brush are static and shared by every instance.
 */
namespace TorraNor.Drawing.Design {
    using System.Drawing;
    using System.Drawing.Drawing2D;

    internal class Lasso : Adornment {
        
        private Rectangle dcBounds;

        private static Pen lassoPen = new Pen(new HatchBrush(HatchStyle.Percent50, Color.FromArgb(223,SystemColors.Highlight), Color.FromArgb(223, Color.White)));
        private static Brush lassoBrush = new SolidBrush(Color.FromArgb(13, SystemColors.Highlight));


        public Lasso(Rectangle r){
            dcBounds = r;
        }

        /// <summary>
        /// The rectangle is widened by half the pen width, rounded, plus one pixel, because
        /// DrawRectangle covers one pixel beyond the width and height. With a pen width of 1, w is
        /// 1.
        /// </summary>
        public override Rectangle PixelBounds {
            get {
                int w = (int)(lassoPen.Width / 2 + 0.5);
                return new Rectangle(dcBounds.X - w, dcBounds.Y - w, dcBounds.Width + 1 + w, dcBounds.Height + 1 + w);
            }
        }

        public override void  Draw(Graphics graphics){
            // The outline is drawn before the fill, so the translucent fill also tints the outline
            // pixels inside the rectangle.
            graphics.DrawRectangle(lassoPen, dcBounds);
            graphics.FillRectangle(lassoBrush, dcBounds);
        }
    }
}

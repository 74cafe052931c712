/*
 * Provides the designer's value editor for RenderStyle. It paints a small preview swatch with the
 * style applied and opens a shared RenderStyleForm dialog to edit the value.
 */
using System;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms.Design;

namespace TorraNor.Drawing.Styles.Design
{
	public class RenderStyleEditor : SubStyleEditor
	{
		/// <summary>
		/// Created on first edit and then reused by every later edit, so the form's state carries
		/// over between edits.
		/// </summary>
		static RenderStyleForm form;

		internal override object NullValueSubstitute
		{
			get {return RenderStyle.Empty;}
		}

		internal override void PaintValueCore(System.ComponentModel.ITypeDescriptorContext context, SubStyle value, Graphics graphics, Rectangle bounds)
		{
			RenderStyle style = (RenderStyle) value;
			DrawContext.DefaultRenderStyle.ModifyGraphics(graphics);
			style.ModifyGraphics(graphics);
			Pen p = new Pen(Color.FromArgb(255,0,0,255));
			// Moves the bounds in by 1 on the left and top and by 2 on the right and bottom. For
			// example, 20x16 at (0,0) becomes 17x13 at (1,1).
			bounds = new Rectangle(bounds.X+1, bounds.Y+1, bounds.Width-3, bounds.Height-3);
			graphics.DrawEllipse(p, bounds);
			p.Color = Color.FromArgb(128,255,0,0);
            p.Width = 4;
            // x and y are the centre; the lines below then cross the ellipse at the centre.
            int x = bounds.Left + (bounds.Right - bounds.Left)/2;
			int y = bounds.Top + (bounds.Bottom - bounds.Top)/2;
			graphics.DrawLine(p, bounds.Left, y, bounds.Right+1, y);
			p.Color = Color.FromArgb(128,0,255,0);
			graphics.DrawLine(p, x, bounds.Top, x, bounds.Bottom+1);
			p.Dispose();
		}

		internal override object EditValueCore(System.ComponentModel.ITypeDescriptorContext context, IServiceProvider provider, SubStyle value, out System.Windows.Forms.DialogResult result)
		{
			if (form == null)
			{
				form = new RenderStyleForm();
			}
			result = form.EditValue(provider, (RenderStyle)value);
			// NewValue is returned whatever the dialog result was; the caller uses result to
			// decide whether to keep it.
			return form.NewValue;
		}
    }
}

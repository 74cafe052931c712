/*
 * Draws a sample line for a pen style in a designer's value box and opens a dialog to edit the
 * style. The page-to-device scaling read from the root picture during painting is kept in a field
 * and reused when no picture is found.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;

namespace TorraNor.Drawing.Styles.Design {
	public class PenStyleEditor : BrushStyleParentEditor {
		/// <summary>
		/// Static, so one dialog is created on the first edit and shared by every instance of the
		/// editor.
		/// </summary>
		static PenStyleForm form;
		private Scaling pageToDevice = Scaling.Identity;
		internal override object NullValueSubstitute {
			get {
				return PenStyle.Empty;
			}
		}
		internal override void PaintValueCore(ITypeDescriptorContext context, SubStyle value, Graphics graphics, Rectangle bounds) {
			PenStyle penStyle = (PenStyle)value;
			Picture picture = this.GetRootPicture(context);
			if (picture != null) {
				this.pageToDevice = picture.GetPageToDeviceScaling();
			}
			// Properties left unset are filled from the default pen style before the pen is built.
			// Its width is then multiplied by the horizontal page-to-device factor so the sample
			// matches the drawing's scale.
			using (Pen pen = penStyle.Union(DrawContext.DefaultPenStyle)
					   .ToPen(bounds)) {
				pen.Width *= this.pageToDevice.X;
				// The line runs across the vertical middle of the box and ends one pixel inside
				// its right edge.
				graphics.DrawLine(pen, bounds.Left, bounds.Top + bounds.Height / 2,
					bounds.Right-1, bounds.Top + bounds.Height / 2);
			}
		}
		internal override object EditValueCore(ITypeDescriptorContext context, IServiceProvider provider, SubStyle value, out DialogResult result) {
			if (form == null)
				form = new PenStyleForm();
			result = form.EditValue(provider, this.GetRootPicture(provider), (PenStyle)value);
			// The dialog's NewValue is returned whatever the dialog result is; the caller gets
			// that result through the out parameter.
			return form.NewValue;
		}
	}
}

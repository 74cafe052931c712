using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TorraNor.Drawing.Styles.Design
{
	/// <summary>
	/// Paints a BrushStyle as a filled rectangle. Edits use a single BrushStyleForm that is created
	/// on first use and then kept in a static field for every later edit, and each edit returns a
	/// Clone of the form's NewValue.
	/// </summary>
	public class BrushStyleEditor : SubStyleEditor
	{
		static BrushStyleForm form;

		internal override object NullValueSubstitute
		{
			get {return new SolidBrushStyle(SolidBrushStyle.DefaultColor);}
		}

		internal override void PaintValueCore(ITypeDescriptorContext context, SubStyle value, Graphics graphics, Rectangle bounds)
		{
			using (Brush brush = ((BrushStyle) value).ToBrush(bounds))
			{
				graphics.FillRectangle(brush, bounds);
			}
		}

		internal override object EditValueCore(ITypeDescriptorContext context, IServiceProvider provider, SubStyle value, out DialogResult result)
		{
			if (form == null)
			{
				form = new BrushStyleForm();
			}
			result = form.EditValue(provider, (BrushStyle)value);
			// A copy is returned whatever result says; the caller decides from result whether to
			// use it.
			return (BrushStyle)form.NewValue.Clone();
		}
	}
}

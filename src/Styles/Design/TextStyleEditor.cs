/*
 * Design-time editor for TextStyle. It paints a preview "A" using the style merged over
 * DrawContext defaults, and edits the value in TextStyleForm.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.ComponentModel.Design;
using TorraNor.Drawing;

namespace TorraNor.Drawing.Styles.Design
{
	public class TextStyleEditor : BrushStyleParentEditor
	{
		internal override object NullValueSubstitute
		{
			get
			{
				// TextStyle.Empty stands in when the edited value is null.
				return TextStyle.Empty;
			}
		}

		internal override void PaintValueCore(ITypeDescriptorContext context,
			SubStyle value, Graphics graphics, Rectangle bounds)
		{
			// Union with the default text style fills in the unset fields, and the default render
			// settings are applied before the style's own graphics changes.
			TextStyle style = ((TextStyle)value).Union(DrawContext.DefaultTextStyle);
			DrawContext.DefaultRenderStyle.ModifyGraphics(graphics);
			style.ModifyGraphics(graphics);
			using (Font font = style.ToFont())
			{
				using (Brush brush = style.ToBrush(bounds))
				{
					style.DrawString(graphics, "A", font, brush, bounds);
				}
			}
		}

		internal override Object EditValueCore(ITypeDescriptorContext context,
			IServiceProvider provider, SubStyle value, out DialogResult result)
		{
			using (TextStyleForm form = new TextStyleForm())
			{
				// result reports the form's outcome, and NewValue is returned whatever that
				// outcome is.
				result = form.EditValue(provider, GetRootPicture(provider), 
					(TextStyle)value);
				return form.NewValue;
			}
		}

	}
}

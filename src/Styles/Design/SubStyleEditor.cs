namespace TorraNor.Drawing.Styles.Design
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Drawing.Design;
	using System.Drawing.Drawing2D;
	using System.Windows.Forms;
	using System.Windows.Forms.Design;

	/// <summary>
	/// Base UITypeEditor of SubStyle properties: edits the value in a modal dialog and
	/// paints a sample of it.
	/// </summary>
	public abstract class SubStyleEditor : UITypeEditor
	{
		/// <summary>
		/// The style painted when the property value is null.
		/// </summary>
		internal abstract object NullValueSubstitute { get; }

		/// <summary>
		/// Paints a sample of the (non-null) style into bounds.
		/// </summary>
		internal abstract void PaintValueCore(ITypeDescriptorContext context, SubStyle value, Graphics graphics, Rectangle bounds);

		/// <summary>
		/// Shows the dialog for value; returns the edited value and the dialog's result.
		/// </summary>
		internal abstract object EditValueCore(ITypeDescriptorContext context, IServiceProvider provider, SubStyle value, out DialogResult result);

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			// Without an editor service no dialog can be shown, so the value is returned
			// unchanged.
			if (provider == null || provider.GetService(typeof(IWindowsFormsEditorService)) == null)
				return value;

			DialogResult result;
			// A value that is not a SubStyle is passed on as null.
			object newValue = EditValueCore(context, provider, value as SubStyle, out result);
			// Any result but OK keeps the original object, so the grid sees no change.
			if (result == DialogResult.OK)
				return newValue;
			return value;
		}

		public override bool GetPaintValueSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override void PaintValue(PaintValueEventArgs e)
		{
			SubStyle style = e.Value as SubStyle;
			if (style == null)
				style = NullValueSubstitute as SubStyle;
			if (style == null)
				return;

			// PaintValueCore may change the rendering settings of the grid's Graphics.
			GraphicsState state = e.Graphics.Save();
			try
			{
				PaintValueCore(e.Context, style, e.Graphics, e.Bounds);
			}
			finally
			{
				e.Graphics.Restore(state);
			}
		}
	}
}

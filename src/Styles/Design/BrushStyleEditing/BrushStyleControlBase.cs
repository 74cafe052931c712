/*
 * Base for brush-style editor panels inside a BrushStyleForm: subclasses override NewValue to
 * produce the edited style, whose brush is the default sample. firstLoad stays true until the
 * first UpdateControls call.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace TorraNor.Drawing.Styles.Design.BrushStyleEditing
{
	internal class BrushStyleControlBase : System.Windows.Forms.UserControl
	{
		protected System.Windows.Forms.ErrorProvider errorProvider;
		protected bool firstLoad;

		public BrushStyleControlBase()
		{
			this.firstLoad = true;
		}

		protected BrushStyleForm BrushStyleForm
		{
			get { return (BrushStyleForm)ParentForm; }
		}

		protected internal virtual BrushStyle NewValue
		{
			// Subclasses must override this, since GetSampleBrush calls ToBrush on it.
			get { return null; }
			set { }
		}

		public ErrorProvider ErrorProvider
		{
			set { errorProvider = value; }
		}

		public virtual void InitializeToolTip(ToolTip toolTip)
		{
		}

		public virtual void UpdateControls()
		{
			this.firstLoad = false;
		}

		protected internal virtual void ClearErrors()
		{
		}

		internal virtual Brush GetSampleBrush(Rectangle r)
		{
			return NewValue.ToBrush();
		}
	}
}

using System;
using System.Drawing;
using System.Windows.Forms;

namespace TorraNor.Drawing.Styles.Design.BrushStyleEditing
{
	/// <summary>
	/// Base of one row of a ListEditorForm. Tells the form when the row is selected
	/// (gets the focus) and, through Changed(), when its value changes.
	/// </summary>
	internal class ListItemControl : System.Windows.Forms.UserControl
	{
		protected System.Windows.Forms.ToolTip toolTip;
		private System.ComponentModel.IContainer components;

		public ListItemControl()
		{
			this.components = new System.ComponentModel.Container();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.Size = new System.Drawing.Size(456, 48);
		}

		/// <summary>
		/// The editor form that holds this row, or null.
		/// </summary>
		private ListEditorForm Editor
		{
			// Null until the row is placed in a form, so notifications before that are dropped.
			get { return FindForm() as ListEditorForm; }
		}

		/// <summary>
		/// Call when the value of the row has changed.
		/// </summary>
		protected void Changed()
		{
			ListEditorForm editor = Editor;
			if (editor != null)
				editor.ItemChanged(this);
		}

		protected override void OnEnter(EventArgs e)
		{
			// Enter also fires when the focus goes to a child control, so working in any part of
			// the row selects it.
			base.OnEnter(e);
			ListEditorForm editor = Editor;
			if (editor != null)
				editor.SelectionChanged(this);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			// Focuses the row on a click on its background, which raises Enter and so selects it.
			Focus();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}

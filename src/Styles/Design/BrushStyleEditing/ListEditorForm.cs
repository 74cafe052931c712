using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace TorraNor.Drawing.Styles.Design.BrushStyleEditing
{
	/// <summary>
	/// Modal editor for a list of items, one ListItemControl per item, stacked in a panel
	/// (the first item at the top), with New, Delete, Reset, OK and Cancel buttons.
	/// </summary>
	/// <remarks>
	/// PopulatePanel fills the panel by name from ItemClassName, e.g. "BlendFactor":
	/// the form's array property "BlendFactors" gives the items, each item is shown in
	/// a new "BlendFactorControl" (same namespace as the form) through its property
	/// "BlendFactor". The panel holds the rows in reverse order: Panel.Controls[0] is the
	/// last item.
	/// </remarks>
	internal class ListEditorForm : System.Windows.Forms.Form
	{
		protected System.Windows.Forms.Panel panel;
		protected System.Windows.Forms.ToolTip toolTip;
		protected System.Windows.Forms.Button okButton;
		protected System.Windows.Forms.Button cancelButton;
		protected System.Windows.Forms.Button newButton;
		protected System.Windows.Forms.Button deleteButton;
		protected System.Windows.Forms.Button resetButton;
		private System.ComponentModel.IContainer components;

		private Control selected;
		private bool populating;

		public ListEditorForm()
		{
			InitializeComponent();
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

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.panel = new System.Windows.Forms.Panel();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.newButton = new System.Windows.Forms.Button();
			this.deleteButton = new System.Windows.Forms.Button();
			this.resetButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			//
			// panel
			//
			this.panel.AutoScroll = true;
			this.panel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panel.Location = new System.Drawing.Point(16, 40);
			this.panel.Name = "panel";
			this.panel.Size = new System.Drawing.Size(472, 352);
			this.panel.TabIndex = 2;
			//
			// newButton
			//
			this.newButton.Location = new System.Drawing.Point(504, 40);
			this.newButton.Name = "newButton";
			this.newButton.Size = new System.Drawing.Size(104, 24);
			this.newButton.TabIndex = 3;
			this.newButton.Text = "&New";
			this.toolTip.SetToolTip(this.newButton, "Add a new item after the selected item");
			this.newButton.Click += new System.EventHandler(this.newButton_Click);
			//
			// deleteButton
			//
			this.deleteButton.Location = new System.Drawing.Point(504, 72);
			this.deleteButton.Name = "deleteButton";
			this.deleteButton.Size = new System.Drawing.Size(104, 24);
			this.deleteButton.TabIndex = 4;
			this.deleteButton.Text = "&Delete";
			this.toolTip.SetToolTip(this.deleteButton, "Delete the selected item");
			this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
			//
			// okButton
			//
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(368, 456);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 7;
			this.okButton.Text = "OK";
			//
			// cancelButton
			//
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(448, 456);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 8;
			this.cancelButton.Text = "Cancel";
			//
			// resetButton
			//
			this.resetButton.Location = new System.Drawing.Point(528, 456);
			this.resetButton.Name = "resetButton";
			this.resetButton.Size = new System.Drawing.Size(75, 23);
			this.resetButton.TabIndex = 9;
			this.resetButton.Text = "Reset";
			this.toolTip.SetToolTip(this.resetButton, "Reset the list to its default state");
			this.resetButton.Click += new System.EventHandler(this.resetButton_Click);
			//
			// ListEditorForm
			//
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(618, 489);
			this.Controls.Add(this.panel);
			this.Controls.Add(this.newButton);
			this.Controls.Add(this.deleteButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.resetButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ListEditorForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Edit List";
			this.ResumeLayout(false);
		}

		#region Properties

		protected Panel Panel
		{
			get { return panel; }
		}

		protected Button DeleteButton
		{
			get { return deleteButton; }
		}

		protected int ItemCount
		{
			get { return panel.Controls.Count; }
		}

		/// <summary>
		/// The row that last had the focus, or null.
		/// </summary>
		protected Control SelectedItem
		{
			get
			{
				// The stored row may have been removed from the panel or disposed by Delete or
				// PopulatePanel, so it counts only while it is still a live child of the panel.
				if (selected == null || selected.IsDisposed || !panel.Controls.Contains(selected))
					return null;
				return selected;
			}
		}

		/// <summary>
		/// The index of the selected row in Panel.Controls, or -1.
		/// </summary>
		protected int SelectedIndex
		{
			get
			{
				Control item = SelectedItem;
				return item == null ? -1 : panel.Controls.IndexOf(item);
			}
		}

		/// <summary>
		/// The item class name; PopulatePanel finds the items, their control type and
		/// the control's value property from it (see the class remarks).
		/// </summary>
		protected virtual string ItemClassName
		{
			get { return "Item"; }
		}

		/// <summary>
		/// Reads false while PopulatePanel runs, so that the item-array properties of the
		/// derived forms, which read the panel only when the form is visible, hand back
		/// their stored array instead.
		/// </summary>
		protected new bool Visible
		{
			get { return base.Visible && !populating; }
			set { base.Visible = value; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Adds a row to the panel at the given index of Panel.Controls (0 = bottom row).
		/// </summary>
		protected void AddListItem(Control item, int index)
		{
			// Docked rows stack by child index: the highest index docks first and sits at the top,
			// so index 0 is the bottom row.
			item.Dock = DockStyle.Top;
			panel.Controls.Add(item);
			int count = panel.Controls.Count;
			if (index > count - 1)
				index = count - 1;
			if (index < 0)
				index = 0;
			panel.Controls.SetChildIndex(item, index);
			// Tab order runs from top to bottom. With 3 rows, Controls[2] gets TabIndex 0 and
			// Controls[0] gets 2.
			for (int i = 0; i < count; i++)
				panel.Controls[i].TabIndex = count - 1 - i;
		}

		/// <summary>
		/// Replaces the rows by one row per item of the form's item array, and selects the first.
		/// </summary>
		protected void PopulatePanel()
		{
			// Set before ReadItems, so the items come from the stored array and not from the rows
			// about to be disposed.
			populating = true;
			panel.SuspendLayout();
			try
			{
				Array items = ReadItems();
				while (panel.Controls.Count > 0)
				{
					Control old = panel.Controls[0];
					panel.Controls.RemoveAt(0);
					old.Dispose();
				}
				selected = null;
				if (items != null && items.Length > 0)
				{
					Type controlType = ItemControlType;
					PropertyInfo valueProperty = controlType == null ? null : controlType.GetProperty(ItemClassName);
					// Only checked when there are items; an empty or missing array just leaves the
					// panel empty.
					if (valueProperty == null)
						throw new InvalidOperationException("No " + ItemClassName + "Control with a " + ItemClassName + " property.");
					foreach (object value in items)
					{
						Control item = (Control)Activator.CreateInstance(controlType);
						valueProperty.SetValue(item, value, null);
						// Index 0 is the bottom, so each item goes below the one before it and the
						// first item stays at the top.
						AddListItem(item, 0);
					}
				}
			}
			finally
			{
				panel.ResumeLayout();
				populating = false;
			}
			// Runs after the flag is cleared. TopItem is null for an empty list, which disables
			// Delete.
			SelectionChanged(TopItem);
		}

		/// <summary>
		/// Called when a row gets the focus (c may be null when nothing is selected).
		/// </summary>
		protected internal virtual void SelectionChanged(ListItemControl c)
		{
			Control old = SelectedItem;
			if (old != null && old != c)
				old.ResetBackColor();
			selected = c;
			if (c != null)
				c.BackColor = SystemColors.ControlDark;
			deleteButton.Enabled = (c != null);
		}

		/// <summary>
		/// Called when the value of a row changes, or rows are added or removed (c is null then).
		/// </summary>
		protected internal virtual void ItemChanged(ListItemControl c)
		{
			if (c != null)
			{
				if (SelectedItem != c)
					SelectionChanged(c);
			}
			else if (SelectedItem == null && ItemCount > 0)
			{
				// the selected row was removed and no other row took the focus
				SelectionChanged(TopItem);
			}
		}

		/// <summary>
		/// Adds a row after the selected one.
		/// </summary>
		protected virtual void AddButtonClick()
		{
			Type controlType = ItemControlType;
			if (controlType == null)
				return;
			Control item = (Control)Activator.CreateInstance(controlType);
			// Inserting at the selected index moves the selected row up one place, so the new row
			// lands just below it. With no selection (-1), it goes to the bottom.
			AddListItem(item, Math.Max(SelectedIndex, 0));
			item.Focus();
			// Focus selects the row through OnEnter when it can; ItemChanged selects it anyway if
			// it did not.
			ItemChanged(item as ListItemControl);
		}

		/// <summary>
		/// Removes the selected row.
		/// </summary>
		protected virtual void RemoveButtonClick()
		{
			Control item = SelectedItem;
			if (item == null)
				return;
			// Read before Remove, because once the row leaves the panel SelectedIndex is -1.
			int index = SelectedIndex;
			panel.Controls.Remove(item);
			item.Dispose();
			// The row above the deleted one has moved down into its index. Deleting the top row
			// falls back to the new top: with 3 rows, deleting index 2 gives index 1.
			if (index >= ItemCount)
				index = ItemCount - 1;
			if (index >= 0)
				panel.Controls[index].Focus();
			else
				SelectionChanged(null);
			ItemChanged(null);
		}

		/// <summary>
		/// Refills the rows from the form's item array.
		/// </summary>
		protected virtual void ResetButtonClick()
		{
			PopulatePanel();
			ItemChanged(null);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			PopulatePanel();
			ItemChanged(null);
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// Base runs first, so a handler that cancels the close is seen before the rows are
			// read.
			base.OnFormClosing(e);
			// let the derived form store the final rows while the panel is still readable
			if (!e.Cancel && DialogResult == DialogResult.OK)
				ReadItems();
		}

		private Type ItemControlType
		{
			get { return GetType().Assembly.GetType(GetType().Namespace + "." + ItemClassName + "Control"); }
		}

		private ListItemControl TopItem
		{
			get
			{
				if (panel.Controls.Count == 0)
					return null;
				return panel.Controls[panel.Controls.Count - 1] as ListItemControl;
			}
		}

		private Array ReadItems()
		{
			PropertyInfo itemsProperty = GetType().GetProperty(ItemClassName + "s",
				BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (itemsProperty == null || !itemsProperty.CanRead)
				return null;
			return itemsProperty.GetValue(this, null) as Array;
		}

		private void newButton_Click(object sender, EventArgs e)
		{
			AddButtonClick();
		}

		private void deleteButton_Click(object sender, EventArgs e)
		{
			RemoveButtonClick();
		}

		private void resetButton_Click(object sender, EventArgs e)
		{
			ResetButtonClick();
		}

		#endregion
	}
}

/*
 * Keeps a color in selectedColor and a set/not-set flag in colorSelected, and paints both inside
 * the button as a swatch followed by text. A click and the "Choose Color..." item both go through
 * ChooseColor, which shows a ColorDialog; the second menu item clears the flag. The swatch, the
 * text and the menu check mark all read the ColorSelected property, not the field.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace TorraNor.Drawing.Styles.Design.ColorEditing
{
	/// <summary>
	/// A button that shows a colour and lets the user pick another one with a ColorDialog.
	/// When AllowNotSet is true, its context menu also offers "(not set)".
	/// SelectedColorChanged is raised only when the user makes a choice, not when the
	/// properties are set in code.
	/// </summary>
	[DefaultEvent("SelectedColorChanged")]
	internal class ColorButton : System.Windows.Forms.Button
	{
		/// <summary>
		/// Custom colors of the dialog. They are shared by every ColorButton and kept even when the
		/// dialog is cancelled.
		/// </summary>
		private static int[] customColors;

		private Color selectedColor;
		private bool colorSelected;
		private bool allowNotSet;
		private ContextMenuStrip menu;
		private ToolStripMenuItem chooseItem;
		private ToolStripMenuItem notSetItem;

		/// <summary>
		/// Raised when the user picks a colour or chooses "(not set)".
		/// </summary>
		[Category("Action")]
		public event EventHandler SelectedColorChanged;

		public ColorButton()
		{
			this.selectedColor = Color.Empty;
			this.colorSelected = false;
			this.allowNotSet = true;

			this.menu = new ContextMenuStrip();
			this.chooseItem = new ToolStripMenuItem("Choose Color...");
			this.chooseItem.Click += new EventHandler(this.chooseItem_Click);
			this.notSetItem = new ToolStripMenuItem(TorraNor.Drawing.Design.Strings.DefaultString);
			this.notSetItem.Click += new EventHandler(this.notSetItem_Click);
			this.menu.Items.AddRange(new ToolStripItem[] { this.chooseItem, this.notSetItem });
			this.menu.Opening += new CancelEventHandler(this.menu_Opening);
			this.ContextMenuStrip = this.menu;
		}

		/// <summary>
		/// The colour shown; also the starting colour of the dialog when no colour is selected.
		/// </summary>
		[Category("Appearance")]
		public Color SelectedColor
		{
			get { return selectedColor; }
			set
			{
				if (selectedColor == value)
					return;
				selectedColor = value;
				Invalidate();
			}
		}

		/// <summary>
		/// False when the button shows "(not set)". Always true when AllowNotSet is false.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool ColorSelected
		{
			// With allowNotSet false the stored flag is ignored, so a button that never had a
			// color chosen still reports true.
			get { return colorSelected || !allowNotSet; }
			set
			{
				if (colorSelected == value)
					return;
				colorSelected = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Whether the user may choose "(not set)".
		/// </summary>
		[DefaultValue(true)]
		[Category("Behavior")]
		public bool AllowNotSet
		{
			get { return allowNotSet; }
			set
			{
				if (allowNotSet == value)
					return;
				allowNotSet = value;
				Invalidate();
			}
		}

		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			ChooseColor();
		}

		protected override void OnPaint(PaintEventArgs pevent)
		{
			base.OnPaint(pevent);

			Graphics g = pevent.Graphics;
			Rectangle client = ClientRectangle;
			// For a client area 152 wide and 23 high, swatchHeight is 15 and the swatch is min(30,
			// 76) = 30 wide, placed at (4, 4). The text then starts at x = 38.
			int pad = 4;
			int swatchHeight = client.Height - 2 * pad;
			if (swatchHeight <= 0)
				return;
			Rectangle swatch = new Rectangle(client.X + pad, client.Y + pad,
				Math.Min(swatchHeight * 2, client.Width / 2), swatchHeight);

			Color frameColor = Enabled ? SystemColors.ControlText : SystemColors.GrayText;
			if (ColorSelected)
			{
				// The swatch ignores the color's alpha and is drawn opaque; a disabled button
				// shows a plain control-colored swatch.
				Color fill = Enabled ? Color.FromArgb(255, selectedColor) : SystemColors.Control;
				using (Brush brush = new SolidBrush(fill))
				{
					g.FillRectangle(brush, swatch);
				}
			}
			else
			{
				using (Pen pen = new Pen(frameColor))
				{
					// A color that is not set is drawn as an empty swatch crossed by one diagonal,
					// from bottom left to top right.
					g.DrawLine(pen, swatch.Left, swatch.Bottom - 1, swatch.Right - 1, swatch.Top);
				}
			}
			using (Pen pen = new Pen(frameColor))
			{
				g.DrawRectangle(pen, swatch.X, swatch.Y, swatch.Width - 1, swatch.Height - 1);
			}

			Rectangle textBounds = Rectangle.FromLTRB(swatch.Right + pad, client.Top, client.Right - pad, client.Bottom);
			TextRenderer.DrawText(g, ColorText, Font, textBounds, Enabled ? ForeColor : SystemColors.GrayText,
				TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine |
				TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && menu != null)
			{
				menu.Dispose();
				menu = null;
			}
			base.Dispose(disposing);
		}

		private string ColorText
		{
			get
			{
				if (!ColorSelected)
					return TorraNor.Drawing.Design.Strings.DefaultString;
				if (selectedColor.IsNamedColor)
					return selectedColor.Name;
				// A color with no name shows its RGB parts, for example "255, 128, 0"; alpha is
				// not shown.
				return string.Format("{0}, {1}, {2}", selectedColor.R, selectedColor.G, selectedColor.B);
			}
		}

		private void ChooseColor()
		{
			using (ColorDialog dialog = new ColorDialog())
			{
				dialog.AnyColor = true;
				dialog.FullOpen = true;
				// An empty color starts the dialog at black; any other color starts at its opaque
				// version.
				dialog.Color = selectedColor.IsEmpty ? Color.Black : Color.FromArgb(255, selectedColor);
				if (customColors != null)
					dialog.CustomColors = customColors;
				DialogResult result = dialog.ShowDialog(FindForm());
				// The custom colors are read back before the result is checked, so edits to them
				// survive a cancel.
				customColors = dialog.CustomColors;
				if (result != DialogResult.OK)
					return;
				// The fields are set directly instead of through the setters, followed by one
				// Invalidate and one event.
				selectedColor = dialog.Color;
				colorSelected = true;
			}
			Invalidate();
			OnSelectedColorChanged(EventArgs.Empty);
		}

		protected virtual void OnSelectedColorChanged(EventArgs e)
		{
			if (SelectedColorChanged != null)
				SelectedColorChanged(this, e);
		}

		private void menu_Opening(object sender, CancelEventArgs e)
		{
			notSetItem.Visible = allowNotSet;
			// The item is hidden when not allowed, and checked while no color is selected.
			notSetItem.Checked = !ColorSelected;
		}

		private void chooseItem_Click(object sender, EventArgs e)
		{
			ChooseColor();
		}

		private void notSetItem_Click(object sender, EventArgs e)
		{
			// Nothing happens, and no event is raised, when the choice is not allowed or the
			// button already shows "(not set)".
			if (!allowNotSet || !colorSelected)
				return;
			colorSelected = false;
			Invalidate();
			OnSelectedColorChanged(EventArgs.Empty);
		}
	}
}

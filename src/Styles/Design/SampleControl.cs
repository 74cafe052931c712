/*
 * A preview surface that double-buffers its painting. Each paint fills a cached bitmap with a
 * background (grey when disabled, white or half white and half black otherwise), optionally sets
 * anti-aliasing, and lets Paint subscribers draw into the bitmap. It then draws a border and
 * copies the bitmap to the screen. A context-menu item toggles anti-aliasing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.ComponentModel;

namespace TorraNor.Drawing.Styles.Design
{
	internal class SampleControl : UserControl
	{
		bool halfBlack = false;

		private ContextMenu contextMenu;
		private MenuItem menuItemAntiAlias;

		/// <summary>
		/// Reused across paints and recreated only when the control's size changes.
		/// </summary>
		private Bitmap buffer;

		public SampleControl()
		{
			InitializeComponent();
			// Opaque and AllPaintingInWmPaint skip background erasing, because OnPaint covers the
			// whole area from the buffer.
			this.SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint, true);
		}

		[DefaultValue(false)]
		public bool HalfBlack
		{
			get {return halfBlack;}
			set {halfBlack = value;}
		}

		[DefaultValue(true)]
		public bool AntiAlias
		{
			// The anti-alias flag has no field of its own; the menu item's Checked state holds it.
			get {return menuItemAntiAlias.Checked;}
			set {menuItemAntiAlias.Checked = value;}
		}

		[DefaultValue(true)]
		public bool ShowContextMenu
		{
			get {return ContextMenu != null;}
			// Hiding swaps in null but keeps the menu, so turning it back on restores the same
			// menu item.
			set {ContextMenu = value ? contextMenu : null;}
		}

		private void InitializeComponent()
		{
			this.contextMenu = new System.Windows.Forms.ContextMenu();
			this.menuItemAntiAlias = new System.Windows.Forms.MenuItem();
			// 
			// contextMenu
			// 
			this.contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						this.menuItemAntiAlias});
			// 
			// menuItemAntiAlias
			// 
			this.menuItemAntiAlias.Checked = true;
			this.menuItemAntiAlias.Index = 0;
			this.menuItemAntiAlias.Text = "Anti-alias";
			this.menuItemAntiAlias.Click += new System.EventHandler(this.menuItemAntiAlias_Click);
			// 
			// SampleControl
			// 
			this.ContextMenu = this.contextMenu;
			this.Name = "SampleControl";
			this.Size = new System.Drawing.Size(150, 25);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if (buffer == null || buffer.Size != this.Size)
			{
				if (buffer != null)
				{
					buffer.Dispose();
				}
				buffer = new Bitmap(Size.Width, Size.Height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
			}

			try
			{
				using(Graphics gr = Graphics.FromImage(buffer))
				{
					Pen p;
					if (!Enabled)
					{
						gr.FillRectangle(SystemBrushes.Control, 1, 1, Size.Width-1, Size.Height-1);
						p = SystemPens.GrayText;
					}
					else
					{
						if (halfBlack)
						{
							gr.FillRectangle(Brushes.White, 0, 0, Size.Width/2, Size.Height-1);
							gr.FillRectangle(Brushes.Black, Size.Width/2, 0, Size.Width/2, Size.Height-1);
						}
						else
						{
							gr.FillRectangle(Brushes.White, 0, 0, Size.Width-1, Size.Height-1);
						}
						p = SystemPens.ControlText;
					}
					// Set before Paint handlers run, so these become their starting quality;
					// handlers may override them.
					if (menuItemAntiAlias.Checked)
					{
						gr.CompositingQuality = CompositingQuality.GammaCorrected;
						gr.SmoothingMode = SmoothingMode.AntiAlias;
					}

                    // Raises Paint with the buffer's Graphics, so subscribers draw into the bitmap
                    // rather than onto the screen.
                    base.OnPaint(new PaintEventArgs(gr, e.ClipRectangle));

					// Quality modes are reset so the border below is drawn crisp, whatever the
					// handlers set.
					gr.CompositingQuality = CompositingQuality.Default;
					gr.SmoothingMode = SmoothingMode.None;
					gr.PixelOffsetMode = PixelOffsetMode.Default;

					gr.DrawRectangle(p, 0, 0, Size.Width-1, Size.Height-1);

					e.Graphics.DrawImageUnscaled(buffer, 0, 0);
				}
			}
			catch
			{
			}
		}

		private void menuItemAntiAlias_Click(object sender, EventArgs e)
		{
			menuItemAntiAlias.Checked = !menuItemAntiAlias.Checked;
			Invalidate();
		}
	}
}

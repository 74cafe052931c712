/*
 * Dialog that edits a BrushStyle through four tab pages, each hosting a
 * BrushStyleControlBase-derived editor for one brush kind. The editor on the selected tab owns the
 * value exposed as NewValue. EditValue either loads a clone of the old value into the page
 * matching its type or resets every page, then builds tooltips and shows the form through
 * EditorService. Loading, tab changes and resets all go through UpdateControls, which the
 * updatingControls flag keeps from re-entering, and the sample control repaints from the selected
 * editor's brush.
 */
namespace TorraNor.Drawing.Styles.Design
{
	using System;
	using System.Drawing;
	using System.Drawing.Design;
	using System.Drawing.Drawing2D;
	using System.Drawing.Text;
	using System.ComponentModel;
	using System.Windows.Forms;

	using TorraNor.Drawing.Styles.Design.BrushStyleEditing;

	internal class BrushStyleForm : SubStyleForm
	{
		/// <summary>
		/// True while controls are being refreshed; UpdateControls returns at once while it is set,
		/// so changes raised by the refresh itself don't start another one.
		/// </summary>
		private bool updatingControls;
		/// <summary>
		/// Opacity of the value last refreshed, written into the newly selected page's value on a
		/// tab change so opacity carries across brush kinds.
		/// </summary>
		private float opacity;
		private System.Windows.Forms.Button resetButton;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.ErrorProvider errorProvider;
		private System.Windows.Forms.Label sampleLabel;
		private SampleControl sampleControl;
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TabPage solidPage;
		private SolidBrushStyleControl solidBrushStyleControl;
		private System.Windows.Forms.TabPage texturePage;
		private TextureBrushStyleControl textureBrushStyleControl;
		private System.Windows.Forms.TabPage hatchPage;
		private HatchBrushStyleControl hatchBrushStyleControl;
		private System.Windows.Forms.TabPage linearGradientPage;
		private LinearGradientBrushStyleControl linearGradientBrushStyleControl;

		public BrushStyleForm()
		{
			InitializeComponent();

			updatingControls = false;
			opacity = 1.0f;

			solidBrushStyleControl.ErrorProvider = errorProvider;
			textureBrushStyleControl.ErrorProvider = errorProvider;
			hatchBrushStyleControl.ErrorProvider = errorProvider;
			linearGradientBrushStyleControl.ErrorProvider = errorProvider;
		}

		#region InitializeComponent and Dispose

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.resetButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.sampleControl = new SampleControl();
			this.errorProvider = new System.Windows.Forms.ErrorProvider();
			this.sampleLabel = new System.Windows.Forms.Label();
			this.tabControl = new System.Windows.Forms.TabControl();
			this.solidPage = new System.Windows.Forms.TabPage();
			this.solidBrushStyleControl = new SolidBrushStyleControl();
			this.texturePage = new System.Windows.Forms.TabPage();
			this.textureBrushStyleControl = new TextureBrushStyleControl();
			this.hatchPage = new System.Windows.Forms.TabPage();
			this.hatchBrushStyleControl = new HatchBrushStyleControl();
			this.linearGradientPage = new System.Windows.Forms.TabPage();
			this.linearGradientBrushStyleControl = new LinearGradientBrushStyleControl();
			this.tabControl.SuspendLayout();
			this.solidPage.SuspendLayout();
			this.texturePage.SuspendLayout();
			this.hatchPage.SuspendLayout();
			this.linearGradientPage.SuspendLayout();
			this.SuspendLayout();
			// 
			// resetButton
			// 
			this.resetButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.resetButton.Location = new System.Drawing.Point(626, 576);
			this.resetButton.Name = "resetButton";
			this.resetButton.TabIndex = 5;
			this.resetButton.Text = "Reset";
			this.resetButton.Click += new System.EventHandler(this.resetButton_Click);
			// 
			// okButton
			// 
			this.okButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(466, 576);
			this.okButton.Name = "okButton";
			this.okButton.TabIndex = 3;
			this.okButton.Text = "OK";
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(546, 576);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.TabIndex = 4;
			this.cancelButton.Text = "Cancel";
			// 
			// sampleControl
			// 
			this.sampleControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.sampleControl.HalfBlack = true;
			this.sampleControl.Location = new System.Drawing.Point(80, 496);
			this.sampleControl.Name = "sampleControl";
			this.sampleControl.ShowContextMenu = false;
			this.sampleControl.Size = new System.Drawing.Size(616, 64);
			this.sampleControl.TabIndex = 2;
			this.sampleControl.Paint += new System.Windows.Forms.PaintEventHandler(this.sampleControl_Paint);
			// 
			// errorProvider
			// 
			this.errorProvider.ContainerControl = this;
			this.errorProvider.DataMember = "";
			// 
			// sampleLabel
			// 
			this.sampleLabel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.sampleLabel.Location = new System.Drawing.Point(16, 520);
			this.sampleLabel.Name = "sampleLabel";
			this.sampleLabel.Size = new System.Drawing.Size(64, 23);
			this.sampleLabel.TabIndex = 1;
			this.sampleLabel.Text = "Samples:";
			// 
			// tabControl
			// 
			this.tabControl.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.tabControl.Controls.Add(this.solidPage);
			this.tabControl.Controls.Add(this.texturePage);
			this.tabControl.Controls.Add(this.hatchPage);
			this.tabControl.Controls.Add(this.linearGradientPage);
			this.tabControl.Location = new System.Drawing.Point(16, 16);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(682, 464);
			this.tabControl.TabIndex = 0;
			this.tabControl.SelectedIndexChanged += new System.EventHandler(this.tabControl_SelectedIndexChanged);
			// 
			// solidPage
			// 
			this.solidPage.Controls.Add(this.solidBrushStyleControl);
			this.solidPage.Location = new System.Drawing.Point(4, 25);
			this.solidPage.Name = "solidPage";
			this.solidPage.Size = new System.Drawing.Size(674, 435);
			this.solidPage.TabIndex = 0;
			this.solidPage.Text = "Solid";
			// 
			// solidBrushStyleControl
			// 
			this.solidBrushStyleControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.solidBrushStyleControl.Location = new System.Drawing.Point(0, 0);
			this.solidBrushStyleControl.Name = "solidBrushStyleControl";
			this.solidBrushStyleControl.Size = new System.Drawing.Size(674, 435);
			this.solidBrushStyleControl.TabIndex = 0;
			// 
			// texturePage
			// 
			this.texturePage.Controls.Add(this.textureBrushStyleControl);
			this.texturePage.Location = new System.Drawing.Point(4, 25);
			this.texturePage.Name = "texturePage";
			this.texturePage.Size = new System.Drawing.Size(674, 435);
			this.texturePage.TabIndex = 1;
			this.texturePage.Text = "Texture";
			// 
			// textureBrushStyleControl
			// 
			this.textureBrushStyleControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textureBrushStyleControl.Location = new System.Drawing.Point(0, 0);
			this.textureBrushStyleControl.Name = "textureBrushStyleControl";
			this.textureBrushStyleControl.Size = new System.Drawing.Size(674, 435);
			this.textureBrushStyleControl.TabIndex = 0;
			// 
			// hatchPage
			// 
			this.hatchPage.Controls.Add(this.hatchBrushStyleControl);
			this.hatchPage.Location = new System.Drawing.Point(4, 25);
			this.hatchPage.Name = "hatchPage";
			this.hatchPage.Size = new System.Drawing.Size(674, 435);
			this.hatchPage.TabIndex = 2;
			this.hatchPage.Text = "Hatch";
			// 
			// hatchBrushStyleControl
			// 
			this.hatchBrushStyleControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.hatchBrushStyleControl.Location = new System.Drawing.Point(0, 0);
			this.hatchBrushStyleControl.Name = "hatchBrushStyleControl";
			this.hatchBrushStyleControl.Size = new System.Drawing.Size(674, 435);
			this.hatchBrushStyleControl.TabIndex = 0;
			// 
			// linearGradientPage
			// 
			this.linearGradientPage.Controls.Add(this.linearGradientBrushStyleControl);
			this.linearGradientPage.Location = new System.Drawing.Point(4, 25);
			this.linearGradientPage.Name = "linearGradientPage";
			this.linearGradientPage.Size = new System.Drawing.Size(674, 435);
			this.linearGradientPage.TabIndex = 3;
			this.linearGradientPage.Text = "Linear Gradient";
			// 
			// linearGradientBrushStyleControl
			// 
			this.linearGradientBrushStyleControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.linearGradientBrushStyleControl.Location = new System.Drawing.Point(0, 0);
			this.linearGradientBrushStyleControl.Name = "linearGradientBrushStyleControl";
			this.linearGradientBrushStyleControl.Size = new System.Drawing.Size(674, 435);
			this.linearGradientBrushStyleControl.TabIndex = 0;
			// 
			// BrushStyleForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(714, 609);
			this.Controls.Add(this.tabControl);
			this.Controls.Add(this.resetButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.sampleControl);
			this.Controls.Add(this.sampleLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "BrushStyleForm";
			this.ShowInTaskbar = false;
			this.Text = "BrushStyle Properties";
			this.tabControl.ResumeLayout(false);
			this.solidPage.ResumeLayout(false);
			this.texturePage.ResumeLayout(false);
			this.hatchPage.ResumeLayout(false);
			this.linearGradientPage.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		#region Properties

		/// <summary>
		/// Reads from the selected tab's editor, so switching tabs changes which value is returned.
		/// </summary>
		public BrushStyle NewValue
		{
			get { return CurrentControl.NewValue; }
		}

		public Color DefaultColor
		{
			get { return solidBrushStyleControl.DefaultColor; }
			set { solidBrushStyleControl.DefaultColor = value; }
		}

		internal bool UpdatingControls
		{
			get { return updatingControls; }
		}

		#endregion

		/// <summary>
		/// Takes the first child of the selected tab; the cast yields null if that child isn't a
		/// BrushStyleControlBase.
		/// </summary>
		private BrushStyleControlBase CurrentControl
		{
			get
			{
				return tabControl.SelectedTab.Controls[0] as BrushStyleControlBase;
			}
		}

		#region Public methods
		public DialogResult EditValue(IServiceProvider provider, BrushStyle oldValue)
		{
			Provider = provider;

			if (oldValue == null || oldValue.IsDefault)
			{
				ResetPages();
			}
			else
			{
				SelectPage(oldValue);
				// The editor works on a clone, so oldValue itself is not modified by edits in the
				// dialog.
				CurrentControl.NewValue = (BrushStyle)oldValue.Clone();
				UpdateControls();
			}

			if (toolTip != null)
			{
				toolTip.RemoveAll();
				toolTip.Dispose();
			}
			toolTip = new ToolTip();
			// Lengthens the display time by three quarters, with the cast truncating; for example
			// 5000 ms becomes 8750.
			toolTip.AutoPopDelay = (int)(toolTip.AutoPopDelay * 1.75);

			string newLine = System.Environment.NewLine;
			toolTip.SetToolTip(sampleControl, "Two previews of the current BrushStyle. The left-hand side is drawn" + newLine +
				"over a white background, and the right hand side is drawn over a black" + newLine +
				"background.");

			toolTip.SetToolTip(resetButton, "Reset the BrushStyle to its default state");

			solidBrushStyleControl.InitializeToolTip(toolTip);
			textureBrushStyleControl.InitializeToolTip(toolTip);
			hatchBrushStyleControl.InitializeToolTip(toolTip);
			linearGradientBrushStyleControl.InitializeToolTip(toolTip);

			// The finally block clears the selected page's errors and drops Provider even when
			// ShowDialog throws.
			try
			{
				return EditorService.ShowDialog(this);
			}
			finally
			{
				ClearErrors();
				Provider = null;
			}
		}

		private void SelectPage(BrushStyle brushStyle)
		{
			Type type = brushStyle.GetType();
			if (type == typeof(SolidBrushStyle))
				tabControl.SelectedTab = solidPage;
			else if (type == typeof(TextureBrushStyle))
				tabControl.SelectedTab = texturePage;
			else if (type == typeof(HatchBrushStyle))
				tabControl.SelectedTab = hatchPage;
			else if (type == typeof(LinearGradientBrushStyle))
				tabControl.SelectedTab = linearGradientPage;
		}
		#endregion

		#region EventHandlers

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			UpdateControls();
		}

		internal void UpdateControls()
		{
			if (updatingControls)
				return;

			updatingControls = true;

			opacity = NewValue.Opacity;
			CurrentControl.UpdateControls();
			// A default value has nothing to preview, so the sample is disabled rather than
			// repainted.
			if (NewValue.IsDefault)
				sampleControl.Enabled = false;
			else
			{
				sampleControl.Enabled = true;
				sampleControl.Invalidate();
			}
			resetButton.Enabled = !NewValue.IsDefault;

			updatingControls = false;
		}

		private void ResetPages()
		{
			// The flag is set by hand so any UpdateControls call raised while a page resets
			// returns early; the sample and reset button are refreshed once after the loop.
			updatingControls = true;

			foreach (TabPage tabPage in tabControl.TabPages)
			{
				BrushStyleControlBase control = tabPage.Controls[0] as BrushStyleControlBase;
				control.NewValue.Reset();
				control.UpdateControls();
			}

			updatingControls = false;
			sampleControl.Invalidate();
			resetButton.Enabled = !NewValue.IsDefault;
		}

		private void ClearErrors()
		{
			CurrentControl.ClearErrors();
		}

		private void resetButton_Click(object sender, System.EventArgs e)
		{
			NewValue.Reset();
			UpdateControls();
		}

		private void sampleControl_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if (NewValue.IsDefault)
				return;

			e.Graphics.CompositingQuality = CompositingQuality.GammaCorrected;

			// With width 616 and height 64 the left rectangle is x 0, width 308 and the right is x
			// 308, width 307, both 63 high, so the one-pixel trims keep the right and bottom edges
			// inside the control. Each half gets its own brush because GetSampleBrush takes the
			// target rectangle.
			Rectangle sampleRect = new Rectangle(0, 0, sampleControl.Width / 2, sampleControl.Height - 1);
			using (Brush brush = CurrentControl.GetSampleBrush(sampleRect))
			{
				e.Graphics.FillRectangle(brush, sampleRect);
			}
			sampleRect = new Rectangle(sampleControl.Width / 2, 0, sampleControl.Width - sampleControl.Width / 2 - 1, sampleControl.Height - 1);
			using (Brush brush = CurrentControl.GetSampleBrush(sampleRect))
			{
				e.Graphics.FillRectangle(brush, sampleRect);
			}
		}
		#endregion

		private void tabControl_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Opacity saved by the last refresh is pushed into the new page's value before that
			// page is refreshed.
			NewValue.Opacity = opacity;
			UpdateControls();
		}
	}
}

/*
 * Implements the modal dialog that edits a RenderStyle through three enum drop-downs. EditValue
 * sets up a working style and shows the form through the editor service. Each drop-down change
 * writes into that working style and calls UpdateControls. UpdateControls pushes the style back
 * into the boxes, enables or disables Reset and the preview, and repaints the preview. The preview
 * is drawn inside SampleControl's Paint event using the working style.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;

namespace TorraNor.Drawing.Styles.Design
{
	internal class RenderStyleForm : SubStyleForm
	{
		/// <summary>
		/// A re-entrancy guard. Setting a box's Value inside UpdateControls raises
		/// SelectedIndexChanged, whose handler calls UpdateControls again; that nested call returns
		/// at once.
		/// </summary>
		bool updatingControls = false;
		/// <summary>
		/// The style being edited, exposed as NewValue. It is read by UpdateControls and the
		/// preview, so it must be assigned before the form loads.
		/// </summary>
		private RenderStyle newValue;

		private Button cancelButton;
		private Button okButton;
		private ToolTip toolTip;
		private EnumComboBox smoothingModeBox;
		private System.Windows.Forms.Button resetButton;
		private System.Windows.Forms.Label smoothingModeLabel;
		private SampleControl samplePanel;
		private System.Windows.Forms.Label sampleLabel;
		private System.Windows.Forms.Label pixelOffsetModeLabel;
		private EnumComboBox pixelOffsetModeBox;
		private System.Windows.Forms.Label compositingQualityLabel;
		private EnumComboBox compositingQualityBox;
		private System.ComponentModel.IContainer components;

		public RenderStyleForm()
		{
			InitializeComponent();
			smoothingModeBox.EnumType = typeof(SmoothingMode);
			smoothingModeBox.LimitTo(SmoothingMode.None, SmoothingMode.AntiAlias);
			pixelOffsetModeBox.EnumType = typeof(PixelOffsetMode);
			pixelOffsetModeBox.LimitTo(PixelOffsetMode.None, PixelOffsetMode.Half);
			compositingQualityBox.EnumType = typeof(CompositingQuality);
			compositingQualityBox.LimitTo(CompositingQuality.AssumeLinear, CompositingQuality.GammaCorrected);
			updatingControls = false;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.smoothingModeBox = new TorraNor.Drawing.Styles.Design.EnumComboBox();
			this.samplePanel = new TorraNor.Drawing.Styles.Design.SampleControl();
			this.pixelOffsetModeBox = new TorraNor.Drawing.Styles.Design.EnumComboBox();
			this.compositingQualityBox = new TorraNor.Drawing.Styles.Design.EnumComboBox();
			this.resetButton = new System.Windows.Forms.Button();
			this.smoothingModeLabel = new System.Windows.Forms.Label();
			this.sampleLabel = new System.Windows.Forms.Label();
			this.pixelOffsetModeLabel = new System.Windows.Forms.Label();
			this.compositingQualityLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(346, 200);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.TabIndex = 9;
			this.cancelButton.Text = "Cancel";
			// 
			// okButton
			// 
			this.okButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(266, 200);
			this.okButton.Name = "okButton";
			this.okButton.TabIndex = 8;
			this.okButton.Text = "OK";
			// 
			// smoothingModeBox
			// 
			this.smoothingModeBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.smoothingModeBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.smoothingModeBox.Location = new System.Drawing.Point(152, 16);
			this.smoothingModeBox.Name = "smoothingModeBox";
			this.smoothingModeBox.ProvideDefault = true;
			this.smoothingModeBox.Size = new System.Drawing.Size(136, 23);
			this.smoothingModeBox.TabIndex = 1;
			this.toolTip.SetToolTip(this.smoothingModeBox, "Select a SmoothingMode.\nSpecifies whether antialiasing is applied to the edges of" +
				" objects.");
			this.smoothingModeBox.SelectedIndexChanged += new System.EventHandler(this.smoothingModeBox_SelectedIndexChanged);
			// 
			// samplePanel
			// 
			this.samplePanel.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.samplePanel.AntiAlias = false;
			this.samplePanel.Enabled = false;
			this.samplePanel.Location = new System.Drawing.Point(80, 128);
			this.samplePanel.Name = "samplePanel";
			this.samplePanel.ShowContextMenu = false;
			this.samplePanel.Size = new System.Drawing.Size(418, 64);
			this.samplePanel.TabIndex = 7;
			this.toolTip.SetToolTip(this.samplePanel, "A preview of the RenderStyle");
			this.samplePanel.Paint += new System.Windows.Forms.PaintEventHandler(this.samplePanel_Paint);
			// 
			// pixelOffsetModeBox
			// 
			this.pixelOffsetModeBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.pixelOffsetModeBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.pixelOffsetModeBox.Location = new System.Drawing.Point(152, 48);
			this.pixelOffsetModeBox.Name = "pixelOffsetModeBox";
			this.pixelOffsetModeBox.ProvideDefault = true;
			this.pixelOffsetModeBox.Size = new System.Drawing.Size(136, 23);
			this.pixelOffsetModeBox.TabIndex = 3;
			this.toolTip.SetToolTip(this.pixelOffsetModeBox, "Select a PixelOffsetMode.\nSpecifies the negative offset used when converting coor" +
				"dinates to pixels.");
			this.pixelOffsetModeBox.SelectedIndexChanged += new System.EventHandler(this.pixelOffsetModeBox_SelectedIndexChanged);
			// 
			// compositingQualityBox
			// 
			this.compositingQualityBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.compositingQualityBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.compositingQualityBox.Location = new System.Drawing.Point(152, 80);
			this.compositingQualityBox.Name = "compositingQualityBox";
			this.compositingQualityBox.ProvideDefault = true;
			this.compositingQualityBox.Size = new System.Drawing.Size(136, 23);
			this.compositingQualityBox.TabIndex = 5;
			this.toolTip.SetToolTip(this.compositingQualityBox, "Select a CompositingQuality.\nSpecifies the quality level to use when combining so" +
				"urce and destination pixels.\nGamma-corrected compositing is slower and more acc" +
				"urate.");
			this.compositingQualityBox.SelectedIndexChanged += new System.EventHandler(this.compositingQualityBox_SelectedIndexChanged);
			// 
			// resetButton
			// 
			this.resetButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.resetButton.Location = new System.Drawing.Point(426, 200);
			this.resetButton.Name = "resetButton";
			this.resetButton.TabIndex = 10;
			this.resetButton.Text = "Reset";
			this.resetButton.Click += new System.EventHandler(this.resetButton_Click);
			// 
			// smoothingModeLabel
			// 
			this.smoothingModeLabel.Location = new System.Drawing.Point(16, 16);
			this.smoothingModeLabel.Name = "smoothingModeLabel";
			this.smoothingModeLabel.Size = new System.Drawing.Size(136, 23);
			this.smoothingModeLabel.TabIndex = 0;
			this.smoothingModeLabel.Text = "SmoothingMode:";
			// 
			// sampleLabel
			// 
			this.sampleLabel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.sampleLabel.Enabled = false;
			this.sampleLabel.Location = new System.Drawing.Point(16, 152);
			this.sampleLabel.Name = "sampleLabel";
			this.sampleLabel.Size = new System.Drawing.Size(64, 23);
			this.sampleLabel.TabIndex = 6;
			this.sampleLabel.Text = "Samples:";
			// 
			// pixelOffsetModeLabel
			// 
			this.pixelOffsetModeLabel.Location = new System.Drawing.Point(16, 48);
			this.pixelOffsetModeLabel.Name = "pixelOffsetModeLabel";
			this.pixelOffsetModeLabel.Size = new System.Drawing.Size(136, 23);
			this.pixelOffsetModeLabel.TabIndex = 2;
			this.pixelOffsetModeLabel.Text = "PixelOffsetMode:";
			// 
			// compositingQualityLabel
			// 
			this.compositingQualityLabel.Location = new System.Drawing.Point(16, 80);
			this.compositingQualityLabel.Name = "compositingQualityLabel";
			this.compositingQualityLabel.Size = new System.Drawing.Size(136, 23);
			this.compositingQualityLabel.TabIndex = 4;
			this.compositingQualityLabel.Text = "CompositingQuality:";
			// 
			// RenderStyleForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(514, 233);
			this.Controls.Add(this.pixelOffsetModeLabel);
			this.Controls.Add(this.pixelOffsetModeBox);
			this.Controls.Add(this.samplePanel);
			this.Controls.Add(this.sampleLabel);
			this.Controls.Add(this.smoothingModeLabel);
			this.Controls.Add(this.resetButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.smoothingModeBox);
			this.Controls.Add(this.compositingQualityLabel);
			this.Controls.Add(this.compositingQualityBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "RenderStyleForm";
			this.ShowInTaskbar = false;
			this.Text = "RenderStyle Properties";
			this.ResumeLayout(false);

		}

		public RenderStyle NewValue
		{
			get {return newValue;}
			set {newValue = value;}
		}

		public DialogResult EditValue(IServiceProvider provider, RenderStyle oldValue)
		{
			Provider = provider;
			if (oldValue == null)
			{
				// A null input starts from a new RenderStyle; otherwise the form works on
				// oldValue.Clone().
				newValue = new RenderStyle();
			}
			else
			{
				newValue = (RenderStyle) oldValue.Clone();
			}
			try
			{
				return EditorService.ShowDialog(this);
			}
			finally
			{
				// Runs after the dialog closes, including when ShowDialog throws, so the provider
				// is not held between edits.
				Provider = null;
				ClearErrors();
			}
		}
	
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Runs on each load of the form, so the boxes reflect newValue when it is shown.
			UpdateControls();
		}

		private void UpdateControls()
		{
			if (updatingControls)
			{
				return;
			}
			updatingControls = true;
			if (newValue.SmoothingModeIsSet)
			{
				smoothingModeBox.Value = newValue.SmoothingMode;
			}
			else
			{
				smoothingModeBox.Value = null;
			}
			if (newValue.PixelOffsetModeIsSet)
			{
				pixelOffsetModeBox.Value = newValue.PixelOffsetMode;
			}
			else
			{
				pixelOffsetModeBox.Value = null;
			}
			if (newValue.CompositingQualityIsSet)
			{
				compositingQualityBox.Value = newValue.CompositingQuality;
			}
			else
			{
				compositingQualityBox.Value = null;
			}
			// Reset and the preview are enabled only when at least one setting differs from the
			// default.
			bool substylesAreSet = !newValue.IsDefault;
			resetButton.Enabled = substylesAreSet;
			sampleLabel.Enabled = substylesAreSet;
			samplePanel.Enabled = substylesAreSet;
			samplePanel.Invalidate();
			updatingControls = false;
		}
	
		private void ClearErrors()
		{
		}

		private void resetButton_Click(object sender, System.EventArgs e)
		{
			newValue.Reset();
			UpdateControls();
		}

		private void samplePanel_Paint(object sender, PaintEventArgs e)
		{
			// Nothing is drawn for a default style; the panel is also disabled then, so
			// SampleControl shows a blank grey box.
			if (newValue.IsDefault)
			{
				return;
			}
			SampleControl sPanel = sender as SampleControl;
			Graphics g = e.Graphics;
			DrawContext.DefaultRenderStyle.ModifyGraphics(g);
			newValue.ModifyGraphics(g);
			
			// With the designed 418x64 panel: dOffset is 25, height 38 and yOffset 13. Each later
			// TranslateTransform adds to the previous one, so each shape starts 63 pixels
			// (dOffset+height) right of the last.
			int dOffset = (int) (sPanel.Width*0.06);
			int height = (int) (sPanel.Height*0.6);
			int yOffset = (sPanel.Height - height)/2;
			Pen p = new Pen(Color.Black);
			
			//Draw a triangle
			Point[] polyPoints = new Point[3];
			polyPoints[0] = new Point(0, height);
			polyPoints[1] = new Point(height/2, 0);
			polyPoints[2] = new Point(height, height);
			g.TranslateTransform(dOffset, yOffset);
			g.DrawPolygon(p, polyPoints);

			//Draw a thin circle
			g.TranslateTransform(dOffset+height, 0);
			g.DrawEllipse(p, 0, 0, height, height);
			
			//Draw an outline circle
			g.TranslateTransform(dOffset+height, 0);
			p.Width = 2;
			g.DrawEllipse(p, 0, 0, height, height);
			p.Dispose();

			//Draw 3 translucent rectangles
			g.TranslateTransform(dOffset+height, 0);
			// Fits the rectangles to the remaining space. With a 418-pixel-wide panel, width is
			// 179 and rectW is 129, with rects 22 high, each shifted 25 right and 7 down from the
			// previous.
			int width = sPanel.Width - 5*dOffset - 3*height;
			int rectX = dOffset;
			int rectY = (int) (height*0.6);
			int rectYOffset = (int) (height*0.2);
			int rectW = width - rectX*2;
			const int alpha = 63;
			SolidBrush sb = new SolidBrush(Color.FromArgb(alpha,255,0,0));

			g.FillRectangle(sb, 0, 0, rectW, rectY);
			g.TranslateTransform(rectX, rectYOffset);

			sb.Color = Color.FromArgb(alpha,0,255,0);
			g.FillRectangle(sb, 0, 0, rectW, rectY);
			g.TranslateTransform(rectX, rectYOffset);

			sb.Color = Color.FromArgb(alpha,0,0,255);
			g.FillRectangle(sb, 0, 0, rectW, rectY);
			sb.Dispose();

			// g is SampleControl's buffer Graphics, which draws its border after this handler.
			// That code resets quality modes but not the transform, so the transform must be
			// cleared here.
			g.ResetTransform();
		}

		private void smoothingModeBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			EnumComboBox box = (EnumComboBox) sender;
			object v = box.Value;
			// A null Value means the box is unset, so the setting is reset instead of being
			// assigned.
			if (v == null)
			{
				newValue.ResetSmoothingMode();
			}
			else
			{
				newValue.SmoothingMode = (SmoothingMode)v;
			}
			// Refreshes the Reset button and the preview. Inside the nested event raised by
			// UpdateControls itself, the guard makes this call do nothing.
			UpdateControls();
		}

		private void pixelOffsetModeBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			EnumComboBox box = (EnumComboBox) sender;
			object v = box.Value;
			if (v == null)
			{
				newValue.ResetPixelOffsetMode();
			}
			else
			{
				newValue.PixelOffsetMode = (PixelOffsetMode)v;
			}
			UpdateControls();
		}

		private void compositingQualityBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			EnumComboBox box = (EnumComboBox) sender;
			object v = box.Value;
			if (v == null)
			{
				newValue.ResetCompositingQuality();
			}
			else
			{
				newValue.CompositingQuality = (CompositingQuality)v;
			}
			UpdateControls();
		}
	}
}

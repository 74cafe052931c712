/*
 * Edits a dash pattern as a list of dash/space rows, each a DashSegmentControl docked in a
 * scrolling panel, and previews the result as a line. Callers assign DashPattern before showing
 * the form, and the rows are rebuilt from that array each time it becomes visible. Rows report
 * focus through SelectionChanged and edits through PatternChanged, which repaints the preview. The
 * getter reads the rows back in insertion order.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TorraNor.Drawing.Styles.Design {
	internal class DashPatternForm : System.Windows.Forms.Form {
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.ToolTip toolTip;
		private SampleControl sampleControl;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label spaceLabel;
		private System.Windows.Forms.Label dashLabel;
		private System.Windows.Forms.Button deleteButton;
		private System.Windows.Forms.Button newButton;
		private System.Windows.Forms.Panel panel;
		/// <summary>
		/// Font-scaling reference captured right after InitializeComponent, so it holds the
		/// designer value 6x15.
		/// </summary>
		private Size baseSize;

		/// <summary>
		/// Row that last received focus, which Delete removes; it may be null or already disposed.
		/// </summary>
		DashSegmentControl current;
		/// <summary>
		/// Pattern given to the setter; it is read only when the form becomes visible, so it must
		/// be set before showing.
		/// </summary>
		DashSegment[] segments;

		public DashPatternForm() {
			InitializeComponent();
			this.baseSize = this.AutoScaleBaseSize;
		}
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (components != null) 
				{
					components.Dispose();
				}
			}
			this.current = null;
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.sampleControl = new SampleControl();
			this.deleteButton = new System.Windows.Forms.Button();
			this.newButton = new System.Windows.Forms.Button();
			this.spaceLabel = new System.Windows.Forms.Label();
			this.dashLabel = new System.Windows.Forms.Label();
			this.panel = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(208, 304);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.TabIndex = 7;
			this.cancelButton.Text = "Cancel";
			// 
			// okButton
			// 
			this.okButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(128, 304);
			this.okButton.Name = "okButton";
			this.okButton.TabIndex = 6;
			this.okButton.Text = "OK";
			// 
			// sampleControl
			// 
			this.sampleControl.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.sampleControl.AntiAlias = false;
			this.sampleControl.Location = new System.Drawing.Point(16, 256);
			this.sampleControl.Name = "sampleControl";
			this.sampleControl.Size = new System.Drawing.Size(264, 40);
			this.sampleControl.TabIndex = 5;
			this.toolTip.SetToolTip(this.sampleControl, "A preview of the DashPattern");
			this.sampleControl.Paint += new System.Windows.Forms.PaintEventHandler(this.sampleControl_Paint);
			// 
			// deleteButton
			// 
			this.deleteButton.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.deleteButton.Location = new System.Drawing.Point(184, 72);
			this.deleteButton.Name = "deleteButton";
			this.deleteButton.Size = new System.Drawing.Size(104, 24);
			this.deleteButton.TabIndex = 4;
			this.deleteButton.Text = "&Delete";
			this.toolTip.SetToolTip(this.deleteButton, "Remove the dash-space combination that has focus.");
			this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
			// 
			// newButton
			// 
			this.newButton.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.newButton.Location = new System.Drawing.Point(184, 40);
			this.newButton.Name = "newButton";
			this.newButton.Size = new System.Drawing.Size(104, 24);
			this.newButton.TabIndex = 3;
			this.newButton.Text = "&New";
			this.toolTip.SetToolTip(this.newButton, "Add a new dash-space combination.");
			this.newButton.Click += new System.EventHandler(this.newButton_Click);
			// 
			// spaceLabel
			// 
			this.spaceLabel.Location = new System.Drawing.Point(96, 16);
			this.spaceLabel.Name = "spaceLabel";
			this.spaceLabel.Size = new System.Drawing.Size(48, 24);
			this.spaceLabel.TabIndex = 1;
			this.spaceLabel.Text = "Space";
			this.spaceLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// dashLabel
			// 
			this.dashLabel.Location = new System.Drawing.Point(32, 16);
			this.dashLabel.Name = "dashLabel";
			this.dashLabel.Size = new System.Drawing.Size(48, 24);
			this.dashLabel.TabIndex = 0;
			this.dashLabel.Text = "Dash";
			this.dashLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// panel
			// 
			this.panel.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.panel.AutoScroll = true;
			this.panel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panel.DockPadding.Bottom = 3;
			this.panel.Location = new System.Drawing.Point(16, 40);
			this.panel.Name = "panel";
			this.panel.Size = new System.Drawing.Size(152, 200);
			this.panel.TabIndex = 2;
			// 
			// DashPatternForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(298, 337);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		   this.spaceLabel,
																		   this.dashLabel,
																		   this.deleteButton,
																		   this.newButton,
																		   this.panel,
																		   this.sampleControl,
																		   this.okButton,
																		   this.cancelButton});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "DashPatternForm";
			this.ShowInTaskbar = false;
			this.Text = "Customize DashPattern";
			this.ResumeLayout(false);

		}
		#endregion

		private void newButton_Click(object sender, System.EventArgs e) {
			AddControl().Focus();
			this.sampleControl.Invalidate();
		}
		DashSegmentControl AddControl() {
			DashSegmentControl control = new DashSegmentControl();
			SizeF scale = Form.GetAutoScaleSize(this.Font);
			// Scales the new row by the current font against the base size, e.g. a 7x17 auto-scale
			// size gives factors of about 1.17 and 1.13.
			control.Scale(scale.Width / this.baseSize.Width, scale.Height / this.baseSize.Height);
			control.Dock = DockStyle.Top;
			this.panel.Controls.Add(control);
			// Every new row goes to child index 0, so the collection holds rows newest first,
			// which the DashPattern getter reverses.
			this.panel.Controls.SetChildIndex(control, 0);
			// Delete stays enabled only while two or more rows exist, so the pattern keeps at
			// least one segment.
			this.deleteButton.Enabled = this.panel.Controls.Count > 1;
			return control;
		}

		private void deleteButton_Click(object sender, System.EventArgs e) {
			if (!this.panel.Controls.Contains(this.current))
				return;
			Control control = this.current;
			int idx = this.panel.Controls.IndexOf(control);
			this.panel.Controls.Remove(control);
			control.Dispose();
			// Focus moves to the row now at the deleted index, or to the last row when the end was
			// removed, e.g. deleting index 2 of 3 focuses index 1.
			if (idx >= this.panel.Controls.Count)
				idx = this.panel.Controls.Count - 1;
			if (idx >= 0)
				this.panel.Controls[idx].Focus();
			this.deleteButton.Enabled = this.panel.Controls.Count > 1;
			this.sampleControl.Invalidate();
		}

		public DashSegment[] DashPattern {
			get {
				DashSegment[] dashPattern = new DashSegment[this.panel.Controls.Count];
				int i = this.panel.Controls.Count;
				// Fills the array from the back: a collection of [C, B, A] yields [A, B, C], the
				// order the rows were added.
				foreach (DashSegmentControl control in this.panel.Controls) {
					dashPattern[--i] = control.DashSegment;
				}
				return dashPattern;
			}
			set {
				this.segments = value;
			}
		}
		protected override void OnVisibleChanged(EventArgs e) {
			if (this.Visible) {
				// Old rows are disposed before the collection is cleared.
				for (int i = this.panel.Controls.Count - 1; i >= 0; i--)
					this.panel.Controls[i].Dispose();
				this.panel.Controls.Clear();
				this.panel.SuspendLayout();
				for (int i = 0; i < segments.Length; i++) {
					DashSegmentControl control = AddControl();
					control.DashSegment = this.segments[i];
					// Leaves the last added row as the Delete target until another row gets focus.
					current = control;
				}
				this.panel.ResumeLayout(true);
				deleteButton.Enabled = this.panel.Controls.Count > 1;
			}
			base.OnVisibleChanged(e);
		}
		internal void SelectionChanged(DashSegmentControl c) {
			this.current = c;
		}
		internal void PatternChanged() {
			this.sampleControl.Invalidate();
		}

		private void sampleControl_Paint(object sender, System.Windows.Forms.PaintEventArgs e) {
			Graphics graphics = e.Graphics;
			int y = this.sampleControl.Height / 2;
			// Leaves a 5% margin at each end, e.g. a width of 264 draws from x 13 to 251.
			int x = (int)(this.sampleControl.Width * 0.05);
			using (Pen pen = new Pen(Color.Black, 4)) {
				pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Custom;
				pen.DashPattern = PenStyleForm.SegmentsToFloats(this.DashPattern);
				graphics.DrawLine(pen, x, y, this.sampleControl.Width - x, y);
			}
		}
	}
}

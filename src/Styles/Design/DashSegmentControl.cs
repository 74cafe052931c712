/*
 * One row of the dash-pattern editor: two text boxes for a dash length and the space after it,
 * backed by a DashSegment holding the last accepted values. Reading DashSegment parses the boxes
 * as they stand and falls back to those stored values. Validating a box commits its parsed value,
 * rewrites its text and asks the parent form to repaint the preview. Entering the row makes it the
 * form's current row.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TorraNor.Drawing.Styles.Design {
	internal class DashSegmentControl : System.Windows.Forms.UserControl {
		private System.Windows.Forms.TextBox dashBox;
		private System.Windows.Forms.TextBox spaceBox;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ToolTip toolTip;
		/// <summary>
		/// Last accepted values, used as the fallback when box text does not parse.
		/// </summary>
		private DashSegment segment;
		public DashSegmentControl() {
			InitializeComponent();
			this.DashSegment = new DashSegment(1,1);
		}
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.dashBox = new System.Windows.Forms.TextBox();
			this.spaceBox = new System.Windows.Forms.TextBox();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// dashBox
			// 
			this.dashBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.dashBox.Location = new System.Drawing.Point(0, 0);
			this.dashBox.Name = "dashBox";
			this.dashBox.Size = new System.Drawing.Size(64, 22);
			this.dashBox.TabIndex = 0;
			this.dashBox.Text = "1";
			this.toolTip.SetToolTip(this.dashBox, "Enter the length of the dash");
			this.dashBox.Validating += new System.ComponentModel.CancelEventHandler(this.dashBox_Validating);
			// 
			// spaceBox
			// 
			this.spaceBox.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.spaceBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.spaceBox.Location = new System.Drawing.Point(72, 0);
			this.spaceBox.Name = "spaceBox";
			this.spaceBox.Size = new System.Drawing.Size(64, 22);
			this.spaceBox.TabIndex = 1;
			this.spaceBox.Text = "1";
			this.toolTip.SetToolTip(this.spaceBox, "Enter the length of the space after the dash");
			this.spaceBox.Validating += new System.ComponentModel.CancelEventHandler(this.spaceBox_Validating);
			// 
			// DashSegmentControl
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.spaceBox,
																		  this.dashBox});
			this.Name = "DashSegmentControl";
			this.Size = new System.Drawing.Size(136, 32);
			this.ResumeLayout(false);

		}
		#endregion

		DashPatternForm DashPatternForm {
			get {
				// Null while the row is not on a form; OnEnter checks for that, the Validating
				// handlers do not.
				return (DashPatternForm)base.ParentForm;
			}
		}

		float DashLength {
			get {
				return Parse(dashBox.Text, segment.Dash);
			}
		}
		float SpaceLength {
			get {
				return Parse(spaceBox.Text, segment.Space);
			}
		}

		public DashSegment DashSegment {
			get {
				return new DashSegment(DashLength, SpaceLength);
			}
			set {
				this.segment = value;
				dashBox.Text = segment.Dash.ToString();
				spaceBox.Text = segment.Space.ToString();
			}
		}

		/// <summary>
		/// Returns the absolute value of the parsed number, or oldValue for unparsable text or
		/// zero, e.g. "-2.5" gives 2.5 and "abc" gives oldValue.
		/// </summary>
		float Parse(string s, float oldValue) {
			double newValue;
			bool success = double.TryParse(s,
				System.Globalization.NumberStyles.Float,
				System.Globalization.NumberFormatInfo.CurrentInfo,
				out newValue
				);
			if (!success)
				return oldValue;
			// eliminate negatives and zero:
			if (newValue == 0)
				return oldValue;
			return (float)Math.Abs(newValue);
		}

		private void dashBox_Validating(object sender, System.ComponentModel.CancelEventArgs e) {
			this.segment.Dash = DashLength;
			// Rewrites the box so it shows the accepted value, e.g. "-3" becomes "3".
			this.dashBox.Text = this.segment.Dash.ToString();
			this.DashPatternForm.PatternChanged();
		}

		private void spaceBox_Validating(object sender, System.ComponentModel.CancelEventArgs e) {
			this.segment.Space = SpaceLength;
			this.spaceBox.Text = this.segment.Space.ToString();
			this.DashPatternForm.PatternChanged();
		}

		protected override void OnEnter(EventArgs e) {
			base.OnEnter(e);
			DashPatternForm form = this.DashPatternForm;
			if (form != null)
				form.SelectionChanged(this);
		}
	}
}

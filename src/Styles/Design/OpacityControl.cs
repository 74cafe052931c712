/*
 * Keeps an opacity between 0 and 1 in step across a slider and a text box. All changes pass
 * through the Opacity setter, which clamps, ignores unchanged values, and then through
 * OnOpacityChanged updates both widgets, clears the error and raises OpacityChanged. Slider moves
 * and validated text both feed that setter. Because equal values return early, the slider update
 * made in OnOpacityChanged does not loop back.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace TorraNor.Drawing.Styles.Design {
	/// <summary>
	/// Represents a slider and a text box for the opacity of a brush style.
	/// </summary>
	[DefaultEvent("OpacityChanged")]
	internal class OpacityControl : System.Windows.Forms.UserControl {
		private System.Windows.Forms.TextBox box;
		private Slider slider;

		/// <summary>
		/// Starts at 1 to match the designer values of slider and box.
		/// </summary>
		private float opacity;
		[Category("Action")]
		public event EventHandler OpacityChanged;

		private System.Windows.Forms.ErrorProvider errorProvider;
		private System.Windows.Forms.ToolTip toolTip;
		private System.ComponentModel.IContainer components;
		public OpacityControl() {
			InitializeComponent();
			this.opacity = 1;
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
			this.slider = new TorraNor.Drawing.Styles.Design.Slider();
			this.box = new System.Windows.Forms.TextBox();
			this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// slider
			// 
			this.slider.Location = new System.Drawing.Point(0, 0);
			this.slider.Name = "slider";
			this.slider.Size = new System.Drawing.Size(152, 32);
			this.slider.TabIndex = 1;
			this.toolTip.SetToolTip(this.slider, "Modify the Opacity (transparency)");
			this.slider.Value = 1F;
			this.slider.ValueChanged += new System.EventHandler(this.slider_ValueChanged);
			// 
			// box
			// 
			this.box.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.box.Location = new System.Drawing.Point(160, 0);
			this.box.Name = "box";
			this.box.Size = new System.Drawing.Size(56, 22);
			this.box.TabIndex = 2;
			this.box.Text = "1";
			this.toolTip.SetToolTip(this.box, "Enter the Opacity, a floating point number between 0 and 1");
			this.box.Validating += new System.ComponentModel.CancelEventHandler(this.box_Validating);
			// 
			// errorProvider
			// 
			this.errorProvider.ContainerControl = this;
			// 
			// OpacityControl
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.slider,
																		  this.box});
			this.Name = "OpacityControl";
			this.Size = new System.Drawing.Size(248, 32);
			this.ResumeLayout(false);

		}
		#endregion
		public float Opacity {
			get {
				return opacity;
			}
			set {
				// Out-of-range values are clamped, e.g. 1.5 becomes 1 and -0.2 becomes 0.
				if (value > 1.0f)
					value = 1.0f;
				if (value < 0.0f)
					value = 0.0f;
				// Skips the event when nothing changed, which also stops slider and setter from
				// calling each other endlessly.
				if (this.opacity == value)
					return;
				this.opacity = value;
				OnOpacityChanged(EventArgs.Empty);
			}
		}
		/// <summary>
		/// Clears the error
		/// </summary>
		public void ClearErrors() {
			this.errorProvider.SetError(box, "");
		}
		protected virtual void OnOpacityChanged(EventArgs e) {
			this.slider.Value = this.opacity;
			this.box.Text = this.opacity.ToString();
			this.errorProvider.SetError(box, "");
			if (OpacityChanged != null) {
				OpacityChanged(this, e);
			}
		}
		private void slider_ValueChanged(object sender, System.EventArgs e) {
			if (this.opacity != this.slider.Value)
				Opacity = this.slider.Value;
		}
		private void box_Validating(object sender, System.ComponentModel.CancelEventArgs e) {
			double val;
			// No sign is allowed, so "-0.5" fails here and shows the error.
			bool success = double.TryParse(
				this.box.Text,
				System.Globalization.NumberStyles.AllowLeadingWhite |
					System.Globalization.NumberStyles.AllowTrailingWhite |
					System.Globalization.NumberStyles.AllowDecimalPoint |
					System.Globalization.NumberStyles.AllowExponent,
				System.Globalization.NumberFormatInfo.CurrentInfo,
				out val
				);
			// Bad text keeps the old opacity and shows an error icon; the event is not cancelled,
			// so focus can still leave.
			if (!success || val < 0 || val > 1) {
				this.errorProvider.SetError(box, "Please enter a floating point number between 0 and 1.");
				return;
			}
			this.errorProvider.SetError(box, "");
			if (this.opacity != val)
				Opacity = (float)val;
		}
	}
}

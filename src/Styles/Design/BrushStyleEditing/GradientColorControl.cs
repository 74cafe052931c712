/*
 * Row control for one gradient colour stop: the inherited position slider and text box plus a
 * colour button and opacity control, read and written together as one GradientColor. Any change of
 * colour or opacity raises the inherited Changed notification.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TorraNor.Drawing.Styles.Design.ColorEditing;

namespace TorraNor.Drawing.Styles.Design.BrushStyleEditing
{
	internal class GradientColorControl : GradientPositionControl
	{
		private OpacityControl opacityControl;
		private ColorButton colorButton;
		static System.Drawing.Color defaultColor = Color.White;

		public GradientColorControl()
		{
			InitializeComponent();
		}

		public GradientColor GradientColor
		{
			get { return new GradientColor(Position, colorButton.SelectedColor, opacityControl.Opacity); }
			set
			{
				Position = value.Position;

				colorButton.SelectedColor = value.Color;
				colorButton.ColorSelected = true;
				opacityControl.Opacity = value.Opacity;
			}
		}

		private void opacityControl_OpacityChanged(object sender, System.EventArgs e)
		{
			this.Changed();
		}

		private void colorButton_SelectedColorChanged(object sender, System.EventArgs e)
		{
			this.Changed();
		}

		private void InitializeComponent()
		{
			this.colorButton = new ColorButton();
			this.opacityControl = new OpacityControl();
			this.SuspendLayout();
			//
			// colorButton
			//
			this.colorButton.AllowNotSet = false;
			this.colorButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.colorButton.Location = new System.Drawing.Point(224, 8);
			this.colorButton.Name = "colorButton";
			this.colorButton.SelectedColor = System.Drawing.Color.Gray;
			this.colorButton.Size = new System.Drawing.Size(128, 23);
			this.colorButton.TabIndex = 2;
			this.toolTip.SetToolTip(this.colorButton, "Select the Color at this Position");
			this.colorButton.SelectedColorChanged += new System.EventHandler(this.colorButton_SelectedColorChanged);
			//
			// opacityControl
			//
			this.opacityControl.Location = new System.Drawing.Point(360, 8);
			this.opacityControl.Name = "opacityControl";
			this.opacityControl.Opacity = 1F;
			this.opacityControl.Size = new System.Drawing.Size(248, 32);
			this.opacityControl.TabIndex = 3;
			this.opacityControl.OpacityChanged += new System.EventHandler(this.opacityControl_OpacityChanged);
			//
			// GradientColorControl
			//
			this.Controls.Add(this.opacityControl);
			this.Controls.Add(this.colorButton);
			this.Name = "GradientColorControl";
			this.Size = new System.Drawing.Size(616, 48);
			this.Controls.SetChildIndex(this.colorButton, 0);
			this.Controls.SetChildIndex(this.opacityControl, 0);
			this.Controls.SetChildIndex(this.positionBox, 0);
			this.Controls.SetChildIndex(this.positionBar, 0);
			this.ResumeLayout(false);
		}
	}
}

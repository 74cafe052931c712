/*
 * Edits a SolidBrushStyle held in newValue through a ColorButton and an OpacityControl. User
 * changes pass through the two change handlers into UpdateNewValue, which writes the control
 * values into newValue and then asks BrushStyleForm to refresh. UpdateControls works the other
 * way, from newValue to the controls, and also ends with BrushStyleForm.UpdateControls. The
 * UpdatingControls check in UpdateNewValue stops values pushed into the controls during such a
 * refresh from being written back. When the style has no color, the button and the sample show
 * defaultColor instead.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TorraNor.Drawing.Styles.Design.ColorEditing;

namespace TorraNor.Drawing.Styles.Design.BrushStyleEditing
{
	/// <summary>
	/// EditControl for the SolidBrushStyle
	/// </summary>
	internal class SolidBrushStyleControl : BrushStyleControlBase
	{
		#region Member Variables

		private System.ComponentModel.IContainer components = null;
		private SolidBrushStyle newValue;
		private Color defaultColor;
		private ColorButton colorButton;
		private OpacityControl opacityControl;
		private System.Windows.Forms.Label colorLabel;
		private System.Windows.Forms.Label opacityLabel;
		#endregion

		public SolidBrushStyleControl()
		{
			InitializeComponent();
			this.defaultColor = SolidBrushStyle.DefaultColor;
			this.colorButton.SelectedColor = this.defaultColor;
			// Starts from an empty style, so newValue is not null before NewValue is first
			// assigned.
			newValue = new SolidBrushStyle();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.colorLabel = new System.Windows.Forms.Label();
			this.colorButton = new ColorButton();
			this.opacityLabel = new System.Windows.Forms.Label();
			this.opacityControl = new OpacityControl();
			this.SuspendLayout();
			//
			// colorLabel
			//
			this.colorLabel.Location = new System.Drawing.Point(16, 16);
			this.colorLabel.Name = "colorLabel";
			this.colorLabel.Size = new System.Drawing.Size(120, 23);
			this.colorLabel.TabIndex = 0;
			this.colorLabel.Text = "Color:";
			//
			// colorButton
			//
			this.colorButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.colorButton.Location = new System.Drawing.Point(152, 16);
			this.colorButton.Name = "colorButton";
			this.colorButton.SelectedColor = System.Drawing.Color.Empty;
			this.colorButton.Size = new System.Drawing.Size(152, 23);
			this.colorButton.TabIndex = 1;
			this.colorButton.SelectedColorChanged += new System.EventHandler(this.colorButton_SelectedColorChanged);
			//
			// opacityLabel
			//
			this.opacityLabel.Location = new System.Drawing.Point(16, 48);
			this.opacityLabel.Name = "opacityLabel";
			this.opacityLabel.Size = new System.Drawing.Size(128, 23);
			this.opacityLabel.TabIndex = 2;
			this.opacityLabel.Text = "Opacity:";
			//
			// opacityControl
			//
			this.opacityControl.Location = new System.Drawing.Point(152, 48);
			this.opacityControl.Name = "opacityControl";
			this.opacityControl.Opacity = 1F;
			this.opacityControl.Size = new System.Drawing.Size(216, 32);
			this.opacityControl.TabIndex = 3;
			this.opacityControl.OpacityChanged += new System.EventHandler(this.opacityControl_OpacityChanged);
			//
			// SolidBrushStyleControl
			//
			this.Controls.Add(this.colorLabel);
			this.Controls.Add(this.colorButton);
			this.Controls.Add(this.opacityLabel);
			this.Controls.Add(this.opacityControl);
			this.Name = "SolidBrushStyleControl";
			this.Size = new System.Drawing.Size(392, 232);
			this.ResumeLayout(false);
		}
		#endregion

		#region Properties

		/// <summary>
		/// The New Value being Edited in this control.
		/// </summary>
		protected internal override BrushStyle NewValue
		{
			get {return newValue;}
			set
			{
				// A value that is not a SolidBrushStyle, null included, does not replace the
				// edited object. It resets that object in place, so newValue stays non-null.
				SolidBrushStyle style = value as SolidBrushStyle;
				if (style == null)
					newValue.Reset();
				else
					newValue = style;
			}
		}

		/// <summary>
		/// The color used when the Color of the style is not set: shown on the color
		/// button and in the sample.
		/// </summary>
		public Color DefaultColor
		{
			get {return defaultColor;}
			set
			{
				defaultColor = value;
				// Only a button that shows the fallback follows the new default; a color that is
				// set stays on the button.
				if (!newValue.ColorIsSet)
					colorButton.SelectedColor = value;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Set up the values of the ToolTip for this control.
		/// </summary>
		public override void InitializeToolTip(ToolTip toolTip)
		{
			toolTip.SetToolTip(this.colorButton, "Click to select a color; right-click to reset it");
			toolTip.SetToolTip(this.opacityControl, "Modify the Opacity (transparency)");
		}

		/// <summary>
		/// Updates the controls to reflect the current state of the newValue.
		/// </summary>
		public override void UpdateControls()
		{
			if (newValue.ColorIsSet)
			{
				colorButton.SelectedColor = newValue.Color;
				colorButton.ColorSelected = true;
			}
			else
			{
				colorButton.SelectedColor = defaultColor;
				colorButton.ColorSelected = false;
			}
			opacityControl.Opacity = newValue.Opacity;

			BrushStyleForm.UpdateControls();
		}

		/// <summary>
		/// Clears any ErrorProviders.
		/// </summary>
		protected internal override void ClearErrors()
		{
			opacityControl.ClearErrors();
		}

		/// <summary>
		/// A brush for the sample; uses DefaultColor when the Color is not set.
		/// </summary>
		internal override Brush GetSampleBrush(Rectangle r)
		{
			if (newValue.ColorIsSet)
				return base.GetSampleBrush(r);
			// Combines the style's alpha with the RGB of defaultColor. For example, Alpha 128 with
			// a default of Red gives ARGB (128, 255, 0, 0).
			return new SolidBrush(Color.FromArgb(newValue.Alpha, defaultColor));
		}
		#endregion

		#region Event Handlers

		private void colorButton_SelectedColorChanged(object sender, System.EventArgs e)
		{UpdateNewValue();}

		private void opacityControl_OpacityChanged(object sender, System.EventArgs e)
		{UpdateNewValue();}

		private void UpdateNewValue()
		{
			if (BrushStyleForm.UpdatingControls || newValue == null)
				return;

			// An unchecked button, which shows "(not set)", clears the color instead of storing
			// the fallback color it displays.
			if (colorButton.ColorSelected)
				newValue.Color = colorButton.SelectedColor;
			else
				newValue.ResetColor();

			newValue.Opacity = opacityControl.Opacity;

			BrushStyleForm.UpdateControls();
		}
		#endregion
	}
}

/*
 * Edits a HatchBrushStyle, held in newValue, through two color buttons, two opacity controls and a
 * list of hatch styles. UpdateControls pushes newValue into these editors. Every editor change
 * event calls UpdateNewValue, which copies all editors back into newValue. Both methods end by
 * asking BrushStyleForm to refresh. UpdateNewValue returns early while that form reports it is
 * updating controls, so values set during a refresh are not read back as edits.
 */
using System;
using System.Drawing.Design;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using TorraNor.Drawing.Styles.Design.ColorEditing;

namespace TorraNor.Drawing.Styles.Design.BrushStyleEditing
{
	/// <summary>
	/// EditControl for the HatchBrushStyle
	/// </summary>
	internal class HatchBrushStyleControl : BrushStyleControlBase
	{
		#region Member Variables

		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Never null: the constructor creates it, and the NewValue setter resets it instead of
		/// storing null.
		/// </summary>
		private HatchBrushStyle newValue;
		private ColorButton backgroundColorButton;
		private ColorButton foregroundColorButton;
		private TorraNor.Drawing.Styles.Design.OpacityControl backOpacityControl;
		private TorraNor.Drawing.Styles.Design.OpacityControl foreOpacityControl;
		private System.Windows.Forms.Label backColorLabel;
		private System.Windows.Forms.Label backOpacityLabel;
		private System.Windows.Forms.Label foreColorLabel;
		private System.Windows.Forms.Label foreOpacityLabel;
		private EnumComboBox hatchStyleBox;
		private System.Windows.Forms.Label hatchStyleLabel;
		#endregion

		public HatchBrushStyleControl()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Fills the list from the HatchStyle enum, then removes Max, LargeGrid and Min so they
			// cannot be picked.
			this.hatchStyleBox.EnumType = typeof(HatchStyle);
			this.hatchStyleBox.EliminateInvalid(new object[]{HatchStyle.Max, 
																HatchStyle.LargeGrid, 
																HatchStyle.Min});

			// Create a new Value
			newValue = new HatchBrushStyle();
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
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.backColorLabel = new System.Windows.Forms.Label();
			this.backOpacityLabel = new System.Windows.Forms.Label();
			this.backgroundColorButton = new ColorButton();
			this.backOpacityControl = new OpacityControl();
			this.foreColorLabel = new System.Windows.Forms.Label();
			this.foregroundColorButton = new ColorButton();
			this.foreOpacityControl = new OpacityControl();
			this.foreOpacityLabel = new System.Windows.Forms.Label();
			this.hatchStyleBox = new EnumComboBox();
			this.hatchStyleLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// backColorLabel
			// 
			this.backColorLabel.Location = new System.Drawing.Point(16, 16);
			this.backColorLabel.Name = "backColorLabel";
			this.backColorLabel.Size = new System.Drawing.Size(120, 23);
			this.backColorLabel.TabIndex = 0;
			this.backColorLabel.Text = "BackgroundColor:";
			// 
			// backOpacityLabel
			// 
			this.backOpacityLabel.Location = new System.Drawing.Point(16, 48);
			this.backOpacityLabel.Name = "backOpacityLabel";
			this.backOpacityLabel.Size = new System.Drawing.Size(128, 23);
			this.backOpacityLabel.TabIndex = 2;
			this.backOpacityLabel.Text = "BackgroundOpacity:";
			// 
			// backgroundColorButton
			// 
			this.backgroundColorButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.backgroundColorButton.Location = new System.Drawing.Point(152, 16);
			this.backgroundColorButton.Name = "backgroundColorButton";
			this.backgroundColorButton.SelectedColor = System.Drawing.Color.Empty;
			this.backgroundColorButton.Size = new System.Drawing.Size(152, 23);
			this.backgroundColorButton.TabIndex = 1;
			this.backgroundColorButton.SelectedColorChanged += new System.EventHandler(this.backgroundColorButton_SelectedColorChanged);
			// 
			// backOpacityControl
			// 
			this.backOpacityControl.Location = new System.Drawing.Point(152, 48);
			this.backOpacityControl.Name = "backOpacityControl";
			this.backOpacityControl.Opacity = 1F;
			this.backOpacityControl.Size = new System.Drawing.Size(216, 32);
			this.backOpacityControl.TabIndex = 3;
			this.backOpacityControl.OpacityChanged += new System.EventHandler(this.backOpacityControl_OpacityChanged);
			// 
			// foreColorLabel
			// 
			this.foreColorLabel.Location = new System.Drawing.Point(16, 96);
			this.foreColorLabel.Name = "foreColorLabel";
			this.foreColorLabel.Size = new System.Drawing.Size(120, 23);
			this.foreColorLabel.TabIndex = 4;
			this.foreColorLabel.Text = "ForegroundColor:";
			// 
			// foregroundColorButton
			// 
			this.foregroundColorButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.foregroundColorButton.Location = new System.Drawing.Point(152, 96);
			this.foregroundColorButton.Name = "foregroundColorButton";
			this.foregroundColorButton.SelectedColor = System.Drawing.Color.Empty;
			this.foregroundColorButton.Size = new System.Drawing.Size(152, 23);
			this.foregroundColorButton.TabIndex = 5;
			this.foregroundColorButton.SelectedColorChanged += new System.EventHandler(this.foregroundColorButton_SelectedColorChanged);
			// 
			// foreOpacityControl
			// 
			this.foreOpacityControl.Location = new System.Drawing.Point(152, 128);
			this.foreOpacityControl.Name = "foreOpacityControl";
			this.foreOpacityControl.Opacity = 1F;
			this.foreOpacityControl.Size = new System.Drawing.Size(216, 32);
			this.foreOpacityControl.TabIndex = 7;
			this.foreOpacityControl.OpacityChanged += new System.EventHandler(this.foreOpacityControl_OpacityChanged);
			// 
			// foreOpacityLabel
			// 
			this.foreOpacityLabel.Location = new System.Drawing.Point(16, 128);
			this.foreOpacityLabel.Name = "foreOpacityLabel";
			this.foreOpacityLabel.Size = new System.Drawing.Size(128, 23);
			this.foreOpacityLabel.TabIndex = 6;
			this.foreOpacityLabel.Text = "ForegroundOpacity:";
			// 
			// hatchStyleBox
			// 
			this.hatchStyleBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.hatchStyleBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.hatchStyleBox.Location = new System.Drawing.Point(152, 176);
			this.hatchStyleBox.Name = "hatchStyleBox";
			this.hatchStyleBox.Size = new System.Drawing.Size(216, 23);
			this.hatchStyleBox.TabIndex = 8;
			this.hatchStyleBox.DrawSample += new TorraNor.Drawing.Styles.Design.DrawSampleEventHandler(this.hatchStyleBox_DrawSample);
			this.hatchStyleBox.SelectedIndexChanged += new System.EventHandler(this.hatchStyleBox_SelectedIndexChanged);
			// 
			// hatchStyleLabel
			// 
			this.hatchStyleLabel.Location = new System.Drawing.Point(16, 176);
			this.hatchStyleLabel.Name = "hatchStyleLabel";
			this.hatchStyleLabel.TabIndex = 9;
			this.hatchStyleLabel.Text = "HatchStyle:";
			// 
			// HatchBrushStyleControl
			// 
			this.Controls.Add(this.hatchStyleLabel);
			this.Controls.Add(this.hatchStyleBox);
			this.Controls.Add(this.foreOpacityControl);
			this.Controls.Add(this.foreOpacityLabel);
			this.Controls.Add(this.foreColorLabel);
			this.Controls.Add(this.foregroundColorButton);
			this.Controls.Add(this.backOpacityControl);
			this.Controls.Add(this.backColorLabel);
			this.Controls.Add(this.backOpacityLabel);
			this.Controls.Add(this.backgroundColorButton);
			this.Name = "HatchBrushStyleControl";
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
				// A null or non-hatch style clears the existing instance in place rather than
				// replacing it. The same object therefore stays bound to this control.
				HatchBrushStyle style = value as HatchBrushStyle;
				if (style == null)
					newValue.Reset();
				else
					newValue = style;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Set up the values of the ToolTip for this control.
		/// </summary>
		public override void InitializeToolTip(ToolTip toolTip)
		{
			toolTip.SetToolTip(this.backgroundColorButton, "Click to select a background color");
			toolTip.SetToolTip(this.foregroundColorButton, "Click to select a foreground color");
			toolTip.SetToolTip(this.hatchStyleBox, "Select a HatchStyle");
		}
		
		/// <summary>
		/// Updates the controls to reflect the current state of the newValue.
		/// </summary>
		public override void UpdateControls()
		{
			// A set color shows as selected. An unset color shows the default only on first load.
			// On later updates the button keeps its last color but is marked unselected.
			if (newValue.BackgroundColorIsSet )
			{
				backgroundColorButton.SelectedColor = newValue.BackgroundColor;
				backgroundColorButton.ColorSelected = true;
			}
			else
			{
				if (firstLoad)
					backgroundColorButton.SelectedColor = HatchBrushStyle.DefaultBackgroundColor;
				backgroundColorButton.ColorSelected = false;
			}

			if (newValue.ForegroundColorIsSet )
			{
				foregroundColorButton.SelectedColor = newValue.ForegroundColor;
				foregroundColorButton.ColorSelected = true;
			}
			else
			{
				if (firstLoad)
					foregroundColorButton.SelectedColor = HatchBrushStyle.DefaultForegroundColor;
				foregroundColorButton.ColorSelected = false;
			}
				
			backOpacityControl.Opacity = newValue.BackgroundOpacity;
			foreOpacityControl.Opacity = newValue.ForegroundOpacity;

			// A null Value leaves the list with no hatch style chosen, matching an unset style.
			if (newValue.HatchStyleIsSet) 
				hatchStyleBox.Value = newValue.HatchStyle;
			else
				hatchStyleBox.Value = null;

			// Lets the owning form refresh its preview and other controls after the editors
			// change.
			BrushStyleForm.UpdateControls();
		}

		/// <summary>
		/// Clears any ErrorProviders.
		/// </summary>
		protected internal override void ClearErrors()
		{
			// Only the two opacity controls report errors, so only they are cleared.
			backOpacityControl.ClearErrors();
			foreOpacityControl.ClearErrors();
		}
		#endregion

		#region Event Handlers

		private void backgroundColorButton_SelectedColorChanged(object sender, System.EventArgs e)
		{UpdateNewValue();}

		private void backOpacityControl_OpacityChanged(object sender, System.EventArgs e)
		{UpdateNewValue();}

		private void foregroundColorButton_SelectedColorChanged(object sender, System.EventArgs e)
		{UpdateNewValue();}

		private void foreOpacityControl_OpacityChanged(object sender, System.EventArgs e)
		{UpdateNewValue();}

		private void hatchStyleBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{UpdateNewValue();}

		private void UpdateNewValue()
		{
			// The null check guards change events that may fire while the editors are being set
			// up.
			if (BrushStyleForm.UpdatingControls || newValue == null)
				return;

			// Every call rewrites all five properties, whichever editor changed. An unselected
			// button resets its color rather than storing the color it displays.
			if (backgroundColorButton.ColorSelected)
				newValue.BackgroundColor = backgroundColorButton.SelectedColor;
			else
				newValue.ResetBackgroundColor();

			if (foregroundColorButton.ColorSelected)
				newValue.ForegroundColor = foregroundColorButton.SelectedColor;
			else
				newValue.ResetForegroundColor();
			
			newValue.BackgroundOpacity = backOpacityControl.Opacity;
			newValue.ForegroundOpacity = foreOpacityControl.Opacity;

			// A null selection maps to ResetHatchStyle, keeping the style unset instead of forcing
			// a value.
			object value = hatchStyleBox.Value;
			if (value == null)
				newValue.ResetHatchStyle();
			else
				newValue.HatchStyle = (HatchStyle)value;
			
			BrushStyleForm.UpdateControls();
		}

		private void hatchStyleBox_DrawSample(object sender, DrawSampleEventArgs e)
		{
			// Draws each list entry as a sample of its own hatch style with a white foreground.
			// The brush is disposed after each item is drawn.
			using (HatchBrush brush = new HatchBrush((HatchStyle)e.Item, Color.White))
			{
				e.Graphics.FillRectangle(brush, e.Bounds);
			}
		}
		#endregion
	}
}

/*
 * Edits the list of GradientColor items for a multiple-color gradient, with one
 * GradientColorControl per item in the inherited panel. While the form is visible, GradientColors
 * rebuilds the array from those controls. While it is hidden, GradientColors returns the stored
 * array, which ResetArray sets to null. InitializeSampleStyle copies the current colors into the
 * preview style.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TorraNor.Drawing.Styles.Design.ColorEditing;

namespace TorraNor.Drawing.Styles.Design.BrushStyleEditing
{
	/// <summary>
	/// Form for editing the GradientColors of a multiple color gradient.
	/// </summary>
	internal class GradientColorsForm : GradientPositionsForm
	{
		private System.Windows.Forms.Label colorLabel;
		private System.Windows.Forms.Label opacityLabel;
		private GradientColor[] colors = null;

		public GradientColorsForm()
		{
			InitializeComponent();
		}

		protected override string ItemClassName
		{
			get {return "GradientColor";}
		}

		public GradientColor[] GradientColors
		{
			get
			{
				// When hidden, the stored array is returned unchanged, including null after
				// ResetArray.
				if (!this.Visible)
					return colors;
				else
				{
					// The array is filled from the end, so the first control in Panel.Controls
					// lands in the last slot. With three controls, the first goes to index 2. This
					// assumes ItemCount equals the number of controls in the panel.
					colors = new GradientColor[ItemCount];
					int index = ItemCount;
					
					// Iterate over controls to collect the colors
					foreach (GradientColorControl control in Panel.Controls)
						colors[--index] = control.GradientColor;

					return colors;
				}
			}
			set {colors = value;}
		}

		protected override GradientPositionControl CreateItemControl()
		{return new GradientColorControl();}

		/// <summary>
		/// Sorts the array that the getter builds and stores in colors, using the elements' default
		/// comparison.
		/// </summary>
		protected override void SortArray()
		{Array.Sort(GradientColors);}

		protected override void ResetArray()
		{colors = null;}

		protected override void InitializeSampleStyle()
		{
			sampleStyle.GradientType = GradientType.MultipleColor;

			// Add the colors to the sample style
			sampleStyle.GradientColors.Clear();
			sampleStyle.GradientColors.AddRange(GradientColors);
		}


		private void InitializeComponent()
		{
			this.colorLabel = new System.Windows.Forms.Label();
			this.opacityLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// sampleControl
			// 
			this.sampleControl.Location = new System.Drawing.Point(16, 440);
			this.sampleControl.Name = "sampleControl";
			this.sampleControl.Size = new System.Drawing.Size(784, 80);
			this.toolTip.SetToolTip(this.sampleControl, "A preview of the gradient fill, without rotation, and with a fixed bounds");
			// 
			// positionLabel
			// 
			this.positionLabel.Name = "positionLabel";
			// 
			// sortButton
			// 
			this.sortButton.Location = new System.Drawing.Point(704, 104);
			this.sortButton.Name = "sortButton";
			this.toolTip.SetToolTip(this.sortButton, "Sort the BlendFactors by Position");
			// 
			// cancelButton
			// 
			this.cancelButton.Location = new System.Drawing.Point(648, 531);
			this.cancelButton.Name = "cancelButton";
			// 
			// okButton
			// 
			this.okButton.Location = new System.Drawing.Point(568, 531);
			this.okButton.Name = "okButton";
			// 
			// deleteButton
			// 
			this.deleteButton.Location = new System.Drawing.Point(704, 72);
			this.deleteButton.Name = "deleteButton";
			this.toolTip.SetToolTip(this.deleteButton, "Delete the selected item");
			// 
			// panel
			// 
			this.panel.DockPadding.Bottom = 3;
			this.panel.Name = "panel";
			this.panel.Size = new System.Drawing.Size(672, 296);
			this.toolTip.SetToolTip(this.panel, "The list of GradientColor items");
			// 
			// newButton
			// 
			this.newButton.Location = new System.Drawing.Point(704, 40);
			this.newButton.Name = "newButton";
			this.toolTip.SetToolTip(this.newButton, "Add a new item after the selected item");
			// 
			// resetButton
			// 
			this.resetButton.Location = new System.Drawing.Point(728, 531);
			this.resetButton.Name = "resetButton";
			// 
			// colorLabel
			// 
			this.colorLabel.Location = new System.Drawing.Point(240, 16);
			this.colorLabel.Name = "colorLabel";
			this.colorLabel.Size = new System.Drawing.Size(168, 24);
			this.colorLabel.TabIndex = 1;
			this.colorLabel.Text = "Color";
			this.colorLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// opacityLabel
			// 
			this.opacityLabel.Location = new System.Drawing.Point(408, 16);
			this.opacityLabel.Name = "opacityLabel";
			this.opacityLabel.Size = new System.Drawing.Size(176, 24);
			this.opacityLabel.TabIndex = 1;
			this.opacityLabel.Text = "Opacity";
			this.opacityLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// GradientColorsForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.ClientSize = new System.Drawing.Size(818, 564);
			this.Controls.Add(this.colorLabel);
			this.Controls.Add(this.opacityLabel);
			this.Name = "GradientColorsForm";
			this.Text = "Modify GradientColors";
			this.Controls.SetChildIndex(this.opacityLabel, 0);
			this.Controls.SetChildIndex(this.sampleControl, 0);
			this.Controls.SetChildIndex(this.positionLabel, 0);
			this.Controls.SetChildIndex(this.sortButton, 0);
			this.Controls.SetChildIndex(this.cancelButton, 0);
			this.Controls.SetChildIndex(this.okButton, 0);
			this.Controls.SetChildIndex(this.newButton, 0);
			this.Controls.SetChildIndex(this.deleteButton, 0);
			this.Controls.SetChildIndex(this.resetButton, 0);
			this.Controls.SetChildIndex(this.colorLabel, 0);
			this.Controls.SetChildIndex(this.panel, 0);
			this.ResumeLayout(false);

		}
	}
}

/*
 * Edits a TextureBrushStyle held in newValue: an image loaded from a file, a WrapMode picked from
 * an EnumComboBox, and an opacity. Wrap mode and opacity changes go through UpdateNewValue, which
 * is skipped while BrushStyleForm.UpdatingControls is true so that a refresh does not write its
 * own values back. Image loading and clearing write newValue directly. Each change ends with
 * BrushStyleForm.UpdateControls, and UpdateControls copies newValue back into the controls,
 * showing TextureBrushStyle.DefaultImage when no image is set. Load errors are shown on loadButton
 * through errorProvider and cleared by ClearErrors or by the next successful load.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace TorraNor.Drawing.Styles.Design.BrushStyleEditing
{
	/// <summary>
	/// EditControl for the TextureBrushStyle
	/// </summary>
	internal class TextureBrushStyleControl : BrushStyleControlBase
	{
		#region Member Variables

		private System.ComponentModel.IContainer components = null;
		private TextureBrushStyle newValue;
		private System.Windows.Forms.Label imageLabel;
		private System.Windows.Forms.PictureBox imageBox;
		private System.Windows.Forms.Button loadButton;
		private System.Windows.Forms.Button clearButton;
		private System.Windows.Forms.Label wrapModeLabel;
		private EnumComboBox wrapModeBox;
		private System.Windows.Forms.Label opacityLabel;
		private OpacityControl opacityControl;
		#endregion

		public TextureBrushStyleControl()
		{
			InitializeComponent();
			// Sets the enum whose values wrapModeBox offers. A null Value stands for a wrap mode
			// that is not set, and UpdateControls and UpdateNewValue both rely on that meaning.
			this.wrapModeBox.EnumType = typeof(WrapMode);

			newValue = new TextureBrushStyle();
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
			this.imageLabel = new System.Windows.Forms.Label();
			this.imageBox = new System.Windows.Forms.PictureBox();
			this.loadButton = new System.Windows.Forms.Button();
			this.clearButton = new System.Windows.Forms.Button();
			this.wrapModeLabel = new System.Windows.Forms.Label();
			this.wrapModeBox = new EnumComboBox();
			this.opacityLabel = new System.Windows.Forms.Label();
			this.opacityControl = new OpacityControl();
			this.SuspendLayout();
			//
			// imageLabel
			//
			this.imageLabel.Location = new System.Drawing.Point(16, 16);
			this.imageLabel.Name = "imageLabel";
			this.imageLabel.Size = new System.Drawing.Size(120, 23);
			this.imageLabel.TabIndex = 0;
			this.imageLabel.Text = "Image:";
			//
			// imageBox
			//
			this.imageBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.imageBox.Location = new System.Drawing.Point(152, 16);
			this.imageBox.Name = "imageBox";
			this.imageBox.Size = new System.Drawing.Size(96, 96);
			this.imageBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.imageBox.TabIndex = 1;
			this.imageBox.TabStop = false;
			//
			// loadButton
			//
			this.loadButton.Location = new System.Drawing.Point(264, 16);
			this.loadButton.Name = "loadButton";
			this.loadButton.Size = new System.Drawing.Size(104, 23);
			this.loadButton.TabIndex = 2;
			this.loadButton.Text = "Load...";
			this.loadButton.Click += new System.EventHandler(this.loadButton_Click);
			//
			// clearButton
			//
			this.clearButton.Location = new System.Drawing.Point(264, 48);
			this.clearButton.Name = "clearButton";
			this.clearButton.Size = new System.Drawing.Size(104, 23);
			this.clearButton.TabIndex = 3;
			this.clearButton.Text = "Clear";
			this.clearButton.Click += new System.EventHandler(this.clearButton_Click);
			//
			// wrapModeLabel
			//
			this.wrapModeLabel.Location = new System.Drawing.Point(16, 128);
			this.wrapModeLabel.Name = "wrapModeLabel";
			this.wrapModeLabel.Size = new System.Drawing.Size(120, 23);
			this.wrapModeLabel.TabIndex = 4;
			this.wrapModeLabel.Text = "WrapMode:";
			//
			// wrapModeBox
			//
			this.wrapModeBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.wrapModeBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.wrapModeBox.Location = new System.Drawing.Point(152, 128);
			this.wrapModeBox.Name = "wrapModeBox";
			this.wrapModeBox.Size = new System.Drawing.Size(216, 23);
			this.wrapModeBox.TabIndex = 5;
			this.wrapModeBox.SelectedIndexChanged += new System.EventHandler(this.wrapModeBox_SelectedIndexChanged);
			//
			// opacityLabel
			//
			this.opacityLabel.Location = new System.Drawing.Point(16, 168);
			this.opacityLabel.Name = "opacityLabel";
			this.opacityLabel.Size = new System.Drawing.Size(128, 23);
			this.opacityLabel.TabIndex = 6;
			this.opacityLabel.Text = "Opacity:";
			//
			// opacityControl
			//
			this.opacityControl.Location = new System.Drawing.Point(152, 168);
			this.opacityControl.Name = "opacityControl";
			this.opacityControl.Opacity = 1F;
			this.opacityControl.Size = new System.Drawing.Size(216, 32);
			this.opacityControl.TabIndex = 7;
			this.opacityControl.OpacityChanged += new System.EventHandler(this.opacityControl_OpacityChanged);
			//
			// TextureBrushStyleControl
			//
			this.Controls.Add(this.imageLabel);
			this.Controls.Add(this.imageBox);
			this.Controls.Add(this.loadButton);
			this.Controls.Add(this.clearButton);
			this.Controls.Add(this.wrapModeLabel);
			this.Controls.Add(this.wrapModeBox);
			this.Controls.Add(this.opacityLabel);
			this.Controls.Add(this.opacityControl);
			this.Name = "TextureBrushStyleControl";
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
				// Anything other than a TextureBrushStyle, null included, resets the current
				// object in place instead of replacing it, so newValue stays non-null.
				TextureBrushStyle style = value as TextureBrushStyle;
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
			toolTip.SetToolTip(this.imageBox, "The texture Image");
			toolTip.SetToolTip(this.loadButton, "Load the texture Image from a file");
			toolTip.SetToolTip(this.clearButton, "Remove the texture Image");
			toolTip.SetToolTip(this.wrapModeBox, "Select a WrapMode, which determines how the Image is tiled");
			toolTip.SetToolTip(this.opacityControl, "Modify the Opacity (transparency)");
		}

		/// <summary>
		/// Updates the controls to reflect the current state of the newValue.
		/// </summary>
		public override void UpdateControls()
		{
			imageBox.Image = newValue.ImageIsSet ? newValue.Image : TextureBrushStyle.DefaultImage;
			// Clear is enabled only when the style has its own image to remove; a DefaultImage
			// shown in the box cannot be cleared.
			clearButton.Enabled = newValue.ImageIsSet;

			if (newValue.WrapModeIsSet)
				wrapModeBox.Value = newValue.WrapMode;
			else
				wrapModeBox.Value = null;

			opacityControl.Opacity = newValue.Opacity;

			BrushStyleForm.UpdateControls();
		}

		/// <summary>
		/// Clears any ErrorProviders.
		/// </summary>
		protected internal override void ClearErrors()
		{
			opacityControl.ClearErrors();
			if (errorProvider != null)
				errorProvider.SetError(loadButton, "");
		}

		/// <summary>
		/// A brush for the sample; transparent when there is no image to tile.
		/// </summary>
		internal override Brush GetSampleBrush(Rectangle r)
		{
			// With no image of its own and no DefaultImage there is nothing to tile, so the sample
			// is transparent.
			if (!newValue.ImageIsSet && TextureBrushStyle.DefaultImage == null)
				return new SolidBrush(Color.Transparent);
			return base.GetSampleBrush(r);
		}
		#endregion

		#region Event Handlers

		private void loadButton_Click(object sender, System.EventArgs e)
		{
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.Title = "Load Texture Image";
				dialog.Filter = "Image files|*.bmp;*.gif;*.jpg;*.jpeg;*.png;*.tif;*.tiff;*.ico;*.emf;*.wmf|All files|*.*";
				// Cancelling the dialog leaves newValue and any error already shown unchanged.
				if (dialog.ShowDialog(FindForm()) != DialogResult.OK)
					return;

				Image image;
				try
				{
					// copy the image, so that the file is not kept open
					using (FileStream stream = File.OpenRead(dialog.FileName))
					using (Image loaded = Image.FromStream(stream))
					{
						image = new Bitmap(loaded);
					}
				}
				catch (Exception ex) when (ex is IOException || ex is ArgumentException ||
					ex is UnauthorizedAccessException || ex is OutOfMemoryException || ex is ExternalException)
				{
					// Image.FromStream reports a file that is not an image as ArgumentException / OutOfMemoryException
					if (errorProvider != null)
						errorProvider.SetError(loadButton, "Could not load an image from " + dialog.FileName + ": " + ex.Message);
					// A failed load keeps the current image and skips the form refresh.
					return;
				}

				// A successful load removes any error left by an earlier failure.
				if (errorProvider != null)
					errorProvider.SetError(loadButton, "");
				newValue.Image = image;
			}
			BrushStyleForm.UpdateControls();
		}

		private void clearButton_Click(object sender, System.EventArgs e)
		{
			// Clears only the image; the wrap mode and opacity stay as they are.
			newValue.ResetImage();
			BrushStyleForm.UpdateControls();
		}

		private void wrapModeBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{UpdateNewValue();}

		private void opacityControl_OpacityChanged(object sender, System.EventArgs e)
		{UpdateNewValue();}

		private void UpdateNewValue()
		{
			if (BrushStyleForm.UpdatingControls || newValue == null)
				return;

			object value = wrapModeBox.Value;
			// A null selection, meaning no wrap mode was chosen, resets the wrap mode instead of
			// storing a value.
			if (value == null)
				newValue.ResetWrapMode();
			else
				newValue.WrapMode = (WrapMode)value;

			newValue.Opacity = opacityControl.Opacity;

			BrushStyleForm.UpdateControls();
		}
		#endregion
	}
}

/*
 * Editing UI for lists of gradient stops. GradientPositionControl is a list row that keeps a
 * position slider and text box in step, and BlendFactorControl adds a second pair for the blend
 * value. GradientPositionsForm manages the rows, keeps a normalized copy of the brush style for
 * previews, and repaints the preview and every row's slider after each item change, except while
 * populating. BlendFactorsForm supplies BlendFactorControl rows and reads them back into a
 * BlendFactor array that feeds the preview.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using TorraNor.Drawing.Design;

namespace TorraNor.Drawing.Styles.Design.BrushStyleEditing
{
	internal class GradientPositionControl : ListItemControl
	{
		protected System.Windows.Forms.TextBox positionBox;
		protected Slider positionBar;
		/// <summary>
		/// Last accepted position; text that fails to parse falls back to it.
		/// </summary>
		float position;

		public GradientPositionControl()
		{
			InitializeComponent();
			this.Position = 0.5F;
		}

		public bool PositionLocked
		{
			get { return !positionBar.Enabled; }
			set
			{
				this.positionBar.Enabled = !value;
				this.positionBox.Enabled = !value;
			}
		}

		protected float Position
		{
			// Reads the live text, so an unvalidated entry is already used; invalid or
			// out-of-range text yields the last accepted value.
			get { return Parse(positionBox.Text, position); }
			set
			{
				position = value;
				positionBox.Text = position.ToString();
				positionBar.Value = position;
			}
		}

		[
			DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
			Browsable(false)
		]
		public LinearGradientBrushStyle PositionBrushStyle
		{
			get { return positionBar.BrushStyle; }
			set { this.positionBar.BrushStyle = value; }
		}

		public void InvalidatePositionSlider()
		{
			positionBar.Invalidate();
		}

		/// <summary>
		/// Accepts only numbers from 0 to 1 in the current culture, with no sign allowed: 0.25 is
		/// returned, while 1.5 and -0.1 both give oldValue.
		/// </summary>
		protected float Parse(string s, float oldValue)
		{
			double v;
			bool valid = double.TryParse(s, System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite | System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowExponent, System.Globalization.NumberFormatInfo.CurrentInfo, out v);
			if (!valid)
				return oldValue;
			if ((v < 0.0) || (v > 1.0))
				return oldValue;

			return (float)v;
		}

		private void positionBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Commits the parsed or restored value and rewrites the box, so invalid text is
			// replaced by the last good number.
			this.position = this.Position;
			this.positionBar.Value = this.position;
			this.positionBox.Text = this.position.ToString();
			this.Changed();
		}

		private void positionBar_ValueChanged(object sender, System.EventArgs e)
		{
			// Slider moves are copied straight into the box without reparsing.
			this.position = this.positionBar.Value;
			this.positionBox.Text = this.position.ToString();
			this.Changed();
		}

		private void InitializeComponent()
		{
			this.positionBox = new System.Windows.Forms.TextBox();
			this.positionBar = new Slider();
			this.SuspendLayout();
			//
			// positionBox
			//
			this.positionBox.Location = new System.Drawing.Point(160, 8);
			this.positionBox.Name = "positionBox";
			this.positionBox.Size = new System.Drawing.Size(48, 22);
			this.positionBox.TabIndex = 1;
			this.positionBox.Text = "1";
			this.toolTip.SetToolTip(this.positionBox, "Enter Position, a number between 0 and 1 specifying the distance along the gradient line. 0 is equal to the beginning of the line, and 1 the end.");
			this.positionBox.Validating += new System.ComponentModel.CancelEventHandler(this.positionBox_Validating);
			//
			// positionBar
			//
			this.positionBar.Location = new System.Drawing.Point(16, 8);
			this.positionBar.Name = "positionBar";
			this.positionBar.Size = new System.Drawing.Size(144, 32);
			this.positionBar.TabIndex = 0;
			this.toolTip.SetToolTip(this.positionBar, "Select a Position along the gradient line");
			this.positionBar.ValueChanged += new System.EventHandler(this.positionBar_ValueChanged);
			//
			// GradientPositionControl
			//
			this.Controls.Add(this.positionBar);
			this.Controls.Add(this.positionBox);
			this.Name = "GradientPositionControl";
			this.ResumeLayout(false);
		}
	}

	internal class BlendFactorControl : GradientPositionControl
	{
		private System.Windows.Forms.TextBox valueBox;
		private Slider valueBar;
		float blend;

		public BlendFactorControl()
		{
			InitializeComponent();
			Value = 0.5F;
		}

		float Value
		{
			// Same parse-and-fallback rule as Position, against the last accepted blend.
			get { return Parse(valueBox.Text, blend); }
			set
			{
				blend = value;
				this.valueBox.Text = blend.ToString();
				valueBar.Value = blend;
			}
		}

		public TorraNor.Drawing.BlendFactor BlendFactor
		{
			get { return new TorraNor.Drawing.BlendFactor(Position, Value); }
			set
			{
				Position = value.Position;
				Value = value.Value;
			}
		}

		[
			DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
			Browsable(false)
		]
		public LinearGradientBrushStyle ValueBrushStyle
		{
			get { return valueBar.BrushStyle; }
			set { valueBar.BrushStyle = value; }
		}

		private void valueBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			this.blend = this.Value;
			this.valueBar.Value = this.blend;
			this.valueBox.Text = this.blend.ToString();
			this.Changed();
		}

		private void valueBar_ValueChanged(object sender, System.EventArgs e)
		{
			this.blend = this.valueBar.Value;
			this.valueBox.Text = this.blend.ToString();
			this.Changed();
		}

		private void InitializeComponent()
		{
			this.valueBox = new System.Windows.Forms.TextBox();
			this.valueBar = new Slider();
			this.SuspendLayout();
			//
			// valueBox
			//
			this.valueBox.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			this.valueBox.Location = new System.Drawing.Point(400, 8);
			this.valueBox.Name = "valueBox";
			this.valueBox.Size = new System.Drawing.Size(48, 22);
			this.valueBox.TabIndex = 3;
			this.valueBox.Text = "1";
			this.toolTip.SetToolTip(this.valueBox, "Enter the Value, a number between 0 and 1 specifying the fraction of the EndColor mixed in at this Position");
			this.valueBox.Validating += new System.ComponentModel.CancelEventHandler(this.valueBox_Validating);
			//
			// valueBar
			//
			this.valueBar.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			this.valueBar.Location = new System.Drawing.Point(256, 8);
			this.valueBar.Name = "valueBar";
			this.valueBar.Size = new System.Drawing.Size(144, 32);
			this.valueBar.TabIndex = 2;
			this.toolTip.SetToolTip(this.valueBar, "Select the fraction of EndColor to mix in at this Position");
			this.valueBar.ValueChanged += new System.EventHandler(this.valueBar_ValueChanged);
			//
			// BlendFactorControl
			//
			this.Controls.Add(this.valueBox);
			this.Controls.Add(this.valueBar);
			this.Name = "BlendFactorControl";
			this.ResumeLayout(false);
		}
	}

	internal class GradientPositionsForm : ListEditorForm
	{
		// members...
		protected SampleControl sampleControl;
		protected System.Windows.Forms.Label positionLabel;
		protected System.Windows.Forms.Button sortButton;

		protected LinearGradientBrushStyle sampleStyle;

		// special flag
		protected bool populating;

		public GradientPositionsForm()
		{
			this.populating = false;
			InitializeComponent();
		}

		public virtual LinearGradientBrushStyle BrushStyle
		{
			set
			{
				// Works on a clone so the caller's style is untouched, with fixed unit bounds and
				// angle 0 so the preview and sliders show the gradient without its own placement
				// or rotation.
				this.sampleStyle = (LinearGradientBrushStyle)value.Clone();
				this.sampleStyle.Bounds = new RectangleF(0, 0, 1, 1);
				this.sampleStyle.BoundsType = BrushBoundsType.Relative;
				this.sampleStyle.Angle = 0.0F;
			}
		}

		// ListEditorForm methods...
		protected override void AddButtonClick()
		{
			GradientPositionControl gpc = this.AddControl(true);
			gpc.Focus();
			this.ItemChanged(gpc);
			this.UpdateControls();
		}

		protected GradientPositionControl AddControl(bool middle)
		{
			// determine the limits of insertion...
			int first;
			int last;
			// With middle the first and last rows stay in place: with 4 items a new row goes at
			// index 1 to 3; otherwise anywhere from 0 to ItemCount.
			if (middle)
			{
				first = 1;
				last = this.ItemCount - 1;
			}
			else
			{
				first = 0;
				last = this.ItemCount;
			}

			// determine the index of insertion...
			int insert;
			// No selection inserts at the lowest allowed index; otherwise the selected index is
			// clamped into range.
			if (this.SelectedItem == null)
				insert = first;
			else
			{
				insert = this.SelectedIndex;
				if (insert > last)
					insert = last;
				if (insert < first)
					insert = first;
			}

			// create, configure, and add an item control...
			GradientPositionControl ctrl = this.CreateItemControl();
			// All position sliders share the preview style so they show the current gradient.
			ctrl.PositionBrushStyle = this.sampleStyle;
			this.AddListItem(ctrl, insert);
			return ctrl;
		}

		protected virtual GradientPositionControl CreateItemControl()
		{
			// Subclasses must supply the row type, since AddControl configures the returned
			// control.
			return null;
		}

		protected override void RemoveButtonClick()
		{
			// remove from panel...
			Control c = this.SelectedItem;
			int i = this.SelectedIndex;
			this.Panel.Controls.Remove(c);
			c.Dispose();

			// select the next when possible...
			if (i >= this.ItemCount)
				i = this.ItemCount - 1;
			if (i >= 0)
				this.Panel.Controls[i].Focus();

			this.ItemChanged(null);
			this.UpdateControls();
		}

		private void sortButton_Click(object sender, System.EventArgs e)
		{
			this.SortArray();
			// Rebuilds the rows after sorting so the panel order matches.
			this.PopulatePanel();
		}

		protected virtual void SortArray()
		{
		}

		protected override void ResetButtonClick()
		{
			this.ResetArray();
			this.PopulatePanel();
			this.ItemChanged(null);
		}

		protected virtual void ResetArray()
		{
		}

		protected void UpdateControls()
		{
			// Expects a selected row; at least two rows must remain, and a locked row cannot be
			// deleted.
			this.DeleteButton.Enabled = (this.ItemCount > 2) && !((GradientPositionControl)this.SelectedItem).PositionLocked;
			this.sampleControl.Invalidate();
		}

		protected internal override void SelectionChanged(ListItemControl c)
		{
			base.SelectionChanged(c);
			this.UpdateControls();
		}

		protected internal override void ItemChanged(ListItemControl c)
		{
			base.ItemChanged(c);

			// During bulk population the preview and sliders are not refreshed row by row.
			if (this.populating == true)
				return;

			this.InitializeSampleStyle();
			this.sampleControl.Invalidate();

			// Every row's slider draws the gradient, so each one is repainted.
			foreach (GradientPositionControl control in this.Panel.Controls)
				control.InvalidatePositionSlider();
		}

		protected virtual void InitializeSampleStyle()
		{
		}

		private void InitializeComponent()
		{
			this.sampleControl = new SampleControl();
			this.sortButton = new System.Windows.Forms.Button();
			this.positionLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			//
			// panel
			//
			this.panel.DockPadding.Bottom = 3;
			this.panel.Name = "panel";
			this.panel.Size = new System.Drawing.Size(472, 352);
			this.toolTip.SetToolTip(this.panel, "The list of BlendFactor items");
			//
			// sampleControl
			//
			this.sampleControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.sampleControl.Location = new System.Drawing.Point(16, 400);
			this.sampleControl.Name = "sampleControl";
			this.sampleControl.Size = new System.Drawing.Size(584, 48);
			this.sampleControl.TabIndex = 6;
			this.toolTip.SetToolTip(this.sampleControl, "A preview of the gradient fill, without rotation, and with a fixed bounds");
			this.sampleControl.Paint += new System.Windows.Forms.PaintEventHandler(this.sampleControl_Paint);
			//
			// sortButton
			//
			this.sortButton.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			this.sortButton.Location = new System.Drawing.Point(504, 104);
			this.sortButton.Name = "sortButton";
			this.sortButton.Size = new System.Drawing.Size(104, 24);
			this.sortButton.TabIndex = 5;
			this.sortButton.Text = "&Sort";
			this.toolTip.SetToolTip(this.sortButton, "Sort the BlendFactors by Position");
			this.sortButton.Click += new System.EventHandler(this.sortButton_Click);
			//
			// positionLabel
			//
			this.positionLabel.Location = new System.Drawing.Point(16, 16);
			this.positionLabel.Name = "positionLabel";
			this.positionLabel.Size = new System.Drawing.Size(216, 24);
			this.positionLabel.TabIndex = 0;
			this.positionLabel.Text = "Position";
			this.positionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			//
			// GradientPositionsForm
			//
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.ClientSize = new System.Drawing.Size(618, 489);
			this.Controls.Add(this.sortButton);
			this.Controls.Add(this.positionLabel);
			this.Controls.Add(this.sampleControl);
			this.Name = "GradientPositionsForm";
			this.Text = "Modify BlendFactors";
			this.Controls.SetChildIndex(this.sampleControl, 0);
			this.Controls.SetChildIndex(this.positionLabel, 0);
			this.Controls.SetChildIndex(this.sortButton, 0);
			this.Controls.SetChildIndex(this.panel, 0);
			this.ResumeLayout(false);

		}

		// control event handlers...
		private void sampleControl_Paint(object sender, PaintEventArgs e)
		{
			// The brush spans the whole control and is disposed right after the fill.
			RectangleF b = new RectangleF(0, 0, this.sampleControl.Width, this.sampleControl.Height);
			using (Brush brush = this.sampleStyle.ToBrush(b))
			{ e.Graphics.FillRectangle(brush, b); }
		}
	}

	internal class BlendFactorsForm : GradientPositionsForm
	{
		// members...
		System.Windows.Forms.Label valueLabel;

		TorraNor.Drawing.BlendFactor[] factors;
		LinearGradientBrushStyle valueSliderStyle;

		public BlendFactorsForm()
		{
			InitializeComponent();
		}

		protected override string ItemClassName
		{
			get { return "BlendFactor"; }
		}

		public override LinearGradientBrushStyle BrushStyle
		{
			set
			{
				// The value sliders use the normalized preview style with all blend factors
				// removed.
				base.BrushStyle = value;
				valueSliderStyle = (LinearGradientBrushStyle)sampleStyle.Clone();
				valueSliderStyle.BlendFactors.Clear();
			}
		}

		public TorraNor.Drawing.BlendFactor[] BlendFactors
		{
			get
			{
				// While hidden the stored array is returned as is; while shown it is rebuilt from
				// the rows.
				if (!Visible)
					return factors;
				factors = new TorraNor.Drawing.BlendFactor[ItemCount];
				int i = ItemCount;
				// Fills from the end, so the array is in reverse of Panel.Controls order: with 3
				// rows the first control lands at index 2.
				foreach (BlendFactorControl ctrl in Panel.Controls)
					factors[--i] = ctrl.BlendFactor;
				return factors;
			}
			set
			{
				factors = value;
			}
		}

		protected override GradientPositionControl CreateItemControl()
		{
			BlendFactorControl bfc = new BlendFactorControl();
			bfc.ValueBrushStyle = valueSliderStyle;
			return bfc;
		}

		protected override void SortArray()
		{
			// The getter stores its new array in factors, so sorting it sorts factors itself.
			Array.Sort(BlendFactors);
		}

		protected override void ResetArray()
		{
			factors = null;
		}

		protected override void InitializeSampleStyle()
		{
			sampleStyle.BlendFactors.Clear();
			// The preview takes the blend factors read from the rows.
			sampleStyle.BlendFactors.AddRange(this.BlendFactors);
		}

		private void InitializeComponent()
		{
			this.valueLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			//
			// cancelButton
			//
			this.cancelButton.Name = "cancelButton";
			//
			// okButton
			//
			this.okButton.Name = "okButton";
			//
			// deleteButton
			//
			this.deleteButton.Name = "deleteButton";
			this.toolTip.SetToolTip(this.deleteButton, "Delete the selected item");
			//
			// panel
			//
			this.panel.DockPadding.Bottom = 3;
			this.panel.Name = "panel";
			this.panel.Size = new System.Drawing.Size(472, 352);
			this.toolTip.SetToolTip(this.panel, "The list of BlendFactor items");
			//
			// newButton
			//
			this.newButton.Name = "newButton";
			this.toolTip.SetToolTip(this.newButton, "Add a new item after the selected item");
			//
			// resetButton
			//
			this.resetButton.Name = "resetButton";
			//
			// valueLabel
			//
			this.valueLabel.Location = new System.Drawing.Point(232, 16);
			this.valueLabel.Name = "valueLabel";
			this.valueLabel.Size = new System.Drawing.Size(216, 24);
			this.valueLabel.TabIndex = 1;
			this.valueLabel.Text = "Value";
			this.valueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			//
			// BlendFactorsForm
			//
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.ClientSize = new System.Drawing.Size(618, 489);
			this.Controls.Add(this.valueLabel);
			this.Name = "BlendFactorsForm";
			this.Text = "Modify BlendFactors";
			this.Controls.SetChildIndex(this.cancelButton, 0);
			this.Controls.SetChildIndex(this.okButton, 0);
			this.Controls.SetChildIndex(this.newButton, 0);
			this.Controls.SetChildIndex(this.deleteButton, 0);
			this.Controls.SetChildIndex(this.resetButton, 0);
			this.Controls.SetChildIndex(this.valueLabel, 0);
			this.Controls.SetChildIndex(this.panel, 0);
			this.ResumeLayout(false);

		}
	}
}

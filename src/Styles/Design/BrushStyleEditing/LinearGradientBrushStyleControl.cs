/*
 * Edits a LinearGradientBrushStyle through a panel of WinForms controls that sits inside a larger
 * brush style form. Data flows two ways: UpdateControls copies the edited style (newValue) into
 * the controls, and most control events call UpdateNewValue, which reads the whole panel back into
 * newValue and then asks BrushStyleForm to refresh. The updatingControls flag makes the guarded
 * handlers ignore events raised while controls are being filled, so filling a control does not
 * immediately rewrite the style it came from. Owner-drawn combo boxes preview each choice by
 * cloning newValue, overriding one property and filling the item rectangle with the resulting
 * brush. The bounds fields, blend factors and gradient colors are committed separately, by direct
 * edits to newValue.Bounds or through modal dialogs.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;
using TorraNor.Drawing.Design;
using TorraNor.Drawing.Styles;
using TorraNor.Drawing.Styles.Design.ColorEditing;

#endregion

namespace TorraNor.Drawing.Styles.Design.BrushStyleEditing
{
	/// <summary>
	/// Works on one LinearGradientBrushStyle instance held in newValue: the previews, the sample
	/// brush and UpdateControls all read from it, while the event handlers write to it.
	/// </summary>
	internal class LinearGradientBrushStyleControl : BrushStyleControlBase
	{
		#region Vars

		/// <summary>
		/// The style being edited. It stays null until the last step of the constructor, which is
		/// why UpdateNewValue checks for null. After that, the NewValue setter never sets it back
		/// to null.
		/// </summary>
		private LinearGradientBrushStyle newValue = null;
        /// <summary>
        /// Re-entrance guard. It is true while the constructor or UpdateControls is pushing values
        /// into controls, so the scroll and selection handlers that check it skip writing back into
        /// newValue.
        /// </summary>
        private bool updatingControls;
        private ColorButton startColorButton;
        private ColorButton endColorButton;
        private OpacityControl startOpacityControl;
        private OpacityControl endOpacityControl;
        private System.Windows.Forms.Label startColorLabel;
        private System.Windows.Forms.Label startOpacityLabel;
        private System.Windows.Forms.Label endColorLabel;
        private System.Windows.Forms.Label endOpacityLabel;
        private EnumComboBox gradientTypeBox;
        private System.Windows.Forms.Label gradientTypeLabel;
        private System.Windows.Forms.Label angleLabel;
        private System.Windows.Forms.TrackBar angleBar;
        private CustomComboBox angleBox;
        private EnumComboBox wrapModeBox;
        private System.Windows.Forms.Label wrapModeLabel;
        private System.Windows.Forms.CheckBox scaleableAngleBox;
        private BooleanComboBox gammaCorrectionBox;
        private System.Windows.Forms.Label gammaCorrectionLabel;
        private System.Windows.Forms.Label boundsLabel;
        private System.Windows.Forms.Label xLabel;
        private System.Windows.Forms.Label widthLabel;
        private System.Windows.Forms.TextBox xBox;
        private System.Windows.Forms.Label yLabel;
        private System.Windows.Forms.Label heightLabel;
        private EnumComboBox boundsTypeBox;
        private System.Windows.Forms.Label boundsTypeLabel;
        private System.Windows.Forms.TextBox widthBox;
        private System.Windows.Forms.TextBox yBox;
        private System.Windows.Forms.TextBox heightBox;
        private System.Windows.Forms.Label focusLabel;
        private CustomComboBox focusBox;
        private System.Windows.Forms.TrackBar focusBar;
        private System.Windows.Forms.Label focusScaleLabel;
        private CustomComboBox focusScaleBox;
        private System.Windows.Forms.TrackBar focusScaleBar;
        private System.Windows.Forms.Label blendFactorsLabel;
        private System.Windows.Forms.Button blendFactorsButton;
        private System.Windows.Forms.Button gradientColorsButton;
        private System.Windows.Forms.Label gradientColorsLabel;
        /// <summary>
        /// Designer container released in Dispose. InitializeComponent never assigns it, so the
        /// null check in Dispose matters.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

		#endregion

		#region Construction

		/// <summary>
		/// Builds the controls, then fills the lists. Each numeric combo box starts with
		/// Strings.DefaultString at index 0, and UpdateNewValue treats that text as a request to
		/// reset the property.
		/// </summary>
		public LinearGradientBrushStyleControl()
		{
            // set this so that we don't register tons of events while initializing
            this.updatingControls = true;

			// Event handlers are attached in here, before the lists are filled. Filling them below
			// can therefore raise selection events, and updatingControls is already true so that
			// the guarded handlers ignore them.
			InitializeComponent();

            // Overrides the designer's ProvideDefault = true for the gradient type list. The
            // bounds type list gets the same treatment below, while the wrap mode list keeps its
            // default entry.
            this.gradientTypeBox.ProvideDefault = false;
            this.gradientTypeBox.EnumType = typeof(GradientType);

            // Angles are added as float items so that angleBox_DrawSample can recognise them by
            // type. The first entry is the Default text, not a number, and selecting index 0 shows
            // it.
            this.angleBox.Items.AddRange(new object[] { Strings.DefaultString, 0f, 45f, 90f, 135f, 180f, 225f, 270f, 315f });
            this.angleBox.SelectedIndex = 0;

            // All focus presets lie in 0 through 1, the range ParseFraction accepts, and map onto
            // the 0 to 100 focus bar.
            this.focusBox.Items.AddRange(new object[] { Strings.DefaultString, 0f, .25f, .33f, .50f, .66f, .75f, 1f });
            this.focusBox.SelectedIndex = 0;

            this.focusScaleBox.Items.AddRange(new object[] { Strings.DefaultString, .25f, .50f, .75f, 1f });
            this.focusScaleBox.SelectedIndex = 0;

            this.boundsTypeBox.ProvideDefault = false;
            this.boundsTypeBox.EnumType = typeof(BrushBoundsType);

            this.wrapModeBox.EnumType = typeof(WrapMode);
            // The GDI+ LinearGradientBrush does not accept WrapMode.Clamp, so that value is passed
            // to EliminateInvalid for this list.
            this.wrapModeBox.EliminateInvalid(new object[] { WrapMode.Clamp });

            // okay, we're done
            this.updatingControls = false;

            // Assigned only after every initialization event above has already passed.
            this.newValue = new LinearGradientBrushStyle();
		}

		/// <summary>
		/// Releases the designer container only when called for managed disposal, then lets the
		/// base class finish.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
                if (components != null)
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
            this.startColorLabel = new System.Windows.Forms.Label();
            this.startOpacityLabel = new System.Windows.Forms.Label();
            this.startColorButton = new ColorButton();
            this.startOpacityControl = new OpacityControl();
            this.endColorLabel = new System.Windows.Forms.Label();
            this.endColorButton = new ColorButton();
            this.endOpacityControl = new OpacityControl();
            this.endOpacityLabel = new System.Windows.Forms.Label();
            this.gradientTypeBox = new EnumComboBox();
            this.gradientTypeLabel = new System.Windows.Forms.Label();
            this.angleLabel = new System.Windows.Forms.Label();
            this.angleBar = new System.Windows.Forms.TrackBar();
            this.angleBox = new CustomComboBox();
            this.wrapModeBox = new EnumComboBox();
            this.wrapModeLabel = new System.Windows.Forms.Label();
            this.scaleableAngleBox = new System.Windows.Forms.CheckBox();
            this.gammaCorrectionBox = new BooleanComboBox();
            this.gammaCorrectionLabel = new System.Windows.Forms.Label();
            this.boundsLabel = new System.Windows.Forms.Label();
            this.xLabel = new System.Windows.Forms.Label();
            this.widthLabel = new System.Windows.Forms.Label();
            this.xBox = new System.Windows.Forms.TextBox();
            this.widthBox = new System.Windows.Forms.TextBox();
            this.yBox = new System.Windows.Forms.TextBox();
            this.heightBox = new System.Windows.Forms.TextBox();
            this.yLabel = new System.Windows.Forms.Label();
            this.heightLabel = new System.Windows.Forms.Label();
            this.boundsTypeBox = new EnumComboBox();
            this.boundsTypeLabel = new System.Windows.Forms.Label();
            this.focusLabel = new System.Windows.Forms.Label();
            this.focusBox = new CustomComboBox();
            this.focusBar = new System.Windows.Forms.TrackBar();
            this.focusScaleLabel = new System.Windows.Forms.Label();
            this.focusScaleBox = new CustomComboBox();
            this.focusScaleBar = new System.Windows.Forms.TrackBar();
            this.blendFactorsLabel = new System.Windows.Forms.Label();
            this.blendFactorsButton = new System.Windows.Forms.Button();
            this.gradientColorsButton = new System.Windows.Forms.Button();
            this.gradientColorsLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.angleBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.focusBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.focusScaleBar)).BeginInit();
            this.SuspendLayout();
            // 
            // startColorLabel
            // 
            this.startColorLabel.Location = new System.Drawing.Point(16, 56);
            this.startColorLabel.Name = "startColorLabel";
            this.startColorLabel.Size = new System.Drawing.Size(120, 23);
            this.startColorLabel.TabIndex = 2;
            this.startColorLabel.Text = "StartColor:";
            // 
            // startOpacityLabel
            // 
            this.startOpacityLabel.Location = new System.Drawing.Point(312, 56);
            this.startOpacityLabel.Name = "startOpacityLabel";
            this.startOpacityLabel.Size = new System.Drawing.Size(120, 23);
            this.startOpacityLabel.TabIndex = 4;
            this.startOpacityLabel.Text = "StartOpacity:";
            // 
            // startColorButton
            // 
            this.startColorButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.startColorButton.Location = new System.Drawing.Point(136, 56);
            this.startColorButton.Name = "startColorButton";
            this.startColorButton.SelectedColor = System.Drawing.Color.Empty;
            this.startColorButton.Size = new System.Drawing.Size(160, 23);
            this.startColorButton.TabIndex = 3;
            this.startColorButton.SelectedColorChanged += new System.EventHandler(this.startColorButton_SelectedColorChanged);
            // 
            // startOpacityControl
            // 
            this.startOpacityControl.Location = new System.Drawing.Point(432, 56);
            this.startOpacityControl.Name = "startOpacityControl";
            this.startOpacityControl.Opacity = 1;
            this.startOpacityControl.Size = new System.Drawing.Size(240, 32);
            this.startOpacityControl.TabIndex = 5;
            this.startOpacityControl.OpacityChanged += new System.EventHandler(this.startOpacityControl_OpacityChanged);
            // 
            // endColorLabel
            // 
            this.endColorLabel.Location = new System.Drawing.Point(16, 96);
            this.endColorLabel.Name = "endColorLabel";
            this.endColorLabel.Size = new System.Drawing.Size(120, 23);
            this.endColorLabel.TabIndex = 6;
            this.endColorLabel.Text = "EndColor:";
            // 
            // endColorButton
            // 
            this.endColorButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.endColorButton.Location = new System.Drawing.Point(136, 96);
            this.endColorButton.Name = "endColorButton";
            this.endColorButton.SelectedColor = System.Drawing.Color.Empty;
            this.endColorButton.Size = new System.Drawing.Size(160, 23);
            this.endColorButton.TabIndex = 7;
            this.endColorButton.SelectedColorChanged += new System.EventHandler(this.endColorButton_SelectedColorChanged);
            // 
            // endOpacityControl
            // 
            this.endOpacityControl.Location = new System.Drawing.Point(432, 96);
            this.endOpacityControl.Name = "endOpacityControl";
            this.endOpacityControl.Opacity = 1;
            this.endOpacityControl.Size = new System.Drawing.Size(240, 32);
            this.endOpacityControl.TabIndex = 9;
            this.endOpacityControl.OpacityChanged += new System.EventHandler(this.endOpacityControl_OpacityChanged);
            // 
            // endOpacityLabel
            // 
            this.endOpacityLabel.Location = new System.Drawing.Point(312, 96);
            this.endOpacityLabel.Name = "endOpacityLabel";
            this.endOpacityLabel.Size = new System.Drawing.Size(120, 23);
            this.endOpacityLabel.TabIndex = 8;
            this.endOpacityLabel.Text = "EndOpacity:";
            // 
            // gradientTypeBox
            // 
            this.gradientTypeBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.gradientTypeBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.gradientTypeBox.Location = new System.Drawing.Point(136, 16);
            this.gradientTypeBox.Name = "gradientTypeBox";
            this.gradientTypeBox.ProvideDefault = true;
            this.gradientTypeBox.Size = new System.Drawing.Size(160, 23);
            this.gradientTypeBox.TabIndex = 1;
            this.gradientTypeBox.DrawSample += new TorraNor.Drawing.Styles.Design.DrawSampleEventHandler(this.gradientTypeBox_DrawSample);
            this.gradientTypeBox.SelectedIndexChanged += new System.EventHandler(this.gradientTypeBox_SelectedIndexChanged);
            // 
            // gradientTypeLabel
            // 
            this.gradientTypeLabel.Location = new System.Drawing.Point(16, 16);
            this.gradientTypeLabel.Name = "gradientTypeLabel";
            this.gradientTypeLabel.Size = new System.Drawing.Size(120, 23);
            this.gradientTypeLabel.TabIndex = 0;
            this.gradientTypeLabel.Text = "GradientType:";
            // 
            // angleLabel
            // 
            this.angleLabel.Location = new System.Drawing.Point(16, 176);
            this.angleLabel.Name = "angleLabel";
            this.angleLabel.Size = new System.Drawing.Size(120, 23);
            this.angleLabel.TabIndex = 14;
            this.angleLabel.Text = "Angle:";
            // 
            // angleBar
            // 
            this.angleBar.AutoSize = false;
            this.angleBar.LargeChange = 30;
            this.angleBar.Location = new System.Drawing.Point(136, 176);
            this.angleBar.Maximum = 360;
            this.angleBar.Name = "angleBar";
            this.angleBar.Size = new System.Drawing.Size(160, 24);
            this.angleBar.SmallChange = 5;
            this.angleBar.TabIndex = 15;
            this.angleBar.TickFrequency = 30;
            this.angleBar.Scroll += new System.EventHandler(this.angleBar_Scroll);
            // 
            // angleBox
            // 
            this.angleBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.angleBox.Location = new System.Drawing.Point(312, 176);
            this.angleBox.MaxDropDownItems = 9;
            this.angleBox.Name = "angleBox";
            this.angleBox.SampleNoHighlight = true;
            this.angleBox.Size = new System.Drawing.Size(120, 23);
            this.angleBox.TabIndex = 16;
            this.angleBox.Text = "0";
            this.angleBox.DrawSample += new TorraNor.Drawing.Styles.Design.DrawSampleEventHandler(this.angleBox_DrawSample);
            this.angleBox.Validating += new System.ComponentModel.CancelEventHandler(this.angleBox_Validating);
            this.angleBox.SelectedIndexChanged += new System.EventHandler(this.angleBox_SelectedIndexChanged);
            // 
            // wrapModeBox
            // 
            this.wrapModeBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.wrapModeBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.wrapModeBox.Location = new System.Drawing.Point(136, 408);
            this.wrapModeBox.Name = "wrapModeBox";
            this.wrapModeBox.ProvideDefault = true;
            this.wrapModeBox.SampleNoHighlight = true;
            this.wrapModeBox.Size = new System.Drawing.Size(160, 23);
            this.wrapModeBox.TabIndex = 36;
            this.wrapModeBox.DrawSample += new TorraNor.Drawing.Styles.Design.DrawSampleEventHandler(this.wrapModeBox_DrawSample);
            this.wrapModeBox.SelectedIndexChanged += new System.EventHandler(this.wrapModeBox_SelectedIndexChanged);
            // 
            // wrapModeLabel
            // 
            this.wrapModeLabel.Location = new System.Drawing.Point(16, 408);
            this.wrapModeLabel.Name = "wrapModeLabel";
            this.wrapModeLabel.Size = new System.Drawing.Size(120, 23);
            this.wrapModeLabel.TabIndex = 35;
            this.wrapModeLabel.Text = "WrapMode:";
            // 
            // scaleableAngleBox
            // 
            this.scaleableAngleBox.Location = new System.Drawing.Point(440, 176);
            this.scaleableAngleBox.Name = "scaleableAngleBox";
            this.scaleableAngleBox.Size = new System.Drawing.Size(160, 24);
            this.scaleableAngleBox.TabIndex = 17;
            this.scaleableAngleBox.Text = "ScaleableAngle";
            this.scaleableAngleBox.CheckedChanged += new System.EventHandler(this.scaleableAngleBox_CheckedChanged);
            // 
            // gammaCorrectionBox
            // 
            this.gammaCorrectionBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.gammaCorrectionBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.gammaCorrectionBox.Location = new System.Drawing.Point(432, 408);
            this.gammaCorrectionBox.Name = "gammaCorrectionBox";
            this.gammaCorrectionBox.Size = new System.Drawing.Size(160, 23);
            this.gammaCorrectionBox.TabIndex = 38;
            this.gammaCorrectionBox.SelectedIndexChanged += new System.EventHandler(this.gammaCorrectionBox_SelectedIndexChanged);
            // 
            // gammaCorrectionLabel
            // 
            this.gammaCorrectionLabel.Location = new System.Drawing.Point(312, 408);
            this.gammaCorrectionLabel.Name = "gammaCorrectionLabel";
            this.gammaCorrectionLabel.Size = new System.Drawing.Size(120, 23);
            this.gammaCorrectionLabel.TabIndex = 37;
            this.gammaCorrectionLabel.Text = "GammaCorrection:";
            // 
            // boundsLabel
            // 
            this.boundsLabel.Location = new System.Drawing.Point(16, 336);
            this.boundsLabel.Name = "boundsLabel";
            this.boundsLabel.Size = new System.Drawing.Size(120, 23);
            this.boundsLabel.TabIndex = 26;
            this.boundsLabel.Text = "Bounds:";
            // 
            // xLabel
            // 
            this.xLabel.Location = new System.Drawing.Point(136, 336);
            this.xLabel.Name = "xLabel";
            this.xLabel.Size = new System.Drawing.Size(72, 23);
            this.xLabel.TabIndex = 27;
            this.xLabel.Text = "X:";
            // 
            // widthLabel
            // 
            this.widthLabel.Location = new System.Drawing.Point(136, 368);
            this.widthLabel.Name = "widthLabel";
            this.widthLabel.Size = new System.Drawing.Size(72, 23);
            this.widthLabel.TabIndex = 31;
            this.widthLabel.Text = "Width:";
            // 
            // xBox
            // 
            this.xBox.Location = new System.Drawing.Point(216, 336);
            this.xBox.Name = "xBox";
            this.xBox.Size = new System.Drawing.Size(80, 22);
            this.xBox.TabIndex = 28;
            this.xBox.Text = "";
            this.xBox.Validating += new System.ComponentModel.CancelEventHandler(this.xBox_Validating);
            // 
            // widthBox
            // 
            this.widthBox.Location = new System.Drawing.Point(216, 368);
            this.widthBox.Name = "widthBox";
            this.widthBox.Size = new System.Drawing.Size(80, 22);
            this.widthBox.TabIndex = 32;
            this.widthBox.Text = "";
            this.widthBox.Validating += new System.ComponentModel.CancelEventHandler(this.widthBox_Validating);
            // 
            // yBox
            // 
            this.yBox.Location = new System.Drawing.Point(392, 336);
            this.yBox.Name = "yBox";
            this.yBox.Size = new System.Drawing.Size(80, 22);
            this.yBox.TabIndex = 30;
            this.yBox.Text = "";
            this.yBox.Validating += new System.ComponentModel.CancelEventHandler(this.yBox_Validating);
            // 
            // heightBox
            // 
            this.heightBox.Location = new System.Drawing.Point(392, 368);
            this.heightBox.Name = "heightBox";
            this.heightBox.Size = new System.Drawing.Size(80, 22);
            this.heightBox.TabIndex = 34;
            this.heightBox.Text = "";
            this.heightBox.Validating += new System.ComponentModel.CancelEventHandler(this.heightBox_Validating);
            // 
            // yLabel
            // 
            this.yLabel.Location = new System.Drawing.Point(312, 336);
            this.yLabel.Name = "yLabel";
            this.yLabel.Size = new System.Drawing.Size(72, 23);
            this.yLabel.TabIndex = 29;
            this.yLabel.Text = "Y:";
            // 
            // heightLabel
            // 
            this.heightLabel.Location = new System.Drawing.Point(312, 368);
            this.heightLabel.Name = "heightLabel";
            this.heightLabel.Size = new System.Drawing.Size(72, 23);
            this.heightLabel.TabIndex = 33;
            this.heightLabel.Text = "Height:";
            // 
            // boundsTypeBox
            // 
            this.boundsTypeBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.boundsTypeBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.boundsTypeBox.Location = new System.Drawing.Point(136, 296);
            this.boundsTypeBox.Name = "boundsTypeBox";
            this.boundsTypeBox.ProvideDefault = true;
            this.boundsTypeBox.Size = new System.Drawing.Size(160, 23);
            this.boundsTypeBox.TabIndex = 25;
            this.boundsTypeBox.SelectedIndexChanged += new System.EventHandler(this.boundsTypeBox_SelectedIndexChanged);
            // 
            // boundsTypeLabel
            // 
            this.boundsTypeLabel.Location = new System.Drawing.Point(16, 296);
            this.boundsTypeLabel.Name = "boundsTypeLabel";
            this.boundsTypeLabel.Size = new System.Drawing.Size(120, 23);
            this.boundsTypeLabel.TabIndex = 24;
            this.boundsTypeLabel.Text = "BoundsType:";
            // 
            // focusLabel
            // 
            this.focusLabel.Location = new System.Drawing.Point(16, 216);
            this.focusLabel.Name = "focusLabel";
            this.focusLabel.Size = new System.Drawing.Size(120, 23);
            this.focusLabel.TabIndex = 18;
            this.focusLabel.Text = "Focus:";
            // 
            // focusBox
            // 
            this.focusBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.focusBox.Location = new System.Drawing.Point(312, 216);
            this.focusBox.Name = "focusBox";
            this.focusBox.SampleNoHighlight = true;
            this.focusBox.Size = new System.Drawing.Size(120, 23);
            this.focusBox.TabIndex = 20;
            this.focusBox.Text = "0";
            this.focusBox.DrawSample += new TorraNor.Drawing.Styles.Design.DrawSampleEventHandler(this.focusBox_DrawSample);
            this.focusBox.Validating += new System.ComponentModel.CancelEventHandler(this.focusBox_Validating);
            this.focusBox.SelectedIndexChanged += new System.EventHandler(this.focusBox_SelectedIndexChanged);
            // 
            // focusBar
            // 
            this.focusBar.AutoSize = false;
            this.focusBar.LargeChange = 10;
            this.focusBar.Location = new System.Drawing.Point(136, 216);
            this.focusBar.Maximum = 100;
            this.focusBar.Name = "focusBar";
            this.focusBar.Size = new System.Drawing.Size(160, 24);
            this.focusBar.SmallChange = 5;
            this.focusBar.TabIndex = 19;
            this.focusBar.TickFrequency = 10;
            this.focusBar.Value = 50;
            this.focusBar.Scroll += new System.EventHandler(this.focusBar_Scroll);
            // 
            // focusScaleLabel
            // 
            this.focusScaleLabel.Location = new System.Drawing.Point(16, 248);
            this.focusScaleLabel.Name = "focusScaleLabel";
            this.focusScaleLabel.Size = new System.Drawing.Size(120, 23);
            this.focusScaleLabel.TabIndex = 21;
            this.focusScaleLabel.Text = "FocusScale:";
            // 
            // focusScaleBox
            // 
            this.focusScaleBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.focusScaleBox.Location = new System.Drawing.Point(312, 248);
            this.focusScaleBox.Name = "focusScaleBox";
            this.focusScaleBox.SampleNoHighlight = true;
            this.focusScaleBox.Size = new System.Drawing.Size(120, 23);
            this.focusScaleBox.TabIndex = 23;
            this.focusScaleBox.Text = "0";
            this.focusScaleBox.DrawSample += new TorraNor.Drawing.Styles.Design.DrawSampleEventHandler(this.focusScaleBox_DrawSample);
            this.focusScaleBox.Validating += new System.ComponentModel.CancelEventHandler(this.focusScaleBox_Validating);
            this.focusScaleBox.SelectedIndexChanged += new System.EventHandler(this.focusScaleBox_SelectedIndexChanged);
            // 
            // focusScaleBar
            // 
            this.focusScaleBar.AutoSize = false;
            this.focusScaleBar.LargeChange = 10;
            this.focusScaleBar.Location = new System.Drawing.Point(136, 248);
            this.focusScaleBar.Maximum = 100;
            this.focusScaleBar.Name = "focusScaleBar";
            this.focusScaleBar.Size = new System.Drawing.Size(160, 24);
            this.focusScaleBar.SmallChange = 5;
            this.focusScaleBar.TabIndex = 22;
            this.focusScaleBar.TickFrequency = 10;
            this.focusScaleBar.Value = 100;
            this.focusScaleBar.Scroll += new System.EventHandler(this.focusScaleBar_Scroll);
            // 
            // blendFactorsLabel
            // 
            this.blendFactorsLabel.Location = new System.Drawing.Point(16, 136);
            this.blendFactorsLabel.Name = "blendFactorsLabel";
            this.blendFactorsLabel.Size = new System.Drawing.Size(120, 23);
            this.blendFactorsLabel.TabIndex = 10;
            this.blendFactorsLabel.Text = "BlendFactors:";
            // 
            // blendFactorsButton
            // 
            this.blendFactorsButton.Location = new System.Drawing.Point(136, 136);
            this.blendFactorsButton.Name = "blendFactorsButton";
            this.blendFactorsButton.Size = new System.Drawing.Size(160, 24);
            this.blendFactorsButton.TabIndex = 11;
            this.blendFactorsButton.Text = "Modify...";
            this.blendFactorsButton.Click += new System.EventHandler(this.blendFactorsButton_Click);
            // 
            // gradientColorsButton
            // 
            this.gradientColorsButton.Location = new System.Drawing.Point(432, 136);
            this.gradientColorsButton.Name = "gradientColorsButton";
            this.gradientColorsButton.Size = new System.Drawing.Size(160, 24);
            this.gradientColorsButton.TabIndex = 13;
            this.gradientColorsButton.Text = "Modify...";
            this.gradientColorsButton.Click += new System.EventHandler(this.gradientColorsButton_Click);
            // 
            // gradientColorsLabel
            // 
            this.gradientColorsLabel.Location = new System.Drawing.Point(312, 136);
            this.gradientColorsLabel.Name = "gradientColorsLabel";
            this.gradientColorsLabel.Size = new System.Drawing.Size(120, 23);
            this.gradientColorsLabel.TabIndex = 12;
            this.gradientColorsLabel.Text = "GradientColors:";
            // 
            // LinearGradientBrushStyleControl
            // 
            this.Controls.Add(this.gradientColorsButton);
            this.Controls.Add(this.gradientColorsLabel);
            this.Controls.Add(this.blendFactorsButton);
            this.Controls.Add(this.blendFactorsLabel);
            this.Controls.Add(this.boundsTypeBox);
            this.Controls.Add(this.boundsTypeLabel);
            this.Controls.Add(this.widthBox);
            this.Controls.Add(this.xBox);
            this.Controls.Add(this.boundsLabel);
            this.Controls.Add(this.gammaCorrectionBox);
            this.Controls.Add(this.gammaCorrectionLabel);
            this.Controls.Add(this.scaleableAngleBox);
            this.Controls.Add(this.wrapModeBox);
            this.Controls.Add(this.wrapModeLabel);
            this.Controls.Add(this.angleBox);
            this.Controls.Add(this.angleBar);
            this.Controls.Add(this.gradientTypeLabel);
            this.Controls.Add(this.gradientTypeBox);
            this.Controls.Add(this.endOpacityControl);
            this.Controls.Add(this.endOpacityLabel);
            this.Controls.Add(this.endColorLabel);
            this.Controls.Add(this.endColorButton);
            this.Controls.Add(this.startOpacityControl);
            this.Controls.Add(this.startColorLabel);
            this.Controls.Add(this.startOpacityLabel);
            this.Controls.Add(this.startColorButton);
            this.Controls.Add(this.angleLabel);
            this.Controls.Add(this.xLabel);
            this.Controls.Add(this.widthLabel);
            this.Controls.Add(this.yBox);
            this.Controls.Add(this.heightBox);
            this.Controls.Add(this.yLabel);
            this.Controls.Add(this.heightLabel);
            this.Controls.Add(this.focusLabel);
            this.Controls.Add(this.focusBox);
            this.Controls.Add(this.focusBar);
            this.Controls.Add(this.focusScaleLabel);
            this.Controls.Add(this.focusScaleBox);
            this.Controls.Add(this.focusScaleBar);
            this.Name = "LinearGradientBrushStyleControl";
            this.Size = new System.Drawing.Size(688, 448);
            ((System.ComponentModel.ISupportInitialize)(this.angleBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.focusBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.focusScaleBar)).EndInit();
            this.ResumeLayout(false);

        }
			#endregion

		#endregion

		#region Methods

		/// <summary>
		/// Exposes the edited style to the containing form as a plain BrushStyle.
		/// </summary>
		protected internal override BrushStyle NewValue
		{
			get { return newValue; }
			set
			{
				// Anything that is not a LinearGradientBrushStyle, null included, resets the
				// current instance instead of replacing it. This keeps newValue a usable object of
				// the right type.
				LinearGradientBrushStyle brushStyle = value as LinearGradientBrushStyle;
				if (brushStyle == null)
					newValue.Reset();
				else
					newValue = brushStyle;
			}
		}

		/// <summary>
		/// Attaches help text to each interactive control on the shared ToolTip passed in. Labels
		/// get no tip.
		/// </summary>
		public override void InitializeToolTip(ToolTip toolTip)
		{
			// Multi-line tips are built by joining their lines with the platform newline.
			string newLine = Environment.NewLine;
			toolTip.SetToolTip(this.gradientTypeBox,
				"Select a GradientType");
			toolTip.SetToolTip(this.startColorButton,
				"Click to select a start color");
			toolTip.SetToolTip(this.endColorButton,
				"Click to select an end color");
			toolTip.SetToolTip(this.blendFactorsButton,
				"Modify the BlendFactors. BlendFactors control the proportion of EndColor" + newLine +
				"to StartColor at user defined positions along the gradient line." + newLine +
				"In between these positions, colors are linearly interpolated.");
			toolTip.SetToolTip(this.gradientColorsButton,
				"Modify the GradientColors. GradientColors specify the color at user" + newLine +
				"defined positions along the gradient line. In between these positions," + newLine +
				"colors are linearly interpolated.");
			toolTip.SetToolTip(this.angleBar,
				"Select an angle for the gradient line");
			toolTip.SetToolTip(this.angleBox,
				"Enter an angle, in clockwise degrees, for the gradient line");
			toolTip.SetToolTip(this.scaleableAngleBox,
				"Check to scale the Angle proportionally to the aspect ratio of the fill" + newLine +
				"bounds. If checked, a 45 degree angle will always go from the upper left" + newLine +
				"corner to the lower right corner of the fill bounds, regardless of the" + newLine +
				"aspect ratio.");
			toolTip.SetToolTip(this.focusBar,
				"Select the position of the Focus, a value from 0 through 1 that specifies" + newLine +
				"the center of the gradient as a fraction of the distance along the gradient" + newLine +
				"line. The center of the gradient is where the EndColor appears most strongly.");
			toolTip.SetToolTip(this.focusBox,
				"Enter the position of the Focus, a value from 0 through 1 that specifies" + newLine +
				"the center of the gradient as a fraction of the distance along the gradient" + newLine +
				"line. The center of the gradient is where the EndColor appears most strongly.");
			toolTip.SetToolTip(this.focusScaleBar,
				"Select the proportion of the EndColor that is blended with the StartColor" + newLine +
				"at the Focus position.");
			toolTip.SetToolTip(this.focusScaleBox,
				"Enter a number between 0 and 1 specifying the proportion of the EndColor" + newLine +
				"that is blended with the StartColor at the Focus position.");
			toolTip.SetToolTip(this.boundsTypeBox,
				"Select the method used to specify the gradient rectangle. If Relative is" + newLine +
				"selected, the Bounds is interpreted as multiples of the PixelBounds of the" + newLine +
				"Element drawn. A relative bounds of (0, 0) (1, 1) covers the PixelBounds" + newLine +
				"exactly. If Absolute is selected, the Bounds is interpreted as absolute" + newLine +
				"coordinates.");
			toolTip.SetToolTip(this.xBox,
				"Enter the x coordinate of the upper left coordinate of the gradient rectangle." + newLine +
				"This number is either relative (a multiple of the PixelBounds width offset" + newLine +
				"from the PixelBounds left edge) or absolute, depending on the BoundsType.");
			toolTip.SetToolTip(this.yBox,
				"Enter the y coordinate of the upper left coordinate of the gradient rectangle." + newLine +
				"This number is either relative (a multiple of the PixelBounds height offset" + newLine +
				"from the PixelBounds top edge) or absolute, depending on the BoundsType.");
			toolTip.SetToolTip(this.widthBox,
				"Enter the Width of the gradient rectangle. This number is either relative" + newLine +
			    "(a multiple of the PixelBounds width) or absolute, depending on the BoundsType.");
			toolTip.SetToolTip(this.heightBox,
				"Enter the Height of the gradient rectangle. This number is either relative" + newLine +
				"(a multiple of the PixelBounds height) or absolute, depending on the BoundsType.");
			toolTip.SetToolTip(this.wrapModeBox,
				"Select a WrapMode, which determines how repeated copies of the gradient are" + newLine +
				"tiled when the Bounds is smaller than the area filled.");
			toolTip.SetToolTip(this.gammaCorrectionBox,
				"Select whether to use gamma correction when interpolating colors. Gamma" + newLine +
				"correction generally looks better and has no adverse affect on performance." + newLine +
				"This does not control gamma correction when combining partially transparent" + newLine +
				"pixels with the background; RenderStyle properties control that type of" + newLine +
				"gamma correction.");
		}

		/// <summary>
		/// Copies every property of newValue into the controls, sets which controls are enabled for
		/// the current gradient type, and then asks BrushStyleForm to refresh.
		/// </summary>
		public override void UpdateControls()
		{
			// we must guard against re-entrance because we can set up an infinite
			// recursion loop on some properties.
			if (updatingControls)
				return;
			// Set before any control is touched, because the assignments below raise selection and
			// check events whose handlers would otherwise write half-updated values back.
			updatingControls = true;

			this.gradientTypeBox.Value = newValue.GradientType;

			// Focus and FocusScale only apply to the triangular and bell shapes, so all six focus
			// controls share the enabled state of the focus bar.
			this.focusBar.Enabled =
				this.newValue.GradientType == GradientType.TwoColorTriangular ||
				this.newValue.GradientType == GradientType.TwoColorBell;
			this.focusLabel.Enabled = this.focusBar.Enabled;
			this.focusBox.Enabled = this.focusBar.Enabled;
			this.focusScaleLabel.Enabled = this.focusBar.Enabled;
			this.focusScaleBar.Enabled = this.focusBar.Enabled;
			this.focusScaleBox.Enabled = this.focusBar.Enabled;

            // When an angle is set, the combo box shows its exact text with no list item selected,
            // and the bar gets the truncated integer; for example, 37.5 shows as 37 on the bar.
            // When unset, the Default entry is selected and the bar is zeroed.
            if (this.newValue.AngleIsSet)
            {
                this.angleBar.Value = (int)this.newValue.Angle;
                this.angleBox.SelectedIndex = -1;
                this.angleBox.Text = this.newValue.Angle.ToString();
                this.scaleableAngleBox.Enabled = true;
            }
            else
            {
                this.angleBox.SelectedIndex = 0;
                this.angleBar.Value = 0;
                this.scaleableAngleBox.Enabled = false;
            }
            this.scaleableAngleBox.Checked = this.newValue.ScaleableAngle;

			this.boundsTypeBox.Value = this.newValue.BoundsType;
			// ScaleableAngle is offered only for relative bounds with a set angle. This line
			// overrides the enabling done in the angle branch above.
			if (this.newValue.BoundsType == BrushBoundsType.Absolute)
				this.scaleableAngleBox.Enabled = false;

            // Fractions map to the 0 to 100 bars by multiplying by 100 and truncating; for
            // example, Focus 0.33 gives 33. The unset positions, 50 for Focus and 100 for
            // FocusScale, match the designer's initial bar values.
            if (this.newValue.FocusIsSet)
            {
                this.focusBar.Value = (int)(this.newValue.Focus * 100);
                this.focusBox.SelectedIndex = -1;
                this.focusBox.Text = this.newValue.Focus.ToString();
            }
            else
            {
                this.focusBox.SelectedIndex = 0;
                this.focusBar.Value = 50;
            }
            if (this.newValue.FocusScaleIsSet)
            {
                this.focusScaleBar.Value = (int)(this.newValue.FocusScale * 100);
                this.focusScaleBox.SelectedIndex = -1;
                this.focusScaleBox.Text = this.newValue.FocusScale.ToString();
            }
            else
            {
                this.focusScaleBox.SelectedIndex = 0;
                this.focusScaleBar.Value = 100;
            }

            // Bounds are shown as plain numbers whatever the BoundsType; only their meaning
            // changes with it.
            RectangleF b = this.newValue.Bounds;
            this.xBox.Text = b.X.ToString();
            this.yBox.Text = b.Y.ToString();
            this.widthBox.Text = b.Width.ToString();
            this.heightBox.Text = b.Height.ToString();

            // ColorSelected false marks a color as unset. The button's displayed color falls back
            // to the style default only when firstLoad is true; otherwise it keeps whatever color
            // it last showed.
            if (this.newValue.StartColorIsSet)
            {
                startColorButton.SelectedColor = this.newValue.StartColor;
                startColorButton.ColorSelected = true;
            }
            else
            {
                if (this.firstLoad)
                    startColorButton.SelectedColor = LinearGradientBrushStyle.DefaultStartColor;
                startColorButton.ColorSelected = false;
            }
            if (this.newValue.EndColorIsSet)
            {
                endColorButton.SelectedColor = this.newValue.EndColor;
                endColorButton.ColorSelected = true;
            }
            else
            {
                if (this.firstLoad)
                    endColorButton.SelectedColor = LinearGradientBrushStyle.DefaultEndColor;
                endColorButton.ColorSelected = false;
            }
            this.startOpacityControl.Opacity = this.newValue.StartOpacity;
            this.endOpacityControl.Opacity = this.newValue.EndOpacity;
            // The start and end color and opacity controls are all disabled for MultipleColor,
            // which takes its colors from GradientColors instead.
            startColorLabel.Enabled = startColorButton.Enabled = !(newValue.GradientType == GradientType.MultipleColor);
            startOpacityLabel.Enabled = startOpacityControl.Enabled = startColorButton.Enabled;
            endColorLabel.Enabled = startColorButton.Enabled;
            endColorButton.Enabled = startColorButton.Enabled;
            endOpacityLabel.Enabled = startColorButton.Enabled;
            endOpacityControl.Enabled = startColorButton.Enabled;

            // BlendFactors can be edited only for TwoColor, and GradientColors only for
            // MultipleColor.
            this.blendFactorsButton.Enabled = (this.newValue.GradientType == GradientType.TwoColor);
            this.blendFactorsLabel.Enabled = this.blendFactorsButton.Enabled;

            this.gradientColorsButton.Enabled = (this.newValue.GradientType == GradientType.MultipleColor);
            this.gradientColorsLabel.Enabled = this.gradientColorsButton.Enabled;

            // A null value represents the unset state in both the wrap mode list and the gamma
            // list.
            if (newValue.WrapModeIsSet)
                this.wrapModeBox.Value = newValue.WrapMode;
            else
                this.wrapModeBox.Value = null;
            // Repaints so that the owner-drawn wrap samples, which are built from newValue,
            // reflect the current style even when the selection did not change.
            this.wrapModeBox.Invalidate();

            if (newValue.GammaCorrectionIsSet)
                this.gammaCorrectionBox.Value = newValue.GammaCorrection;
            else
                this.gammaCorrectionBox.Value = null;

            // Cleared before the form refresh so that later user actions are handled again.
            this.updatingControls = false;

            this.BrushStyleForm.UpdateControls();
        }

        /// <summary>
        /// On this panel, only the two opacity controls hold error state.
        /// </summary>
        protected internal override void ClearErrors()
        {
            this.startOpacityControl.ClearErrors();
            this.endOpacityControl.ClearErrors();
        }

        /// <summary>
        /// Stores the chosen type at once through the full read-back in UpdateNewValue.
        /// </summary>
        private void gradientTypeBox_SelectedIndexChanged(object sender, EventArgs e)
		{
            this.UpdateNewValue();
		}

		/// <summary>
		/// Previews each gradient type with a new style sized to the item rectangle in absolute
		/// coordinates, independent of the user's current settings.
		/// </summary>
		private void gradientTypeBox_DrawSample(object sender, DrawSampleEventArgs e)
		{
            GradientType type = (GradientType)e.Item;
			LinearGradientBrushStyle brushStyle =
				new LinearGradientBrushStyle(e.Bounds, BrushBoundsType.Absolute, type);
			// A MultipleColor style needs color stops to show anything, so four fixed stops spread
			// from 0 to 1 are added for the sample.
			if (type == GradientType.MultipleColor)
			{
                GradientColor[] gradientColors = new GradientColor[]
                    {
						new GradientColor(0, Color.Red),
						new GradientColor(.33f, Color.Green),
						new GradientColor(.66f, Color.Blue),
						new GradientColor(1, Color.Aqua)
                    };
                brushStyle.GradientColors.AddRange(gradientColors);
			}
			// The brush is disposed as soon as the item has been painted.
			using (Brush brush = brushStyle.ToBrush())
			{
                e.Graphics.FillRectangle(brush, e.Bounds);
			}
		}

		/// <summary>
		/// The bar writes its integer into the combo text, and UpdateNewValue parses that text, so
		/// the combo text is the one place the angle is read from. For example, bar 135 gives the
		/// text 135 and then Angle 135.
		/// </summary>
		private void angleBar_Scroll(object sender, EventArgs e)
		{
			if (updatingControls)
				return;

			this.angleBox.Text = this.angleBar.Value.ToString();
			this.UpdateNewValue();
        }

		private void angleBox_SelectedIndexChanged(object sender, EventArgs e)
		{
            if (updatingControls)
                return;

			this.UpdateNewValue();
		}

		/// <summary>
		/// Commits a typed angle when focus leaves the box.
		/// </summary>
		private void angleBox_Validating(object sender, CancelEventArgs e)
		{
			this.UpdateNewValue();
		}

		/// <summary>
		/// Only float items get a preview; the Default string entry is skipped. The clone keeps the
		/// user's type and colors while the sample's bounds, angle and wrap mode are overridden, so
		/// newValue itself is not modified.
		/// </summary>
		private void angleBox_DrawSample(object sender, DrawSampleEventArgs e)
		{
			if (!(e.Item is float))
				return;

			LinearGradientBrushStyle brushStyle =
				(LinearGradientBrushStyle)newValue.Clone();
			brushStyle.Bounds = e.Bounds;
			brushStyle.BoundsType = BrushBoundsType.Absolute;
			brushStyle.Angle = (float)e.Item;
	        // TileFlipXY mirrors each repeated tile, so parts of the sample beyond the gradient
	        // line still blend continuously.
	        brushStyle.WrapMode = WrapMode.TileFlipXY;
			using (Brush brush = brushStyle.ToBrush())
			{
				e.Graphics.FillRectangle(brush, e.Bounds);
			}
        }

        /// <summary>
        /// Unlike the scroll handlers, this one has no updatingControls check and depends only on
        /// UpdateNewValue's own early-return condition.
        /// </summary>
        private void scaleableAngleBox_CheckedChanged(object sender, EventArgs e)
        {
            this.UpdateNewValue();
        }

        /// <summary>
        /// Bar positions 0 to 100 become fractions, for example 25 becomes 0.25. The fraction is
        /// written as text in the current culture, and ParseFraction reads it back with the same
        /// culture.
        /// </summary>
        private void focusBar_Scroll(object sender, EventArgs e)
        {
			if (updatingControls)
				return;

            float focus = this.focusBar.Value / 100f;
            this.focusBox.Text = focus.ToString();
            this.UpdateNewValue();
        }

        private void focusBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (updatingControls)
                return;

			this.UpdateNewValue();
        }

		/// <summary>
		/// Commits typed focus text when focus leaves the box. Input outside 0 through 1 leaves
		/// Focus unchanged.
		/// </summary>
		private void focusBox_Validating(object sender, CancelEventArgs e)
		{
			this.UpdateNewValue();
		}

		/// <summary>
		/// Uses the same cloning preview as the angle list and varies only Focus.
		/// </summary>
		private void focusBox_DrawSample(object sender, DrawSampleEventArgs e)
		{
			if (!(e.Item is float))
				return;

			LinearGradientBrushStyle brushStyle =
				(LinearGradientBrushStyle)newValue.Clone();
			brushStyle.Bounds = e.Bounds;
            brushStyle.BoundsType = BrushBoundsType.Absolute;
            brushStyle.Focus = (float)e.Item;
			using (Brush brush = brushStyle.ToBrush())
			{
				e.Graphics.FillRectangle(brush, e.Bounds);
			}
        }

        /// <summary>
        /// Mirrors the focus bar: position 75 becomes FocusScale 0.75 by way of the combo text.
        /// </summary>
        private void focusScaleBar_Scroll(object sender, EventArgs e)
        {
			if (updatingControls)
				return;

			float focusScale = this.focusScaleBar.Value / 100f;
			this.focusScaleBox.Text = focusScale.ToString();
			this.UpdateNewValue();
        }

		private void focusScaleBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (updatingControls)
				return;

			this.UpdateNewValue();
		}

		private void focusScaleBox_Validating(object sender, CancelEventArgs e)
		{
			this.UpdateNewValue();
		}

		/// <summary>
		/// Uses the same cloning preview again and varies only FocusScale.
		/// </summary>
		private void focusScaleBox_DrawSample(object sender, DrawSampleEventArgs e)
		{
			if (!(e.Item is float))
				return;

			LinearGradientBrushStyle brushStyle =
				(LinearGradientBrushStyle)newValue.Clone();
			brushStyle.Bounds = e.Bounds;
			brushStyle.BoundsType = BrushBoundsType.Absolute;
			brushStyle.FocusScale = (float)e.Item;
			using (Brush brush = brushStyle.ToBrush())
			{
				e.Graphics.FillRectangle(brush, e.Bounds);
			}
        }

		/// <summary>
		/// Switching the bounds type rescales the existing rectangle by 100. For example, relative
		/// (0, 0, 1, 1) becomes absolute (0, 0, 100, 100), and dividing converts it back. Picking
		/// the type already in use leaves Bounds as it is.
		/// </summary>
		private void boundsTypeBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The comparisons below need the old type still stored in newValue. UpdateNewValue,
			// called last, then stores the new type.
			BrushBoundsType newSelectBoundsType = (BrushBoundsType)this.boundsTypeBox.Value;
			Vector oldLocation = newValue.Bounds.Location;
			FSize oldSize = newValue.Bounds.Size;
			if (newSelectBoundsType == BrushBoundsType.Absolute &&
				newValue.BoundsType == BrushBoundsType.Relative)
			{
				newValue.Bounds = new RectangleF(oldLocation * 100, oldSize * 100);
			}
			else if (newSelectBoundsType == BrushBoundsType.Relative &&
				newValue.BoundsType == BrushBoundsType.Absolute)
			{
				newValue.Bounds = new RectangleF(oldLocation / 100, oldSize / 100);
			}
			this.UpdateNewValue();
		}

		/// <summary>
		/// Edits one component of Bounds directly, because UpdateNewValue never reads the four
		/// bounds boxes. The other three components are kept from the current rectangle.
		/// </summary>
		private void xBox_Validating(object sender, CancelEventArgs e)
		{
			RectangleF oldBounds = newValue.Bounds;
			newValue.Bounds = new RectangleF(
				ParseCoordinate(sender, oldBounds.X, false),
				oldBounds.Y,
				oldBounds.Width,
				oldBounds.Height);
			this.BrushStyleForm.UpdateControls();
		}

		private void yBox_Validating(object sender, CancelEventArgs e)
		{
			RectangleF oldBounds = newValue.Bounds;
			newValue.Bounds = new RectangleF(
				oldBounds.X,
				ParseCoordinate(sender, oldBounds.Y, false),
				oldBounds.Width,
				oldBounds.Height);
			this.BrushStyleForm.UpdateControls();
		}

		/// <summary>
		/// Width is parsed as positive, so negative or zero input keeps the old width; the same
		/// rule applies to height.
		/// </summary>
		private void widthBox_Validating(object sender, CancelEventArgs e)
		{
			RectangleF oldBounds = newValue.Bounds;
			newValue.Bounds = new RectangleF(
				oldBounds.X,
				oldBounds.Y,
				ParseCoordinate(sender, oldBounds.Width, true),
				oldBounds.Height);
			this.BrushStyleForm.UpdateControls();
		}

		private void heightBox_Validating(object sender, CancelEventArgs e)
		{
			RectangleF oldBounds = newValue.Bounds;
			newValue.Bounds = new RectangleF(
				oldBounds.X,
				oldBounds.Y,
				oldBounds.Width,
				ParseCoordinate(sender, oldBounds.Height, true));
			this.BrushStyleForm.UpdateControls();
		}

		/// <summary>
		/// Parses the sender's text with the current culture and returns oldValue if parsing fails.
		/// When positive is set, no sign is allowed and zero is refused; for example, -5 and 0 both
		/// return oldValue, while 2.5e1 returns 25.
		/// </summary>
		private float ParseCoordinate(object sender, float oldValue, bool positive)
		{
			TextBox textBox = (TextBox)sender;
			double result;
			NumberStyles styles = NumberStyles.AllowLeadingWhite |
				NumberStyles.AllowTrailingWhite |
				NumberStyles.AllowDecimalPoint |
				NumberStyles.AllowLeadingSign |
				NumberStyles.AllowExponent;
			if (positive)
				styles &= ~NumberStyles.AllowLeadingSign;
			bool success = double.TryParse(textBox.Text, styles, NumberFormatInfo.CurrentInfo, out result);
			if (positive)
				result = Math.Abs(result);
			if (!success || (positive && result == 0))
				return oldValue;
			return (float)result;
		}

		/// <summary>
		/// Each color or opacity change rereads the whole panel through UpdateNewValue.
		/// </summary>
		private void startColorButton_SelectedColorChanged(object sender, EventArgs e)
		{
			UpdateNewValue();
		}

		private void startOpacityControl_OpacityChanged(object sender, EventArgs e)
		{
			UpdateNewValue();
		}

		private void endColorButton_SelectedColorChanged(object sender, EventArgs e)
		{
			UpdateNewValue();
		}

		private void endOpacityControl_OpacityChanged(object sender, EventArgs e)
		{
			UpdateNewValue();
		}

		/// <summary>
		/// Sorts the style's factors in place, then gives the dialog an array copy, so cancelling
		/// leaves the list sorted but otherwise unchanged. The dialog also receives the live style.
		/// </summary>
		private void blendFactorsButton_Click(object sender, EventArgs e)
		{
            newValue.BlendFactors.Sort();
            BlendFactor[] blendFactors = new BlendFactor[newValue.BlendFactors.Count];
            newValue.BlendFactors.CopyTo(blendFactors, 0);
            using (BlendFactorsForm form = new BlendFactorsForm())
            {
                form.BlendFactors = blendFactors;
                form.BrushStyle = this.newValue;
                DialogResult result = this.BrushStyleForm.EditorService.ShowDialog(form);
                if (result != DialogResult.OK)
                    return;

                // On OK the list is cleared and refilled. A result of fewer than two factors, or
                // of exactly two with values 0 and 1, is stored as an empty list.
                blendFactors = form.BlendFactors;
                newValue.BlendFactors.Clear();
                if (blendFactors.Length > 2 || (blendFactors.Length == 2 && (blendFactors[0].Value != 0 || blendFactors[1].Value != 1)))
                    newValue.BlendFactors.AddRange(blendFactors);
            }
            // Reached only after OK, so the controls are refreshed from the new list.
            UpdateControls();
        }

        /// <summary>
        /// Works like the blend factors dialog: the colors are sorted in place, a copy is edited,
        /// and only OK replaces them.
        /// </summary>
        private void gradientColorsButton_Click(object sender, EventArgs e)
		{
            newValue.GradientColors.Sort();
            GradientColor[] gradientColors = new GradientColor[newValue.GradientColors.Count];
            newValue.GradientColors.CopyTo(gradientColors, 0);
            using (GradientColorsForm form = new GradientColorsForm())
            {
                form.GradientColors = gradientColors;
                form.BrushStyle = this.newValue;
                DialogResult result = this.BrushStyleForm.EditorService.ShowDialog(form);
                if (result != DialogResult.OK)
                    return;

                gradientColors = form.GradientColors;
                newValue.GradientColors.Clear();
                // Fewer than two stops, or exactly two stops with White then Black, are stored as
                // an empty list.
                if (gradientColors.Length > 2 || (gradientColors.Length == 2 && (gradientColors[0].Color != Color.White || gradientColors[1].Color != Color.Black)))
                    newValue.GradientColors.AddRange(gradientColors);
            }
            UpdateControls();
        }

		private void wrapModeBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateNewValue();
		}

		/// <summary>
		/// Shows a 2 by 2 repetition. Each item dimension is rounded up to even, for example width
		/// 31 gives halfWidth 16 and a 32-wide fill, and the gradient bounds cover only the
		/// top-left quarter, so the chosen wrap mode decides how the other three quarters look.
		/// </summary>
		private void wrapModeBox_DrawSample(object sender, DrawSampleEventArgs e)
		{
			if (!(e.Item is WrapMode))
				return;

			// Antialiasing is set on the item's Graphics before the sample is filled.
			e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

			WrapMode wrapMode = (WrapMode)e.Item;
            int halfWidth = (e.Bounds.Width + 1) / 2;
            int halfHeight = (e.Bounds.Height + 1) / 2;
            Rectangle newBounds = new Rectangle(e.Bounds.Location,
                new Size(2 * halfWidth, 2 * halfHeight));

			LinearGradientBrushStyle brushStyle =
				(LinearGradientBrushStyle)newValue.Clone();
            brushStyle.Bounds = new Rectangle(newBounds.X, newBounds.Y, halfWidth, halfHeight);
			brushStyle.BoundsType = BrushBoundsType.Absolute;
			brushStyle.WrapMode = wrapMode;
			using (Brush brush = brushStyle.ToBrush())
			{
				e.Graphics.FillRectangle(brush, newBounds);
			}
		}

		private void gammaCorrectionBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateNewValue();
		}

		/// <summary>
		/// Rebuilds newValue from every editable control except the bounds boxes, in a fixed order,
		/// then asks BrushStyleForm to refresh. It returns early while the form reports that it is
		/// updating controls, or before newValue exists.
		/// </summary>
		private void UpdateNewValue()
		{
            if (this.BrushStyleForm.UpdatingControls || newValue == null)
                return;

			// If no gradient type is selected, the type falls back to TwoColor.
			object newValueObject = this.gradientTypeBox.Value;
			if (newValueObject == null)
				newValue.GradientType = GradientType.TwoColor;
			else
				newValue.GradientType = (GradientType)newValueObject;

      // The Default text resets the angle. Text that fails to parse leaves the previous angle in
      // place; for example, abc changes nothing, while -30 stores -30.
      if (this.angleBox.Text == Strings.DefaultString)
          newValue.ResetAngle();
			else
			{
				double result;
				bool success = double.TryParse(this.angleBox.Text,
					NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
				    NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign |
				    NumberStyles.AllowExponent, NumberFormatInfo.CurrentInfo, out result);
                if (success)
                    newValue.Angle = (float)result;
			}
			newValue.ScaleableAngle = this.scaleableAngleBox.Checked;

			// A null selection keeps the bounds type already stored.
			newValue.BoundsType = (BrushBoundsType)(this.boundsTypeBox.Value ?? newValue.BoundsType);

            // Focus and FocusScale follow the same pattern as the angle, with ParseFraction
            // keeping the old value for text outside 0 through 1.
            if (this.focusBox.Text == Strings.DefaultString)
                newValue.ResetFocus();
            else
                newValue.Focus = ParseFraction(this.focusBox, newValue.Focus);

            if (this.focusScaleBox.Text == Strings.DefaultString)
                newValue.ResetFocusScale();
            else
                newValue.FocusScale = ParseFraction(this.focusScaleBox, newValue.FocusScale);

			// When a color button is unselected, the color is reset to unset rather than taken
			// from the color the button is displaying.
			if (this.startColorButton.ColorSelected)
				newValue.StartColor = this.startColorButton.SelectedColor;
			else
				newValue.ResetStartColor();
			if (this.endColorButton.ColorSelected)
				newValue.EndColor = this.endColorButton.SelectedColor;
			else
				newValue.ResetEndColor();
			newValue.StartOpacity = this.startOpacityControl.Opacity;
			newValue.EndOpacity = this.endOpacityControl.Opacity;

			// A null wrap mode or gamma selection resets that property instead of storing a value.
			newValueObject = this.wrapModeBox.Value;
			if (newValueObject == null)
				newValue.ResetWrapMode();
			else
				newValue.WrapMode = (WrapMode)newValueObject;

			newValueObject = this.gammaCorrectionBox.Value;
			if (newValueObject == null)
				newValue.ResetGammaCorrection();
			else
				newValue.GammaCorrection = (bool)newValueObject;

			this.BrushStyleForm.UpdateControls();
        }

        /// <summary>
        /// No sign is accepted, so negative text fails to parse. Values outside 0 through 1
        /// inclusive are also refused; for example, 1.5 returns oldValue and .75 returns 0.75.
        /// </summary>
        private float ParseFraction(ComboBox box, float oldValue)
        {
            double fraction;
            bool success = double.TryParse(box.Text,
                NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
                NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent,
                NumberFormatInfo.CurrentInfo, out fraction);
            if (success && fraction >= 0 && fraction <= 1)
                return (float)fraction;

            return oldValue;
        }

        /// <summary>
        /// Builds the sample brush from a clone of the edited style, sized to r.
        /// </summary>
        internal override Brush GetSampleBrush(Rectangle r)
        {
            return ((LinearGradientBrushStyle)newValue.Clone()).ToBrush(r);
        }

		#endregion
    }
}

/*
 * A modal editor for an ArrowCap: it pairs a track bar with a text box for each of WidthScale,
 * Width, Height and MiddleInset, and adds a Filled check box and combo boxes for StartCap, EndCap
 * and StrokeJoin. Values flow two ways. UpdateControls copies the cap into every control. Scroll
 * and selection handlers write the cap from one control, and text box Validating handlers parse
 * the text before writing it. The updatingControls flag stops those writes from feeding back into
 * UpdateControls. The preview Paint handler draws a line ending in the cap and disables OK
 * whenever drawing throws.
 */
namespace TorraNor.Drawing.Styles.Design
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;

    /// <summary>
    /// Dialog for editing an ArrowCap.
    /// </summary>
    internal class CustomCapForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Minimum value for WidthScale
        /// </summary>
        private const float minScale = 1.0f;

        /// <summary>
        /// Maximum value for WidthScale
        /// </summary>
        private const float maxScale = 5.0f;

        /// <summary>
        /// Amount added to and subtracted from Width when WidthBar set to 0 and 1.
        /// </summary>
        private const float widthRange = 20.0f;

        /// <summary>
        /// Amount added to and subtracted from Height when HeightBar set to 0 and 1.
        /// </summary>
        private const float heightRange = 20.0f;

        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.ToolTip toolTip;
        private System.ComponentModel.IContainer components;
        private SampleControl sampleControl;
        private System.Windows.Forms.Label widthScaleLabel;
        private System.Windows.Forms.TextBox widthScaleBox;
        private System.Windows.Forms.Label baseInsetLabel;
        private System.Windows.Forms.TextBox baseInsetBox;
        private System.Windows.Forms.Label widthLabel;
        private System.Windows.Forms.TextBox widthBox;
        private System.Windows.Forms.Label heightLabel;
        private System.Windows.Forms.TextBox heightBox;
        private System.Windows.Forms.Label middleInsetLabel;
        private System.Windows.Forms.TextBox middleInsetBox;
        private System.Windows.Forms.CheckBox filledBox;
        private EnumComboBox strokeJoinBox;
        private System.Windows.Forms.Label startCapLabel;
        private EnumComboBox startCapBox;
        private System.Windows.Forms.Label endCapLabel;
        private EnumComboBox endCapBox;
        private System.Windows.Forms.Label strokeJoinLabel;
        private System.Windows.Forms.TrackBar widthScaleBar;
        private System.Windows.Forms.TrackBar widthBar;
        private System.Windows.Forms.TrackBar middleInsetBar;
        private System.Windows.Forms.TrackBar heightBar;
        private System.Windows.Forms.Label problemLabel;
        private System.Windows.Forms.Label problemValueLabel;
        private System.Windows.Forms.ErrorProvider errorProvider;
        private System.Windows.Forms.Button resetButton;

        /// <summary>
        /// True while the controls are being filled from the ArrowCap.
        /// </summary>
        private bool updatingControls;

        /// <summary>
        /// The ArrowCap being edited.
        /// </summary>
        private ArrowCap cap = new ArrowCap(1f, 1f);

        /// <summary>
        /// Creates a CustomCapForm.
        /// </summary>
        public CustomCapForm()
        {
            // This replaces the cap created by the field initializer with a parameterless ArrowCap
            // before any control reads it.
            cap = new ArrowCap();

            // The flag stays set through InitializeComponent and the combo box setup. Any
            // SelectedIndexChanged raised here still writes to cap, but the UpdateControls call
            // inside that handler returns at once.
            updatingControls = true;
            InitializeComponent();

            // These run after InitializeComponent, so they override the designer's ProvideDefault
            // = true for all three boxes.
            startCapBox.ProvideDefault = false;
            startCapBox.EnumType = typeof(LineCap);
            EliminateInvalidCaps(startCapBox);

            endCapBox.ProvideDefault = false;
            endCapBox.EnumType = typeof(LineCap);
            EliminateInvalidCaps(endCapBox);

            strokeJoinBox.ProvideDefault = false;
            strokeJoinBox.EnumType = typeof(LineJoin);

            updatingControls = false;
        }

        /// <summary>
        /// Eliminates invalid line caps from being displayed in the listbox.
        /// </summary>
        /// <param name="box"></param>
        private void EliminateInvalidCaps(EnumComboBox box)
        {
            // Only these four LineCap members are offered, so the start and end cap lists never
            // show the other LineCap values.
            box.LimitTo(
                LineCap.Flat,
                LineCap.Round,
                LineCap.Triangle,
                LineCap.Square
            );
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components owns the tool tip and the error provider, which were both created with it
            // in InitializeComponent.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Gets or sets the edited ArrowCap
        /// </summary>
        public ArrowCap CustomCap
        {
            get { return cap; }
            // Assigning a new cap does not refresh the controls. They are filled from it in
            // OnLoad, or at the next UpdateControls call if the form is already loaded.
            set { cap = value; }
        }

        #region Private Methods

        /// <summary>
        /// Gets the minimum inset value, determined by the current height.
        /// </summary>
        private float MiddleInsetMin
        {
            // The lower bound is always heightRange below Height, so the inset slider spans
            // exactly 20 units ending at Height. For example, Height 3 gives a range from -17 to
            // 3.
            get { return cap.Height - heightRange; }
        }

        /// <summary>
        /// Converts the trackbar value into something between 0 and 1.
        /// </summary>
        /// <param name="bar"></param>
        /// <returns></returns>
        private static float BarValue(TrackBar bar)
        {
            // This maps the bar position linearly onto 0..1. For example, value 110 on a 0..200
            // bar gives 0.55. Every bar here uses the default Minimum of 0 and a positive Maximum,
            // so the divisor is never zero.
            return ((float)(bar.Value - bar.Minimum) / (bar.Maximum - bar.Minimum));
        }

        /// <summary>
        /// Applies a value between 0 and 1 to a trackbar.
        /// </summary>
        /// <param name="bar"></param>
        /// <param name="value"></param>
        private static void SetBarValue(TrackBar bar, float value)
        {
            // Negative inputs pin to Minimum. Inputs above 1 are capped after scaling, below.
            if (value < 0)
            {
                value = 0;
            }

            // The cast truncates the result. For example, 0.25 on widthScaleBar (0..400) gives
            // 100, and 0.6 on widthBar (0..200) gives 120.
            int slide = (int)(bar.Minimum + value * (bar.Maximum - bar.Minimum));

            // TrackBar.Value throws if it is given a value above Maximum, so cap values beyond a
            // slider's span pin the bar at its end. The text box still shows the true value.
            if (slide > bar.Maximum)
            {
                slide = bar.Maximum;
            }

            bar.Value = slide;
        }

        #endregion

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // This fills the controls from whatever cap was assigned before the form was shown.
            // The constructor has already cleared updatingControls by this point.
            UpdateControls();
        }

        /// <summary>
        /// Reads in information from the ArrowCap and applies it to the 
        /// controls.
        /// </summary>
        private void UpdateControls()
        {
            // Setting Checked, Text or combo Value below raises events whose handlers call back
            // into this method, so the flag prevents recursion.
            if (updatingControls)
            {
                return;
            }

            updatingControls = true;

            // A change here raises filledBox_CheckedChanged, which rewrites cap.Filled with the
            // same value and toggles which controls are enabled.
            filledBox.Checked = cap.Filled;

            widthScaleBox.Text = cap.WidthScale.ToString();
            // WidthScale 2 maps to (2 - 1) / 4 = 0.25, which puts widthScaleBar at 100 of 400.
            SetBarValue(widthScaleBar, (cap.WidthScale - minScale) / (maxScale - minScale));

            widthBox.Text = cap.Width.ToString();
            // Width 0 sits at the bar's midpoint, and the bar spans -10 to 10. For example, Width
            // 2 gives 0.6, which is position 120.
            SetBarValue(widthBar, cap.Width / widthRange + 0.5f);

            heightBox.Text = cap.Height.ToString();
            SetBarValue(heightBar, cap.Height / heightRange + 0.5f);

            middleInsetBox.Text = cap.MiddleInset.ToString();
            // Because MiddleInsetMin is Height - 20, sliderRange is always 20. For example, Height
            // 3 and MiddleInset 0 give (0 + 17) / 20 = 0.85, which is position 170.
            float sliderRange = cap.Height - MiddleInsetMin;
            SetBarValue(middleInsetBar, (cap.MiddleInset - MiddleInsetMin) / sliderRange);

            // Setting Value may raise SelectedIndexChanged. Its handler writes the same value back
            // into the cap, and its UpdateControls call returns early.
            startCapBox.Value = cap.StartCap;
            endCapBox.Value = cap.EndCap;
            strokeJoinBox.Value = cap.StrokeJoin;

            updatingControls = false;

            // This queues a repaint so the preview and the problem label reflect the refreshed
            // cap.
            sampleControl.Invalidate();
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// filledBox.Checked is set before its handler is attached, so no CheckedChanged fires
        /// here. The cap, start cap and join controls therefore start disabled until a later check
        /// change enables them.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            cancelButton = new System.Windows.Forms.Button();
            okButton = new System.Windows.Forms.Button();
            toolTip = new System.Windows.Forms.ToolTip(components);
            sampleControl = new TorraNor.Drawing.Styles.Design.SampleControl();
            strokeJoinBox = new TorraNor.Drawing.Styles.Design.EnumComboBox();
            startCapBox = new TorraNor.Drawing.Styles.Design.EnumComboBox();
            endCapBox = new TorraNor.Drawing.Styles.Design.EnumComboBox();
            widthScaleBar = new System.Windows.Forms.TrackBar();
            filledBox = new System.Windows.Forms.CheckBox();
            problemLabel = new System.Windows.Forms.Label();
            problemValueLabel = new System.Windows.Forms.Label();
            widthScaleBox = new System.Windows.Forms.TextBox();
            widthBox = new System.Windows.Forms.TextBox();
            heightBox = new System.Windows.Forms.TextBox();
            middleInsetBox = new System.Windows.Forms.TextBox();
            widthBar = new System.Windows.Forms.TrackBar();
            heightBar = new System.Windows.Forms.TrackBar();
            middleInsetBar = new System.Windows.Forms.TrackBar();
            resetButton = new System.Windows.Forms.Button();
            widthScaleLabel = new System.Windows.Forms.Label();
            baseInsetLabel = new System.Windows.Forms.Label();
            baseInsetBox = new System.Windows.Forms.TextBox();
            widthLabel = new System.Windows.Forms.Label();
            heightLabel = new System.Windows.Forms.Label();
            middleInsetLabel = new System.Windows.Forms.Label();
            strokeJoinLabel = new System.Windows.Forms.Label();
            startCapLabel = new System.Windows.Forms.Label();
            endCapLabel = new System.Windows.Forms.Label();
            errorProvider = new System.Windows.Forms.ErrorProvider(components);
            ((System.ComponentModel.ISupportInitialize)(widthScaleBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(widthBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(heightBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(middleInsetBar)).BeginInit();
            SuspendLayout();
            // 
            // cancelButton
            // 
            cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            cancelButton.Location = new System.Drawing.Point(496, 432);
            cancelButton.Name = "cancelButton";
            cancelButton.TabIndex = 25;
            cancelButton.Text = "Cancel";
            // 
            // okButton
            // 
            okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            okButton.Location = new System.Drawing.Point(416, 432);
            okButton.Name = "okButton";
            okButton.TabIndex = 24;
            okButton.Text = "OK";
            // 
            // sampleControl
            // 
            sampleControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            sampleControl.Location = new System.Drawing.Point(336, 16);
            sampleControl.Name = "sampleControl";
            sampleControl.ShowContextMenu = false;
            sampleControl.Size = new System.Drawing.Size(312, 408);
            sampleControl.TabIndex = 23;
            toolTip.SetToolTip(sampleControl, "A preview of the CustomCap");
            sampleControl.Paint += sampleControl_Paint;
            // 
            // strokeJoinBox
            // 
            strokeJoinBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            strokeJoinBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            strokeJoinBox.Enabled = false;
            strokeJoinBox.Location = new System.Drawing.Point(104, 288);
            strokeJoinBox.Name = "strokeJoinBox";
            strokeJoinBox.ProvideDefault = true;
            strokeJoinBox.SampleBorder = false;
            strokeJoinBox.Size = new System.Drawing.Size(152, 23);
            strokeJoinBox.TabIndex = 18;
            toolTip.SetToolTip(strokeJoinBox, "Select a LineJoin value, which specifies how consecutive lines are joined");
            strokeJoinBox.DrawSample += strokeJoinBox_DrawSample;
            strokeJoinBox.SelectedIndexChanged += strokeJoinBox_SelectedIndexChanged;
            // 
            // startCapBox
            // 
            startCapBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            startCapBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            startCapBox.Enabled = false;
            startCapBox.Location = new System.Drawing.Point(104, 216);
            startCapBox.Name = "startCapBox";
            startCapBox.ProvideDefault = true;
            startCapBox.SampleBorder = false;
            startCapBox.Size = new System.Drawing.Size(152, 23);
            startCapBox.TabIndex = 14;
            toolTip.SetToolTip(startCapBox, "Select a LineCap value for the beginning of the cap line");
            startCapBox.DrawSample += startCapBox_DrawSample;
            startCapBox.SelectedIndexChanged += startCapBox_SelectedIndexChanged;
            // 
            // endCapBox
            // 
            endCapBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            endCapBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            endCapBox.Enabled = false;
            endCapBox.Location = new System.Drawing.Point(104, 248);
            endCapBox.Name = "endCapBox";
            endCapBox.ProvideDefault = true;
            endCapBox.SampleBorder = false;
            endCapBox.Size = new System.Drawing.Size(152, 23);
            endCapBox.TabIndex = 16;
            toolTip.SetToolTip(endCapBox, "Select a LineCap value for the end of the cap line");
            endCapBox.DrawSample += endCapBox_DrawSample;
            endCapBox.SelectedIndexChanged += endCapBox_SelectedIndexChanged;
            // 
            // widthScaleBar
            // 
            widthScaleBar.AutoSize = false;
            widthScaleBar.LargeChange = 100;
            widthScaleBar.Location = new System.Drawing.Point(104, 56);
            widthScaleBar.Maximum = 400;
            widthScaleBar.Name = "widthScaleBar";
            widthScaleBar.Size = new System.Drawing.Size(152, 23);
            widthScaleBar.SmallChange = 10;
            widthScaleBar.TabIndex = 2;
            widthScaleBar.TickFrequency = 100;
            toolTip.SetToolTip(widthScaleBar, "Select a scaling factor relative to the PenStyle width. \nIf filled, it is best to increase the scaling factor to make the cap larger, \nbefore increasing the width or height.");
            widthScaleBar.Scroll += widthScaleBar_Scroll;
            // 
            // filledBox
            // 
            filledBox.Checked = true;
            filledBox.CheckState = System.Windows.Forms.CheckState.Checked;
            filledBox.Location = new System.Drawing.Point(16, 16);
            filledBox.Name = "filledBox";
            filledBox.Size = new System.Drawing.Size(88, 23);
            filledBox.TabIndex = 0;
            filledBox.Text = "Filled";
            toolTip.SetToolTip(filledBox, "Check to draw the cap with a fill instead of two lines");
            filledBox.CheckedChanged += filledBox_CheckedChanged;
            // 
            // problemLabel
            // 
            problemLabel.Location = new System.Drawing.Point(16, 368);
            problemLabel.Name = "problemLabel";
            problemLabel.Size = new System.Drawing.Size(88, 23);
            problemLabel.TabIndex = 21;
            problemLabel.Text = "Problems:";
            toolTip.SetToolTip(problemLabel, "If the ArrowCap produces exceptions when rendering, the problem will be noted here");
            // 
            // problemValueLabel
            // 
            problemValueLabel.Location = new System.Drawing.Point(104, 368);
            problemValueLabel.Name = "problemValueLabel";
            problemValueLabel.Size = new System.Drawing.Size(152, 24);
            problemValueLabel.TabIndex = 22;
            problemValueLabel.Text = "None";
            toolTip.SetToolTip(problemValueLabel, "If there are any problems with the property values, you will be notified in this area");
            // 
            // widthScaleBox
            // 
            widthScaleBox.Location = new System.Drawing.Point(256, 56);
            widthScaleBox.Name = "widthScaleBox";
            widthScaleBox.Size = new System.Drawing.Size(64, 22);
            widthScaleBox.TabIndex = 3;
            widthScaleBox.Text = "1.0";
            toolTip.SetToolTip(widthScaleBox, "Enter a scaling factor relative to the PenStyle width. \nIf filled, it is best to increase the scaling factor to make the cap larger, \nbefore increasing the width or height.");
            widthScaleBox.Validating += widthScaleBox_Validating;
            // 
            // widthBox
            // 
            widthBox.Location = new System.Drawing.Point(256, 96);
            widthBox.Name = "widthBox";
            widthBox.Size = new System.Drawing.Size(64, 22);
            widthBox.TabIndex = 6;
            widthBox.Text = "1.0";
            toolTip.SetToolTip(widthBox, "Enter a width for the cap");
            widthBox.Validating += widthBox_Validating;
            // 
            // heightBox
            // 
            heightBox.Location = new System.Drawing.Point(256, 136);
            heightBox.Name = "heightBox";
            heightBox.Size = new System.Drawing.Size(64, 22);
            heightBox.TabIndex = 9;
            heightBox.Text = "1.0";
            toolTip.SetToolTip(heightBox, "Enter a height for the cap");
            heightBox.Validating += heightBox_Validating;
            // 
            // middleInsetBox
            // 
            middleInsetBox.Location = new System.Drawing.Point(256, 176);
            middleInsetBox.Name = "middleInsetBox";
            middleInsetBox.Size = new System.Drawing.Size(64, 22);
            middleInsetBox.TabIndex = 12;
            middleInsetBox.Text = "0";
            toolTip.SetToolTip(middleInsetBox, "Enter the amount that the midpoint of the base is inset toward or away from the top of the cap");
            middleInsetBox.Validating += middleInsetBox_Validating;
            // 
            // widthBar
            // 
            widthBar.AutoSize = false;
            widthBar.LargeChange = 50;
            widthBar.Location = new System.Drawing.Point(104, 96);
            widthBar.Maximum = 200;
            widthBar.Name = "widthBar";
            widthBar.Size = new System.Drawing.Size(152, 23);
            widthBar.SmallChange = 10;
            widthBar.TabIndex = 5;
            widthBar.TickFrequency = 50;
            toolTip.SetToolTip(widthBar, "Select a width for the cap ");
            widthBar.Value = 110;
            widthBar.Scroll += widthBar_Scroll;
            // 
            // heightBar
            // 
            heightBar.AutoSize = false;
            heightBar.LargeChange = 50;
            heightBar.Location = new System.Drawing.Point(104, 136);
            heightBar.Maximum = 200;
            heightBar.Name = "heightBar";
            heightBar.Size = new System.Drawing.Size(152, 23);
            heightBar.SmallChange = 10;
            heightBar.TabIndex = 8;
            heightBar.TickFrequency = 50;
            toolTip.SetToolTip(heightBar, "Select a height for the cap");
            heightBar.Value = 110;
            heightBar.Scroll += heightBar_Scroll;
            // 
            // middleInsetBar
            // 
            middleInsetBar.AutoSize = false;
            middleInsetBar.LargeChange = 25;
            middleInsetBar.Location = new System.Drawing.Point(104, 176);
            middleInsetBar.Maximum = 200;
            middleInsetBar.Name = "middleInsetBar";
            middleInsetBar.Size = new System.Drawing.Size(152, 23);
            middleInsetBar.SmallChange = 20;
            middleInsetBar.TabIndex = 11;
            middleInsetBar.TickFrequency = 50;
            toolTip.SetToolTip(middleInsetBar, "Select the amount that the midpoint of the base is inset toward or away from the top of the cap");
            middleInsetBar.Value = 100;
            middleInsetBar.Scroll += middleInsetBar_Scroll;
            // 
            // resetButton
            // 
            resetButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            resetButton.Location = new System.Drawing.Point(576, 432);
            resetButton.Name = "resetButton";
            resetButton.TabIndex = 27;
            resetButton.Text = "Reset";
            toolTip.SetToolTip(resetButton, "Reset the cap to default property values");
            resetButton.Click += resetButton_Click;
            // 
            // widthScaleLabel
            // 
            widthScaleLabel.Location = new System.Drawing.Point(16, 56);
            widthScaleLabel.Name = "widthScaleLabel";
            widthScaleLabel.Size = new System.Drawing.Size(88, 23);
            widthScaleLabel.TabIndex = 1;
            widthScaleLabel.Text = "WidthScale:";
            // 
            // baseInsetLabel
            // 
            baseInsetLabel.Location = new System.Drawing.Point(16, 328);
            baseInsetLabel.Name = "baseInsetLabel";
            baseInsetLabel.Size = new System.Drawing.Size(88, 23);
            baseInsetLabel.TabIndex = 19;
            baseInsetLabel.Text = "BaseInset:";
            baseInsetLabel.Visible = false;
            // 
            // baseInsetBox
            // 
            baseInsetBox.Location = new System.Drawing.Point(104, 328);
            baseInsetBox.Name = "baseInsetBox";
            baseInsetBox.Size = new System.Drawing.Size(152, 22);
            baseInsetBox.TabIndex = 20;
            baseInsetBox.Text = "1.0";
            baseInsetBox.Visible = false;
            // 
            // widthLabel
            // 
            widthLabel.Location = new System.Drawing.Point(16, 96);
            widthLabel.Name = "widthLabel";
            widthLabel.Size = new System.Drawing.Size(88, 23);
            widthLabel.TabIndex = 4;
            widthLabel.Text = "Width:";
            // 
            // heightLabel
            // 
            heightLabel.Location = new System.Drawing.Point(16, 136);
            heightLabel.Name = "heightLabel";
            heightLabel.Size = new System.Drawing.Size(88, 23);
            heightLabel.TabIndex = 7;
            heightLabel.Text = "Height:";
            // 
            // middleInsetLabel
            // 
            middleInsetLabel.Location = new System.Drawing.Point(16, 176);
            middleInsetLabel.Name = "middleInsetLabel";
            middleInsetLabel.Size = new System.Drawing.Size(88, 23);
            middleInsetLabel.TabIndex = 10;
            middleInsetLabel.Text = "MiddleInset:";
            // 
            // strokeJoinLabel
            // 
            strokeJoinLabel.Enabled = false;
            strokeJoinLabel.Location = new System.Drawing.Point(16, 288);
            strokeJoinLabel.Name = "strokeJoinLabel";
            strokeJoinLabel.Size = new System.Drawing.Size(88, 23);
            strokeJoinLabel.TabIndex = 17;
            strokeJoinLabel.Text = "StrokeJoin:";
            // 
            // startCapLabel
            // 
            startCapLabel.Enabled = false;
            startCapLabel.Location = new System.Drawing.Point(16, 216);
            startCapLabel.Name = "startCapLabel";
            startCapLabel.Size = new System.Drawing.Size(88, 23);
            startCapLabel.TabIndex = 13;
            startCapLabel.Text = "StartCap:";
            // 
            // endCapLabel
            // 
            endCapLabel.Enabled = false;
            endCapLabel.Location = new System.Drawing.Point(16, 248);
            endCapLabel.Name = "endCapLabel";
            endCapLabel.Size = new System.Drawing.Size(88, 23);
            endCapLabel.TabIndex = 15;
            endCapLabel.Text = "EndCap:";
            // 
            // errorProvider
            // 
            errorProvider.ContainerControl = this;
            // 
            // CustomCapForm
            // 
            AcceptButton = okButton;
            AutoScaleBaseSize = new System.Drawing.Size(6, 15);
            CancelButton = cancelButton;
            ClientSize = new System.Drawing.Size(666, 465);
            Controls.Add(resetButton);
            Controls.Add(problemValueLabel);
            Controls.Add(heightBar);
            Controls.Add(widthBar);
            Controls.Add(startCapLabel);
            Controls.Add(startCapBox);
            Controls.Add(endCapLabel);
            Controls.Add(endCapBox);
            Controls.Add(strokeJoinLabel);
            Controls.Add(strokeJoinBox);
            Controls.Add(filledBox);
            Controls.Add(widthScaleBox);
            Controls.Add(baseInsetBox);
            Controls.Add(widthBox);
            Controls.Add(heightBox);
            Controls.Add(middleInsetBox);
            Controls.Add(widthScaleLabel);
            Controls.Add(sampleControl);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            Controls.Add(baseInsetLabel);
            Controls.Add(widthLabel);
            Controls.Add(heightLabel);
            Controls.Add(middleInsetLabel);
            Controls.Add(middleInsetBar);
            Controls.Add(widthScaleBar);
            Controls.Add(problemLabel);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            Name = "CustomCapForm";
            ShowInTaskbar = false;
            Text = "Customize Cap";
            ((System.ComponentModel.ISupportInitialize)(widthScaleBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(widthBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(heightBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(middleInsetBar)).EndInit();
            ResumeLayout(false);
        }
        #endregion

        #region Event Handlers and Validators

        /// <summary>
        /// Performs the actual drawing of the arrow cap.
        /// </summary>
        private void sampleControl_Paint(object sender, PaintEventArgs e)
        {
            Exception thrown = null;

            try
            {
                // Height / 50 is integer division, so a 408-pixel-high preview gives an 8-pixel
                // pen, a length of 102, a start y of 392, and x at half the width.
                float penWidth = sampleControl.Height / 50;
                int length = sampleControl.Height / 4;
                int top = (int)(sampleControl.Height - 2 * penWidth);
                int x = sampleControl.Width / 2;

                using (Pen pen = new Pen(Color.Black, penWidth))
                {
                    // The line runs from near the bottom up to a quarter of the height, so the
                    // custom end cap appears at the upper end. Both the pen and the GDI+ cap are
                    // disposed after the single draw.
                    using (CustomLineCap lineCap = cap.ToCustomLineCap())
                    {
                        pen.CustomEndCap = lineCap;
                        e.Graphics.DrawLine(pen, x, top, x, length);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, whether from building the CustomLineCap or from drawing with it, is
                // kept so that it can be reported below instead of escaping the Paint handler.
                thrown = ex;
            }

            if (thrown == null)
            {
                problemValueLabel.Text = "None";
                // An empty message removes the error icon beside the label.
                errorProvider.SetError(problemValueLabel, "");
                okButton.Enabled = true;
            }
            else
            {
                problemValueLabel.Text = "Exception thrown";

                errorProvider.SetError(
                    problemValueLabel,
                    "An exception was thrown while displaying this ArrowCap " +
                    "using these property values.\n" +
                    "GDI+ does not provide specific information about this error.\n" +
                    "Please try different combinations of values until this problem " +
                    "disappears.");
                // OK stays disabled until a repaint succeeds with values that render.
                okButton.Enabled = false;
            }
        }

        /// <summary>
        /// Fills or doesn't fill the ArrowCap
        /// </summary>
        private void filledBox_CheckedChanged(object sender, EventArgs e)
        {
            bool filled = filledBox.Checked;

            cap.Filled = filled;

            // Middle inset is editable only for a filled cap, while the join and line cap choices
            // are editable only when the cap is not filled.
            middleInsetLabel.Enabled = filled;
            middleInsetBar.Enabled = filled;
            middleInsetBox.Enabled = filled;

            strokeJoinLabel.Enabled = !filled;
            strokeJoinBox.Enabled = !filled;

            startCapLabel.Enabled = !filled;
            startCapBox.Enabled = !filled;
            endCapBox.Enabled = !filled;
            endCapLabel.Enabled = !filled;

            sampleControl.Invalidate();
        }

        /// <summary>
        /// Validates the contents of the width textbox and updates the arrowcap
        /// </summary>
        private void widthBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (updatingControls)
            {
                return;
            }

            float width;
            // On a parse failure, Validate has already restored the box from the cap. e.Cancel is
            // never set, so focus can leave the box either way.
            if (Validate(widthBox, out width))
            {
                cap.Width = width;
                // This moves the matching bar to the typed value and repaints the preview.
                UpdateControls();
            }
        }

        /// <summary>
        /// Validates the contents of the height textbox and updates the arrowcap
        /// </summary>
        private void heightBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (updatingControls)
            {
                return;
            }

            float height;
            if (Validate(heightBox, out height))
            {
                // Unlike heightBar_Scroll, this path keeps MiddleInset unchanged and only
                // repositions its bar. For example, with inset 0, raising Height from 3 to 5 moves
                // the bar from 0.85 to 0.75.
                cap.Height = height;
                UpdateControls();
            }
        }

        /// <summary>
        /// Validates the contents of the middle inset textbox and updates the arrowcap
        /// </summary>
        private void middleInsetBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (updatingControls)
            {
                return;
            }

            float middleInset;
            if (Validate(middleInsetBox, out middleInset))
            {
                cap.MiddleInset = middleInset;
                UpdateControls();
            }
        }

        /// <summary>
        /// Validates the contents of the width scale textbox and updates the arrowcap
        /// </summary>
        private void widthScaleBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (updatingControls)
            {
                return;
            }

            float scale;
            if (Validate(widthScaleBox, out scale))
            {
                cap.WidthScale = scale;
                UpdateControls();
            }
        }

        /// <summary>
        /// Validates the contents of the textbox
        /// </summary>
        private bool Validate(TextBox box, out float value)
        {
            value = 0;

            double parsed;

            // This parses with the current culture, allowing a sign, a decimal point and an
            // exponent but no thousands separators. The later cast to float turns magnitudes
            // beyond float range, such as 1e40, into infinity.
            bool parsedOk = double.TryParse(
                box.Text,
                System.Globalization.NumberStyles.Float,
                System.Globalization.NumberFormatInfo.CurrentInfo,
                out parsed
            );

            if (!parsedOk)
            {
                // Invalid text is replaced with the cap's current values.
                UpdateControls();
                return false;
            }

            value = (float)parsed;
            return true;
        }

        /// <summary>
        /// Updates the arrowcap's start cap
        /// </summary>
        private void startCapBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            object selected = startCapBox.Value;
            // A null selection falls back to Flat, and strokeJoinBox falls back to Miter in the
            // same way.
            if (selected == null)
            {
                cap.StartCap = LineCap.Flat;
            }
            else
            {
                cap.StartCap = (LineCap)selected;
            }

            // This refreshes every control from the cap and repaints the preview with the new cap.
            UpdateControls();
        }

        /// <summary>
        /// Updates the arrowcap's end cap
        /// </summary>
        private void endCapBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            object selected = endCapBox.Value;
            if (selected == null)
            {
                cap.EndCap = LineCap.Flat;
            }
            else
            {
                cap.EndCap = (LineCap)selected;
            }

            UpdateControls();
        }

        /// <summary>
        /// Updates the arrowcap's stroke join
        /// </summary>
        private void strokeJoinBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            object selected = strokeJoinBox.Value;
            if (selected == null)
            {
                cap.StrokeJoin = LineJoin.Miter;
            }
            else
            {
                cap.StrokeJoin = (LineJoin)selected;
            }

            UpdateControls();
        }

        /// <summary>
        /// Draws the start cap method
        /// </summary>
        private void startCapBox_DrawSample(object sender, DrawSampleEventArgs e)
        {
            // Each start cap item is previewed at the start of the sample line with a flat end,
            // and endCapBox does the reverse.
            PenStyleForm.DrawSampleCap(e, (LineCap)e.Item, LineCap.Flat);
        }

        /// <summary>
        /// Draws the end cap method
        /// </summary>
        private void endCapBox_DrawSample(object sender, DrawSampleEventArgs e)
        {
            PenStyleForm.DrawSampleCap(e, LineCap.Flat, (LineCap)e.Item);
        }

        /// <summary>
        /// Draws the line join method
        /// </summary>
        private void strokeJoinBox_DrawSample(object sender, DrawSampleEventArgs e)
        {
            PenStyleForm.DrawSampleLineJoin(e);
        }

        /// <summary>
        /// Updates the arrowcap's width scale
        /// </summary>
        private void widthScaleBar_Scroll(object sender, System.EventArgs e)
        {
            // Scroll comes only from user movement, not from the Value assignments in
            // UpdateControls, so no guard is needed. For example, position 100 of 400 gives 0.25 *
            // 4 + 1 = 2.
            cap.WidthScale = BarValue(widthScaleBar) * (maxScale - minScale) + minScale;
            widthScaleBox.Text = cap.WidthScale.ToString();
            sampleControl.Invalidate();
        }

        /// <summary>
        /// Updates the arrowcap's width
        /// </summary>
        private void widthBar_Scroll(object sender, System.EventArgs e)
        {
            // Position 110 of 200 gives (0.55 - 0.5) * 20 = 1. The bar covers -10 to 10.
            cap.Width = (BarValue(widthBar) - 0.5f) * widthRange;
            widthBox.Text = cap.Width.ToString();
            sampleControl.Invalidate();
        }

        /// <summary>
        /// Updates the arrowcap's height
        /// </summary>
        private void heightBar_Scroll(object sender, System.EventArgs e)
        {
            cap.Height = (BarValue(heightBar) - 0.5f) * heightRange;
            // Once Height changes, the inset is recomputed so that it keeps its relative position
            // within the new Height - 20 to Height window.
            SyncInsetToHeight();
            heightBox.Text = cap.Height.ToString();
            sampleControl.Invalidate();
        }

        /// <summary>
        /// Updates the arrowcap's middle inset
        /// </summary>
        private void middleInsetBar_Scroll(object sender, System.EventArgs e)
        {
            // The inset value is derived entirely from the bar position and the current height.
            SyncInsetToHeight();
            sampleControl.Invalidate();
        }

        /// <summary>
        /// Updates the inset value to something that won't cross the top or bottom.
        /// </summary>
        private void SyncInsetToHeight()
        {
            float height = cap.Height;
            // For example, Height 1 with the bar at 100 of 200 gives -19 + 0.5 * 20 = -9. The
            // bar's ends give Height - 20 and Height.
            cap.MiddleInset = MiddleInsetMin + BarValue(middleInsetBar) * (height - MiddleInsetMin);
            middleInsetBox.Text = cap.MiddleInset.ToString();
        }

        /// <summary>
        /// Resets the ArrowCap to its default setting
        /// </summary>
        private void resetButton_Click(object sender, System.EventArgs e)
        {
            // This swaps in a new object, so CustomCap then returns this object rather than the
            // one assigned before. UpdateControls then refreshes every control and the
            // Filled-dependent enabling.
            cap = new ArrowCap();
            UpdateControls();
        }

        #endregion
    }
}

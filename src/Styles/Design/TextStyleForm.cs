/*
 * Edits a TextStyle through a working copy kept in newValue. Setting OldValue clones the incoming
 * style, or creates an empty one for null. Each control handler then writes its own property into
 * that copy, or resets it, and calls UpdateControls so the controls and the preview show the copy
 * again. Most handlers return early while updatingControls is set, so changes the code makes to
 * the controls do not write back into the style. The padding choices follow the page unit and
 * scale, and the sample merges the copy with DrawContext.DefaultTextStyle before drawing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Text;
using System.Globalization;
using System.Windows.Forms;
using TorraNor.Drawing.Design;
using TorraNor.Drawing.Styles.Design.ColorEditing;

namespace TorraNor.Drawing.Styles.Design
{
  /// <summary>
  /// A form for editing a TextStyle.
  /// </summary>
  internal class TextStyleForm : BrushStyleParentForm
  {
    #region Private class variables
    /// <summary>
    /// Working copy that the change handlers edit and NewValue returns; it is replaced each time
    /// OldValue is set.
    /// </summary>
    TextStyle newValue;
    /// <summary>
    /// Created on the first brush style edit and reused after that; Dispose releases it separately
    /// because it is not added to components.
    /// </summary>
    BrushStyleForm brushStyleForm;
    private System.Windows.Forms.Button cancelButton;
    private System.Windows.Forms.Button okButton;
    private System.Windows.Forms.ToolTip toolTip;
    private System.Windows.Forms.Button resetButton;
    private SampleControl samplePanel;
    private System.Windows.Forms.Label sampleLabel;
    private CustomComboBox faceNameBox;
    private CustomComboBox sizeBox;
    private EnumComboBox alignmentBox;
    private System.Windows.Forms.Label alignmentLabel;
    private System.Windows.Forms.Label faceNameLabel;
    private System.Windows.Forms.Label sizeLabel;
    private OpacityControl opacityControl;
    private System.Windows.Forms.Label colorLabel;
    private System.Windows.Forms.Label brushStyleLabel;
    private System.Windows.Forms.Label opacityLabel;
    private ColorButton colorButton;
    private Button brushStyleEditButton;
    private Label fontStyleLabel;
    private CheckBox boldBox;
    private CheckBox italicBox;
    private CheckBox strikeoutBox;
    private CheckBox underlineBox;
    /// <summary>
    /// Shared by all instances; its standard values supply the face names listed in faceNameBox.
    /// </summary>
    private static FontConverter.FontNameConverter faceNameConverter = new FontConverter.FontNameConverter();
    private ComboBox leftPaddingBox;
    private Label paddingLabel;
    private Label leftPaddingLabel;
    private Label topLabel;
    private Label bottomLabel;
    private Label rightLabel;
    private ComboBox topPaddingBox;
    private ComboBox rightPaddingBox;
    private ComboBox bottomPaddingBox;
    private Label renderingHintLabel;
    private EnumComboBox renderingHintBox;
    private System.ComponentModel.IContainer components;

    #endregion

    #region Constructor
    /// <summary>
    /// Initializes the form.
    /// </summary>
    public TextStyleForm()
    {
      // avoid updates because we haven't initialized object references yet
      updatingControls = true;

      InitializeComponent();
      LoadFaceNames();

      // Item 0 is the default marker, so index 0 or that text means the size is not set; the
      // numbers are preset point sizes.
      sizeBox.Items.AddRange(new object[] { Strings.DefaultString, 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 36, 48, 72 });

      sizeBox.SelectedIndex = 0;
      // Handlers reset the property when the box's Value is null and otherwise cast Value to this
      // enum type.
      alignmentBox.EnumType = typeof(StringAlignment);

      renderingHintBox.EnumType = typeof(TextRenderingHint);

      // Fills the padding boxes from the pageUnit and pageScale that are in effect at this point.
      InitializePageDependentControls();
      // end the constructor
      updatingControls = false;
    }

    void LoadFaceNames()
    {
      // Index 0 is the default marker; faceNameBox_SelectedIndexChanged resets the face name when
      // that text is chosen.
      faceNameBox.Items.Add(Strings.DefaultString);
      // A null context is passed, so the list depends only on the converter itself.
      TypeConverter.StandardValuesCollection names = faceNameConverter.GetStandardValues(null);
      for (int i = 0; i < names.Count; i++)
      {
        faceNameBox.Items.Add(names[i]);
      }
      faceNameBox.SelectedIndex = 0;
    }
    #endregion

    #region Dispose
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }
        // brushStyleForm is not owned by components, so it needs its own Dispose call.
        if (brushStyleForm != null)
        {
          brushStyleForm.Dispose();
        }
      }
      base.Dispose(disposing);
    }
    #endregion

    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.cancelButton = new System.Windows.Forms.Button();
      this.okButton = new System.Windows.Forms.Button();
      this.toolTip = new System.Windows.Forms.ToolTip(this.components);
      this.faceNameBox = new CustomComboBox();
      this.samplePanel = new SampleControl();
      this.sizeBox = new CustomComboBox();
      this.alignmentBox = new EnumComboBox();
      this.colorButton = new ColorButton();
      this.brushStyleEditButton = new System.Windows.Forms.Button();
      this.boldBox = new System.Windows.Forms.CheckBox();
      this.italicBox = new System.Windows.Forms.CheckBox();
      this.strikeoutBox = new System.Windows.Forms.CheckBox();
      this.underlineBox = new System.Windows.Forms.CheckBox();
      this.leftPaddingBox = new System.Windows.Forms.ComboBox();
      this.topPaddingBox = new System.Windows.Forms.ComboBox();
      this.rightPaddingBox = new System.Windows.Forms.ComboBox();
      this.bottomPaddingBox = new System.Windows.Forms.ComboBox();
      this.renderingHintBox = new EnumComboBox();
      this.resetButton = new System.Windows.Forms.Button();
      this.faceNameLabel = new System.Windows.Forms.Label();
      this.sampleLabel = new System.Windows.Forms.Label();
      this.sizeLabel = new System.Windows.Forms.Label();
      this.alignmentLabel = new System.Windows.Forms.Label();
      this.opacityControl = new OpacityControl();
      this.colorLabel = new System.Windows.Forms.Label();
      this.brushStyleLabel = new System.Windows.Forms.Label();
      this.opacityLabel = new System.Windows.Forms.Label();
      this.fontStyleLabel = new System.Windows.Forms.Label();
      this.paddingLabel = new System.Windows.Forms.Label();
      this.leftPaddingLabel = new System.Windows.Forms.Label();
      this.topLabel = new System.Windows.Forms.Label();
      this.bottomLabel = new System.Windows.Forms.Label();
      this.rightLabel = new System.Windows.Forms.Label();
      this.renderingHintLabel = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // cancelButton
      // 
      this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.cancelButton.Location = new System.Drawing.Point(482, 432);
      this.cancelButton.Name = "cancelButton";
      this.cancelButton.TabIndex = 20;
      this.cancelButton.Text = "Cancel";
      // 
      // okButton
      // 
      this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.okButton.Location = new System.Drawing.Point(402, 432);
      this.okButton.Name = "okButton";
      this.okButton.TabIndex = 19;
      this.okButton.Text = "OK";
      // 
      // faceNameBox
      // 
      this.faceNameBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
      this.faceNameBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.faceNameBox.Location = new System.Drawing.Point(128, 88);
      this.faceNameBox.Name = "faceNameBox";
      this.faceNameBox.SampleBorder = false;
      this.faceNameBox.Size = new System.Drawing.Size(352, 23);
      this.faceNameBox.TabIndex = 7;
      this.toolTip.SetToolTip(this.faceNameBox, "Select a face name");
      this.faceNameBox.DrawSample += new TorraNor.Drawing.Styles.Design.DrawSampleEventHandler(this.faceNameBox_DrawSample);
      this.faceNameBox.SelectedIndexChanged += new System.EventHandler(this.faceNameBox_SelectedIndexChanged);
      // 
      // samplePanel
      // 
      this.samplePanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.samplePanel.Enabled = false;
      this.samplePanel.Location = new System.Drawing.Point(80, 360);
      this.samplePanel.Name = "samplePanel";
      this.samplePanel.Size = new System.Drawing.Size(554, 64);
      this.samplePanel.TabIndex = 18;
      this.toolTip.SetToolTip(this.samplePanel, "A preview of the TextStyle");
      this.samplePanel.Paint += new System.Windows.Forms.PaintEventHandler(this.samplePanel_Paint);
      // 
      // sizeBox
      // 
      this.sizeBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
      this.sizeBox.Location = new System.Drawing.Point(128, 128);
      this.sizeBox.Name = "sizeBox";
      this.sizeBox.Size = new System.Drawing.Size(144, 23);
      this.sizeBox.TabIndex = 9;
      this.toolTip.SetToolTip(this.sizeBox, "Select a font size");
      this.sizeBox.Validating += new System.ComponentModel.CancelEventHandler(this.sizeBox_Validating);
      this.sizeBox.SelectedIndexChanged += new System.EventHandler(this.sizeBox_SelectedIndexChanged);
      // 
      // alignmentBox
      // 
      this.alignmentBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
      this.alignmentBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.alignmentBox.Location = new System.Drawing.Point(128, 168);
      this.alignmentBox.Name = "alignmentBox";
      this.alignmentBox.ProvideDefault = true;
      this.alignmentBox.Size = new System.Drawing.Size(144, 23);
      this.alignmentBox.TabIndex = 11;
      this.toolTip.SetToolTip(this.alignmentBox, "Select a horizontal Alignment");
      this.alignmentBox.SelectedIndexChanged += new System.EventHandler(this.alignmentBox_SelectedIndexChanged);
      // 
      // colorButton
      // 
      this.colorButton.FlatStyle = FlatStyle.Flat;
      this.colorButton.Location = new System.Drawing.Point(128, 16);
      this.colorButton.Name = "colorButton";
      this.colorButton.SelectedColor = Color.FromArgb(0, 0, 0);
      this.colorButton.Size = new System.Drawing.Size(144, 24);
      this.colorButton.TabIndex = 1;
      this.toolTip.SetToolTip(this.colorButton, "Select a Color");
      this.colorButton.SelectedColorChanged += new System.EventHandler(this.colorButton_SelectedColorChanged);
      // 
      // brushStyleEditButton
      // 
      this.brushStyleEditButton.FlatStyle = FlatStyle.Flat;
      this.brushStyleEditButton.Location = new System.Drawing.Point(128, 48);
      this.brushStyleEditButton.Name = "brushStyleEditButton";
      this.brushStyleEditButton.Size = new System.Drawing.Size(144, 23);
      this.brushStyleEditButton.TabIndex = 3;
      this.brushStyleEditButton.Text = "Properties...";
      this.toolTip.SetToolTip(this.brushStyleEditButton, "Modify the BrushStyle");
      this.brushStyleEditButton.Click += new System.EventHandler(this.brushStyleEditButton_Click);
      // 
      // boldBox
      // 
      this.boldBox.Location = new System.Drawing.Point(128, 208);
      this.boldBox.Name = "boldBox";
      this.boldBox.Size = new System.Drawing.Size(88, 24);
      this.boldBox.TabIndex = 13;
      this.boldBox.Text = "Bold";
      this.toolTip.SetToolTip(this.boldBox, "Check to draw bold text");
      this.boldBox.CheckedChanged += new System.EventHandler(this.boldBox_CheckedChanged);
      // 
      // italicBox
      // 
      this.italicBox.Location = new System.Drawing.Point(216, 208);
      this.italicBox.Name = "italicBox";
      this.italicBox.Size = new System.Drawing.Size(88, 24);
      this.italicBox.TabIndex = 14;
      this.italicBox.Text = "Italic";
      this.toolTip.SetToolTip(this.italicBox, "Check to draw italic text");
      this.italicBox.CheckedChanged += new System.EventHandler(this.italicBox_CheckedChanged);
      // 
      // strikeoutBox
      // 
      this.strikeoutBox.Location = new System.Drawing.Point(392, 208);
      this.strikeoutBox.Name = "strikeoutBox";
      this.strikeoutBox.Size = new System.Drawing.Size(88, 24);
      this.strikeoutBox.TabIndex = 16;
      this.strikeoutBox.Text = "Strikeout";
      this.toolTip.SetToolTip(this.strikeoutBox, "Check to draw text with a line through the middle");
      this.strikeoutBox.CheckedChanged += new System.EventHandler(this.strikeoutBox_CheckedChanged);
      // 
      // underlineBox
      // 
      this.underlineBox.Location = new System.Drawing.Point(304, 208);
      this.underlineBox.Name = "underlineBox";
      this.underlineBox.Size = new System.Drawing.Size(88, 24);
      this.underlineBox.TabIndex = 15;
      this.underlineBox.Text = "Underline";
      this.toolTip.SetToolTip(this.underlineBox, "Check to draw text with an underline");
      this.underlineBox.CheckedChanged += new System.EventHandler(this.underlineBox_CheckedChanged);
      // 
      // leftPaddingBox
      // 
      this.leftPaddingBox.Location = new System.Drawing.Point(216, 248);
      this.leftPaddingBox.MaxDropDownItems = 10;
      this.leftPaddingBox.Name = "leftPaddingBox";
      this.leftPaddingBox.Size = new System.Drawing.Size(88, 24);
      this.leftPaddingBox.TabIndex = 22;
      this.toolTip.SetToolTip(this.leftPaddingBox, "Select or enter the left padding");
      this.leftPaddingBox.Validating += new System.ComponentModel.CancelEventHandler(this.leftPaddingBox_Validating);
      this.leftPaddingBox.SelectedIndexChanged += new System.EventHandler(this.leftPaddingBox_SelectedIndexChanged);
      // 
      // topPaddingBox
      // 
      this.topPaddingBox.Location = new System.Drawing.Point(408, 248);
      this.topPaddingBox.MaxDropDownItems = 10;
      this.topPaddingBox.Name = "topPaddingBox";
      this.topPaddingBox.Size = new System.Drawing.Size(88, 24);
      this.topPaddingBox.TabIndex = 22;
      this.toolTip.SetToolTip(this.topPaddingBox, "Select or enter the top padding");
      this.topPaddingBox.Validating += new System.ComponentModel.CancelEventHandler(this.topPaddingBox_Validating);
      this.topPaddingBox.SelectedIndexChanged += new System.EventHandler(this.topPaddingBox_SelectedIndexChanged);
      // 
      // rightPaddingBox
      // 
      this.rightPaddingBox.Location = new System.Drawing.Point(216, 280);
      this.rightPaddingBox.MaxDropDownItems = 10;
      this.rightPaddingBox.Name = "rightPaddingBox";
      this.rightPaddingBox.Size = new System.Drawing.Size(88, 24);
      this.rightPaddingBox.TabIndex = 22;
      this.toolTip.SetToolTip(this.rightPaddingBox, "Select or enter the right padding");
      this.rightPaddingBox.Validating += new System.ComponentModel.CancelEventHandler(this.rightPaddingBox_Validating);
      this.rightPaddingBox.SelectedIndexChanged += new System.EventHandler(this.rightPaddingBox_SelectedIndexChanged);
      // 
      // bottomPaddingBox
      // 
      this.bottomPaddingBox.Location = new System.Drawing.Point(408, 280);
      this.bottomPaddingBox.MaxDropDownItems = 10;
      this.bottomPaddingBox.Name = "bottomPaddingBox";
      this.bottomPaddingBox.Size = new System.Drawing.Size(88, 24);
      this.bottomPaddingBox.TabIndex = 22;
      this.toolTip.SetToolTip(this.bottomPaddingBox, "Select or enter the bottom padding");
      this.bottomPaddingBox.Validating += new System.ComponentModel.CancelEventHandler(this.bottomPaddingBox_Validating);
      this.bottomPaddingBox.SelectedIndexChanged += new System.EventHandler(this.bottomPaddingBox_SelectedIndexChanged);
      // 
      // renderingHintBox
      // 
      this.renderingHintBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
      this.renderingHintBox.DropDownStyle = ComboBoxStyle.DropDownList;
      this.renderingHintBox.Location = new System.Drawing.Point(128, 320);
      this.renderingHintBox.Name = "renderingHintBox";
      this.renderingHintBox.ProvideDefault = true;
      this.renderingHintBox.Size = new System.Drawing.Size(144, 23);
      this.renderingHintBox.TabIndex = 11;
      this.toolTip.SetToolTip(this.renderingHintBox, "Select the quality of text rendering ");
      this.renderingHintBox.SelectedIndexChanged += new System.EventHandler(this.renderingHintBox_SelectedIndexChanged);
      // 
      // resetButton
      // 
      this.resetButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.resetButton.Location = new System.Drawing.Point(562, 432);
      this.resetButton.Name = "resetButton";
      this.resetButton.TabIndex = 21;
      this.resetButton.Text = "Reset";
      this.resetButton.Click += new System.EventHandler(this.resetButton_Click);
      // 
      // faceNameLabel
      // 
      this.faceNameLabel.Location = new System.Drawing.Point(16, 88);
      this.faceNameLabel.Name = "faceNameLabel";
      this.faceNameLabel.Size = new System.Drawing.Size(104, 23);
      this.faceNameLabel.TabIndex = 6;
      this.faceNameLabel.Text = "FaceName:";
      // 
      // sampleLabel
      // 
      this.sampleLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.sampleLabel.Enabled = false;
      this.sampleLabel.Location = new System.Drawing.Point(16, 384);
      this.sampleLabel.Name = "sampleLabel";
      this.sampleLabel.Size = new System.Drawing.Size(64, 23);
      this.sampleLabel.TabIndex = 17;
      this.sampleLabel.Text = "Sample:";
      // 
      // sizeLabel
      // 
      this.sizeLabel.Location = new System.Drawing.Point(16, 128);
      this.sizeLabel.Name = "sizeLabel";
      this.sizeLabel.Size = new System.Drawing.Size(104, 23);
      this.sizeLabel.TabIndex = 8;
      this.sizeLabel.Text = "Size:";
      // 
      // alignmentLabel
      // 
      this.alignmentLabel.Location = new System.Drawing.Point(16, 168);
      this.alignmentLabel.Name = "alignmentLabel";
      this.alignmentLabel.Size = new System.Drawing.Size(104, 23);
      this.alignmentLabel.TabIndex = 10;
      this.alignmentLabel.Text = "Alignment:";
      // 
      // opacityControl
      // 
      this.opacityControl.Location = new System.Drawing.Point(400, 16);
      this.opacityControl.Name = "opacityControl";
      this.opacityControl.Opacity = 1;
      this.opacityControl.Size = new System.Drawing.Size(240, 32);
      this.opacityControl.TabIndex = 5;
      this.opacityControl.OpacityChanged += new System.EventHandler(this.opacityControl_OpacityChanged);
      // 
      // colorLabel
      // 
      this.colorLabel.Location = new System.Drawing.Point(16, 16);
      this.colorLabel.Name = "colorLabel";
      this.colorLabel.Size = new System.Drawing.Size(112, 23);
      this.colorLabel.TabIndex = 0;
      this.colorLabel.Text = "Color:";
      // 
      // brushStyleLabel
      // 
      this.brushStyleLabel.Location = new System.Drawing.Point(16, 48);
      this.brushStyleLabel.Name = "brushStyleLabel";
      this.brushStyleLabel.Size = new System.Drawing.Size(112, 23);
      this.brushStyleLabel.TabIndex = 2;
      this.brushStyleLabel.Text = "BrushStyle:";
      // 
      // opacityLabel
      // 
      this.opacityLabel.Location = new System.Drawing.Point(288, 16);
      this.opacityLabel.Name = "opacityLabel";
      this.opacityLabel.Size = new System.Drawing.Size(112, 23);
      this.opacityLabel.TabIndex = 4;
      this.opacityLabel.Text = "Opacity:";
      // 
      // fontStyleLabel
      // 
      this.fontStyleLabel.Location = new System.Drawing.Point(16, 208);
      this.fontStyleLabel.Name = "fontStyleLabel";
      this.fontStyleLabel.Size = new System.Drawing.Size(104, 23);
      this.fontStyleLabel.TabIndex = 12;
      this.fontStyleLabel.Text = "FontStyle:";
      // 
      // paddingLabel
      // 
      this.paddingLabel.Location = new System.Drawing.Point(16, 248);
      this.paddingLabel.Name = "paddingLabel";
      this.paddingLabel.Size = new System.Drawing.Size(104, 23);
      this.paddingLabel.TabIndex = 23;
      this.paddingLabel.Text = "Padding:";
      // 
      // leftPaddingLabel
      // 
      this.leftPaddingLabel.Location = new System.Drawing.Point(128, 248);
      this.leftPaddingLabel.Name = "leftPaddingLabel";
      this.leftPaddingLabel.Size = new System.Drawing.Size(88, 23);
      this.leftPaddingLabel.TabIndex = 24;
      this.leftPaddingLabel.Text = "Left:";
      // 
      // topLabel
      // 
      this.topLabel.Location = new System.Drawing.Point(320, 248);
      this.topLabel.Name = "topLabel";
      this.topLabel.Size = new System.Drawing.Size(88, 23);
      this.topLabel.TabIndex = 24;
      this.topLabel.Text = "Top:";
      // 
      // bottomLabel
      // 
      this.bottomLabel.Location = new System.Drawing.Point(320, 280);
      this.bottomLabel.Name = "bottomLabel";
      this.bottomLabel.Size = new System.Drawing.Size(88, 23);
      this.bottomLabel.TabIndex = 24;
      this.bottomLabel.Text = "Bottom:";
      // 
      // rightLabel
      // 
      this.rightLabel.Location = new System.Drawing.Point(128, 280);
      this.rightLabel.Name = "rightLabel";
      this.rightLabel.Size = new System.Drawing.Size(88, 23);
      this.rightLabel.TabIndex = 24;
      this.rightLabel.Text = "Right:";
      // 
      // renderingHintLabel
      // 
      this.renderingHintLabel.Location = new System.Drawing.Point(16, 320);
      this.renderingHintLabel.Name = "renderingHintLabel";
      this.renderingHintLabel.Size = new System.Drawing.Size(104, 23);
      this.renderingHintLabel.TabIndex = 10;
      this.renderingHintLabel.Text = "RenderingHint:";
      // 
      // TextStyleForm
      // 
      this.AcceptButton = this.okButton;
      this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
      this.CancelButton = this.cancelButton;
      this.ClientSize = new System.Drawing.Size(650, 465);
      this.Controls.Add(this.leftPaddingLabel);
      this.Controls.Add(this.paddingLabel);
      this.Controls.Add(this.leftPaddingBox);
      this.Controls.Add(this.boldBox);
      this.Controls.Add(this.opacityControl);
      this.Controls.Add(this.colorLabel);
      this.Controls.Add(this.brushStyleLabel);
      this.Controls.Add(this.opacityLabel);
      this.Controls.Add(this.colorButton);
      this.Controls.Add(this.brushStyleEditButton);
      this.Controls.Add(this.sizeLabel);
      this.Controls.Add(this.sizeBox);
      this.Controls.Add(this.samplePanel);
      this.Controls.Add(this.sampleLabel);
      this.Controls.Add(this.faceNameLabel);
      this.Controls.Add(this.resetButton);
      this.Controls.Add(this.okButton);
      this.Controls.Add(this.cancelButton);
      this.Controls.Add(this.faceNameBox);
      this.Controls.Add(this.alignmentLabel);
      this.Controls.Add(this.alignmentBox);
      this.Controls.Add(this.fontStyleLabel);
      this.Controls.Add(this.italicBox);
      this.Controls.Add(this.strikeoutBox);
      this.Controls.Add(this.underlineBox);
      this.Controls.Add(this.topLabel);
      this.Controls.Add(this.bottomLabel);
      this.Controls.Add(this.rightLabel);
      this.Controls.Add(this.topPaddingBox);
      this.Controls.Add(this.rightPaddingBox);
      this.Controls.Add(this.bottomPaddingBox);
      this.Controls.Add(this.renderingHintLabel);
      this.Controls.Add(this.renderingHintBox);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
      this.Name = "TextStyleForm";
      this.ShowInTaskbar = false;
      this.Text = "TextStyle Properties";
      this.ResumeLayout(false);

    }
    #endregion

    /// <summary>
    /// The old value is saved in a new TextStyle for easy access.
    /// </summary>
    protected override SubStyle OldValue
    {
      set
      {
        // Cloning keeps the form's edits on a separate object from the value passed in.
        if (value == null)
          newValue = new TextStyle();
        else
          newValue = (TextStyle)value.Clone();
      }
    }

    /// <summary>
    /// Gets the new value, which is a TextStyle with the value specified in this form.
    /// </summary>
    public TextStyle NewValue
    {
      get
      {
        // Returns the working object itself, so any edit made after this call also shows up in the
        // returned style.
        return newValue;
      }
    }

    /// <summary>
    /// Set up controls that depend on the page unit.
    /// </summary>
    protected override void InitializePageDependentControls()
    {
      // Steps for the preset paddings: 5 by default, 25 for Document, 0.05 for Inch and 1 for
      // Millimeter, then divided by pageScale. For example, Millimeter with a pageScale of 2 gives
      // 0.5, so the boxes offer 0.5, 1.0 and so on up to 4.0.
      double defaultIncrement = 5.0;
      switch (pageUnit)
      {
        case GraphicsUnit.Document:
          defaultIncrement = 25.0;
          break;
        case GraphicsUnit.Inch:
          defaultIncrement = 0.05;
          break;
        case GraphicsUnit.Millimeter:
          defaultIncrement = 1.0;
          break;
      }
      defaultIncrement /= pageScale;
      InitializePaddingBox(leftPaddingBox, defaultIncrement);
      InitializePaddingBox(topPaddingBox, defaultIncrement);
      InitializePaddingBox(rightPaddingBox, defaultIncrement);
      InitializePaddingBox(bottomPaddingBox, defaultIncrement);
    }

    private void InitializePaddingBox(ComboBox box, double increment)
    {
      // Clearing first stops the items from piling up when the page-dependent controls are
      // initialized again.
      box.Items.Clear();
      box.Items.Add(Strings.DefaultString);
      box.Items.Add("0");
      // After the default marker and "0", eight multiples of the step are added as doubles and
      // listed with their own ToString text.
      for (int i = 1; i <= 8; i++)
        box.Items.Add(i * increment);
    }


    /// <summary>
    /// Update the controls to show the new value.
    /// </summary>
    protected override void UpdateControlsCore()
    {
      // The color button shows a color only when the brush is a SolidBrushStyle whose color is
      // set; any other brush leaves it unselected.
      if (newValue.BrushStyle is SolidBrushStyle)
      {
        SolidBrushStyle solidBrushStyle = (SolidBrushStyle)newValue.BrushStyle;
        if (solidBrushStyle.ColorIsSet)
          colorButton.SelectedColor = newValue.Color;
        colorButton.ColorSelected = solidBrushStyle.ColorIsSet;
      }
      else
      {
        colorButton.ColorSelected = false;
      }
      opacityControl.Opacity = newValue.Opacity;

      // FaceName
      if (newValue.FaceNameIsSet)
      {
        // Clearing the selection before setting Text lets the box show a face name even when that
        // name is not in the list.
        faceNameBox.SelectedIndex = -1;
        faceNameBox.Text = newValue.FaceName;
      }
      else
      {
        faceNameBox.SelectedIndex = 0;
      }
      // Size
      if (newValue.SizeIsSet)
      {
        sizeBox.SelectedIndex = -1;
        // Shows sizes that are not presets, such as 10.5; the current-culture ToString matches the
        // current-culture parse in sizeBox_Validating.
        sizeBox.Text = newValue.Size.ToString();
      }
      else
      {
        sizeBox.SelectedIndex = 0;
      }
      // Alignment
      if (newValue.AlignmentIsSet)
      {
        alignmentBox.Value = newValue.Alignment;
      }
      else
      {
        alignmentBox.SelectedIndex = 0;
      }
      // FontStyle
      boldBox.Checked = newValue.Bold;
      italicBox.Checked = newValue.Italic;
      underlineBox.Checked = newValue.Underline;
      strikeoutBox.Checked = newValue.Strikeout;

      // Padding
      UpdatePaddingBox(leftPaddingBox, newValue.LeftPaddingIsSet, newValue.LeftPadding);
      UpdatePaddingBox(topPaddingBox, newValue.TopPaddingIsSet, newValue.TopPadding);
      UpdatePaddingBox(rightPaddingBox, newValue.RightPaddingIsSet, newValue.RightPadding);
      UpdatePaddingBox(bottomPaddingBox, newValue.BottomPaddingIsSet, newValue.BottomPadding);

      // RenderingHint
      if (newValue.RenderingHintIsSet)
      {
        renderingHintBox.Value = newValue.RenderingHint;
      }
      else
      {
        renderingHintBox.SelectedIndex = 0;
      }

      // Enable the controls at the bottom
      bool valueIsSet = !newValue.IsDefault;
      resetButton.Enabled = valueIsSet;
      sampleLabel.Enabled = valueIsSet;
      samplePanel.Enabled = valueIsSet;
      samplePanel.Invalidate();
    }

    private void UpdatePaddingBox(ComboBox box, bool isSet, float value)
    {
      if (isSet)
      {
        // Same pattern as the face name: the selection is cleared so any stored padding can appear
        // as free text.
        box.SelectedIndex = -1;
        box.Text = value.ToString();
      }
      else
      {
        box.SelectedIndex = 0;
      }
    }

    /// <summary>
    /// Clear any errors that might have been set.
    /// </summary>
    protected override void ClearErrors()
    {
      // clear the opacity
      opacityControl.ClearErrors();
    }

    /// <summary>
    /// Reset clears every property of the copy; UpdateControls then moves all controls back to
    /// their default entries.
    /// </summary>
    private void resetButton_Click(object sender, System.EventArgs e)
    {
      newValue.Reset();
      UpdateControls();
    }

    private void samplePanel_Paint(object sender, PaintEventArgs e)
    {
      // Nothing is drawn while the style is default, which matches the sample being disabled in
      // that state.
      if (newValue.IsDefault)
        return;

      // The union fills any unset property from DrawContext.DefaultTextStyle. The brush also takes
      // its bounds from the panel's current size, which can change because the panel is anchored.
      System.Drawing.RectangleF paintRectangle = new System.Drawing.RectangleF(0, 0, samplePanel.Width, samplePanel.Height);
      // We must get current value each time, with the current bounds 
      TextStyle currentValue = newValue.Union(DrawContext.DefaultTextStyle);

      using (Font sampleFont = currentValue.ToFont())
      using (Brush drawingBrush = currentValue.ToBrush(paintRectangle))
      {
        // The graphics are changed and the coordinates scaled by pageToDevice before DrawString,
        // so the sample uses the copy's settings and page scale.
        currentValue.ModifyGraphics(e.Graphics);
        currentValue.ScaleCoordinates(pageToDevice);
        currentValue.DrawString(e.Graphics, "Sample Text", sampleFont, drawingBrush, paintRectangle);
      }
    }

    private void colorButton_SelectedColorChanged(object sender, EventArgs e)
    {
      // The opacity is read before the brush changes, because a new SolidBrushStyle would
      // otherwise lose an explicitly set opacity. For example, with a non-solid brush at opacity
      // 0.5, picking a color creates a solid brush, and 0.5 is applied to it afterwards.
      bool opacityIsSet = newValue.BrushStyleIsSet && newValue.BrushStyle.OpacityIsSet;
      float opacity = newValue.Opacity;
      ColorButton button = (ColorButton)sender;
      Color newColor = button.SelectedColor;
      SolidBrushStyle brushStyle = newValue.BrushStyle as SolidBrushStyle;
      if (button.ColorSelected)
      {
        if (brushStyle == null)
        {
          brushStyle = new SolidBrushStyle(newColor);
          newValue.BrushStyle = brushStyle;
        }
        else
        {
          brushStyle.Color = newColor;
        }
      }
      else if (brushStyle != null)
      {
        // Clearing the color keeps the solid brush but unsets its color; a non-solid brush is left
        // as it is.
        brushStyle.ResetColor();
      }
      if (opacityIsSet && brushStyle != null)
      {
        brushStyle.Opacity = opacity;
      }
      UpdateControls();
    }

    private void brushStyleEditButton_Click(object sender, EventArgs e)
    {
      if (brushStyleForm == null)
      {
        brushStyleForm = new BrushStyleForm();
        brushStyleForm.DefaultColor = PenStyle.DefaultColor;
        brushStyleForm.StartPosition = FormStartPosition.CenterParent;
      }
      // The reused dialog receives the current brush style. On OK its result is cloned, so
      // newValue does not share an object with the dialog's NewValue.
      DialogResult dialogResult = brushStyleForm.EditValue(Provider, newValue.BrushStyle);
      if (dialogResult == DialogResult.OK)
      {
        newValue.BrushStyle = (BrushStyle)brushStyleForm.NewValue.Clone();
        UpdateControls();
      }
    }

    private void opacityControl_OpacityChanged(object sender, EventArgs e)
    {
      newValue.Opacity = opacityControl.Opacity;
      UpdateControls();
    }

    private void faceNameBox_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (updatingControls) return;
      string faceName = faceNameBox.Text;
      // An empty text or the default marker resets the face name, and any other text is stored as
      // typed.
      if (faceName == "" || faceName == Strings.DefaultString)
      {
        newValue.ResetFaceName();
      }
      else
      {
        newValue.FaceName = faceName;
      }
      UpdateControls();
    }

    /// <summary>
    /// We create a copy of the current TextStyle and change the face name so that we can
    /// draw the sample according to that face name.
    /// </summary>
    private void faceNameBox_DrawSample(object sender, DrawSampleEventArgs e)
    {
      // A fresh style with only this item's face, at the combo's own font size, so each list entry
      // is previewed in its own face and not in the edited style.
      TextStyle s = new TextStyle();
      s.Size = faceNameBox.Font.SizeInPoints;
      s.Alignment = StringAlignment.Near;
      s.FaceName = e.Item as string;
      using (Font sampleFont = s.ToFont())
      using (Brush drawingBrush = new SolidBrush(e.ForeColor))
      {
        s.DrawString(e.Graphics, "Sample", sampleFont, drawingBrush, e.Bounds);
      }
    }

    private void sizeBox_SelectedIndexChanged(object sender, EventArgs e)
    {
      // Selecting an item runs the same parsing as validation; the updatingControls guard is
      // inside sizeBox_Validating.
      sizeBox_Validating(sender, new System.ComponentModel.CancelEventArgs());
    }

    private void sizeBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
    {
      if (updatingControls) return;
      string sizeString = sizeBox.Text;
      if (sizeString == "" || sizeString == Strings.DefaultString)
      {
        newValue.ResetSize();
      }
      else
      {
        double size;
        // No sign is allowed, so "-3" fails to parse and Size is kept, but UpdateControls still
        // runs. In a culture that uses a comma for decimals, "12,5" gives 12.5.
        bool parsed = double.TryParse(sizeString, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands,
          NumberFormatInfo.CurrentInfo, out size);
        if (parsed)
        {
          newValue.Size = (float)size;
        }
      }
      UpdateControls();
    }

    private void alignmentBox_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (updatingControls) return;
      object value = alignmentBox.Value;
      if (value == null)
      {
        newValue.ResetAlignment();
      }
      else
      {
        newValue.Alignment = (StringAlignment)value;
      }
      UpdateControls();
    }

    private void boldBox_CheckedChanged(object sender, EventArgs e)
    {
      if (updatingControls) return;
      newValue.Bold = boldBox.Checked;
      UpdateControls();
    }

    private void italicBox_CheckedChanged(object sender, EventArgs e)
    {
      if (updatingControls) return;
      newValue.Italic = italicBox.Checked;
      UpdateControls();
    }

    private void underlineBox_CheckedChanged(object sender, EventArgs e)
    {
      if (updatingControls) return;
      newValue.Underline = underlineBox.Checked;
      UpdateControls();
    }

    private void strikeoutBox_CheckedChanged(object sender, EventArgs e)
    {
      if (updatingControls) return;
      newValue.Strikeout = strikeoutBox.Checked;
      UpdateControls();
    }

    private void leftPaddingBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
    {
      // Only the default marker resets the padding; any other text goes through TextToPadding.
      if (leftPaddingBox.Text == Strings.DefaultString)
      {
        newValue.ResetLeftPadding();
      }
      else
      {
        float padding;
        // On a parse failure the method returns before UpdateControls, so the typed text stays in
        // the box and the stored padding is unchanged.
        if (!TextToPadding(leftPaddingBox, out padding))
          return;
        newValue.LeftPadding = padding;
      }
      UpdateControls();
    }

    private void leftPaddingBox_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (updatingControls) return;
      // Reuses the validation path. The guard sits here because leftPaddingBox_Validating itself
      // does not check updatingControls.
      leftPaddingBox_Validating(sender, new System.ComponentModel.CancelEventArgs());
    }

    private void topPaddingBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
    {
      // Same steps as the left padding, applied to the top padding.
      if (topPaddingBox.Text == Strings.DefaultString)
      {
        newValue.ResetTopPadding();
      }
      else
      {
        float padding;
        if (!TextToPadding(topPaddingBox, out padding))
          return;
        newValue.TopPadding = padding;
      }
      UpdateControls();
    }

    private void topPaddingBox_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (updatingControls) return;
      topPaddingBox_Validating(sender, new System.ComponentModel.CancelEventArgs());
    }

    private void rightPaddingBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
    {
      // Same steps as the left padding, applied to the right padding.
      if (rightPaddingBox.Text == Strings.DefaultString)
      {
        newValue.ResetRightPadding();
      }
      else
      {
        float padding;
        if (!TextToPadding(rightPaddingBox, out padding))
          return;
        newValue.RightPadding = padding;
      }
      UpdateControls();
    }

    private void rightPaddingBox_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (updatingControls) return;
      rightPaddingBox_Validating(sender, new System.ComponentModel.CancelEventArgs());
    }

    private void bottomPaddingBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
    {
      // Same steps as the left padding, applied to the bottom padding.
      if (bottomPaddingBox.Text == Strings.DefaultString)
      {
        newValue.ResetBottomPadding();
      }
      else
      {
        float padding;
        if (!TextToPadding(bottomPaddingBox, out padding))
          return;
        newValue.BottomPadding = padding;
      }
      UpdateControls();
    }

    private void bottomPaddingBox_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (updatingControls) return;
      bottomPaddingBox_Validating(sender, new System.ComponentModel.CancelEventArgs());
    }

    private bool TextToPadding(ComboBox box, out float padding)
    {
      double paddingDouble;
      // A leading sign is accepted so that negative input parses and can then be rejected below.
      // For example, "1.5" returns true with 1.5, and "-1" returns false.
      bool parsed = double.TryParse(box.Text, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands,
          NumberFormatInfo.CurrentInfo, out paddingDouble);
      // padding is always assigned, even when parsing fails, because TryParse sets the double to
      // zero on failure.
      padding = (float)paddingDouble;
      if (padding < 0) parsed = false;
      return parsed;
    }

    private void renderingHintBox_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (updatingControls) return;
      // Same pattern as the alignment box: a null Value resets the hint, and any other value is
      // cast to TextRenderingHint.
      object value = renderingHintBox.Value;
      if (value == null)
      {
        newValue.ResetRenderingHint();
      }
      else
      {
        newValue.RenderingHint = (TextRenderingHint)value;
      }
      UpdateControls();
    }

  }
}

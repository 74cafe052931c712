/*
 * Edits a working copy of a PenStyle in a modal form, letting the user set or clear each pen
 * property through combo boxes, a colour button, an opacity control and sub-dialogs. The OldValue
 * setter loads newValue, each change handler writes one property into newValue and then calls
 * UpdateControls, and UpdateControlsCore copies newValue back into every control and repaints the
 * preview. A cleared property shows as the default entry: null in an enum box, index 0 in the
 * width box. Width choices are scaled by the base form's page unit and page scale, and previews
 * multiply widths by pageToDevice.X. Brush editing goes through one static BrushStyleForm shared
 * by every instance.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;
using TorraNor.Drawing.Styles.Design.ColorEditing;

namespace TorraNor.Drawing.Styles.Design
{
  internal partial class PenStyleForm : BrushStyleParentForm
  {
    private static Color disabledColor = SystemColors.GrayText;
    /// <summary>
    /// Created on the first brush edit and reused afterwards by every PenStyleForm, so it keeps its
    /// position and settings between edits.
    /// </summary>
    private static BrushStyleForm brushStyleForm;

    /// <summary>
    /// The style being edited; every handler writes here and NewValue hands back this same object.
    /// </summary>
    private PenStyle newValue;
    private Button cancelButton;
    private Button okButton;
    private Button brushStyleEditButton;
    private ColorButton colorButton;
    private Label opacityLabel;
    private ErrorProvider errorProvider;
    private CustomComboBox widthBox;
    private ToolTip toolTip;
    private EnumComboBox dashStyleBox;
    private Button resetButton;
    private Label widthLabel;
    private Label dashStyleLabel;
    private Label colorLabel;
    private Label brushStyleLabel;
    private SampleControl sampleControl;
    private Label sampleLabel;
    private Label alignmentLabel;
    private EnumComboBox alignmentBox;
    private Label unitLabel;
    private OpacityControl opacityControl;
    private Label dashPatternLabel;
    private Button dashPatternButton;
    private Label startCapLabel;
    private EnumComboBox startCapBox;
    private Label endCapLabel;
    private EnumComboBox endCapBox;
    private EnumComboBox dashCapBox;
    private Label dashCapLabel;
    private Label unitValueLabel;
    private Label lineJoinLabel;
    private EnumComboBox lineJoinBox;
    private Button customEndCapButton;
    private Label customEndCapLabel;
    private Button customStartCapButton;
    private Label customStartCapLabel;

    private System.ComponentModel.IContainer components;

    #region Static methods (3)

    /// <summary>
    /// Flattens segments into alternating dash and space lengths, e.g. (3,1),(2,2) gives [3,1,2,2];
    /// an empty array gives an empty array.
    /// </summary>
    public static float[] SegmentsToFloats(DashSegment[] segments)
    {
      var ret = new float[segments.Length * 2];
      for (int i = 0; i < segments.Length; i++)
      {
        ret[2 * i] = segments[i].Dash;
        ret[2 * i + 1] = segments[i].Space;
      }
      return ret;
    }

    /// <summary>
    /// Nothing is drawn when either end is Custom. The pen width is Height / 2.5, so a 15-pixel
    /// item gets a 6-unit pen, and the line is inset by width + 1 at each end so the caps stay
    /// inside the bounds. Smoothing and compositing are restored afterwards because the Graphics
    /// belongs to the combo box's item drawing.
    /// </summary>
    internal static void DrawSampleCap(DrawSampleEventArgs e, LineCap startCap, LineCap endCap)
    {
      if (startCap == LineCap.Custom || endCap == LineCap.Custom)
      {
        return;
      }
      using (var activePen = new Pen(e.ForeColor))
      {
        activePen.Width = e.Bounds.Height / 2.5f;
        activePen.StartCap = startCap;
        activePen.EndCap = endCap;

        Rectangle b = e.Bounds;
        SmoothingMode oldSmoothingMode = e.Graphics.SmoothingMode;
        CompositingQuality oldCompositingQuality = e.Graphics.CompositingQuality;
        e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
        e.Graphics.CompositingQuality = CompositingQuality.GammaCorrected;
        e.Graphics.DrawLine(activePen, b.Left + activePen.Width + 1, b.Top + b.Height / 2, b.Right - activePen.Width - 1, b.Top + b.Height / 2);
        e.Graphics.SmoothingMode = oldSmoothingMode;
        e.Graphics.CompositingQuality = oldCompositingQuality;
      }
    }

    /// <summary>
    /// Draws a two-segment "&gt;" whose vertex sits at 60% of the width, so the join style shows at
    /// the bend. The pen is Height / 3.5 wide, e.g. 4 for a 14-pixel item, and the outer points are
    /// inset vertically by that width.
    /// </summary>
    internal static void DrawSampleLineJoin(DrawSampleEventArgs e)
    {
      Rectangle b;
      SmoothingMode oldSmoothingMode;
      CompositingQuality oldCompositingQuality;

      using (var activePen = new Pen(e.ForeColor))
      {
        activePen.Width = e.Bounds.Height / 3.5f;
        activePen.LineJoin = (LineJoin)e.Item;
        b = e.Bounds;
        oldSmoothingMode = e.Graphics.SmoothingMode;
        oldCompositingQuality = e.Graphics.CompositingQuality;
        e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
        e.Graphics.CompositingQuality = CompositingQuality.GammaCorrected;
        e.Graphics.DrawLines(activePen, new PointF[]
        {
          new PointF(b.Left, b.Top + activePen.Width),
          new PointF(b.Right - b.Width / 2.5f, b.Top + b.Height / 2),
          new PointF(b.Left, b.Bottom - activePen.Width)
        });
        e.Graphics.SmoothingMode = oldSmoothingMode;
        e.Graphics.CompositingQuality = oldCompositingQuality;
      }
    }

    #endregion Static methods

    #region Constructors (1)

    /// <summary>
    /// Enum types must be assigned after InitializeComponent has created the boxes.
    /// </summary>
    public PenStyleForm()
    {
      InitializeComponent();

      this.dashStyleBox.EnumType = typeof(DashStyle);
      this.alignmentBox.EnumType = typeof(PenAlignment);
      // Alignment is limited to PenAlignment.Center and PenAlignment.Inset.
      this.alignmentBox.LimitTo(PenAlignment.Center, PenAlignment.Inset);

      this.startCapBox.EnumType = typeof(LineCap);
      // AnchorMask and NoAnchor are removed because these LineCap members are a mask and a marker
      // value, not cap shapes.
      this.startCapBox.EliminateInvalid(LineCap.AnchorMask, LineCap.NoAnchor);
      this.endCapBox.EnumType = typeof(LineCap);
      this.endCapBox.EliminateInvalid(LineCap.AnchorMask, LineCap.NoAnchor);
      this.dashCapBox.EnumType = typeof(DashCap);
      this.lineJoinBox.EnumType = typeof(LineJoin);

      // This is the base-class flag that widthBox_SelectedIndexChanged tests before acting on a
      // selection.
      updatingControls = false;

      // Replaces the designer's fixed width list with one scaled to the current page unit.
      InitializePageDependentControls();

      this.colorButton.SelectedColor = PenStyle.DefaultColor;
    }

    #endregion Constructors

    #region Methods (31)

    // Protected methods (5) 
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// A null value yields a fresh PenStyle; otherwise newValue is value.Clone() cast to PenStyle,
    /// and any other SubStyle type throws InvalidCastException.
    /// </summary>
    protected override SubStyle OldValue
    {
      set
      {
        if (value == null)
        {
          this.newValue = new PenStyle();
          return;
        }
        this.newValue = (PenStyle)value.Clone();
      }
    }

    /// <summary>
    /// Picks a step per page unit, divides it by pageScale, and lists the default string, "0" and
    /// eight multiples of the step. For example, Millimeter with pageScale 1 gives 0.25 to 2.0, and
    /// Inch with pageScale 2 gives 0.005 to 0.04. The multiples are stored as doubles, which
    /// widthBox_DrawSample recognises.
    /// </summary>
    protected override void InitializePageDependentControls()
    {
      string unitName = this.pageUnit.ToString();
      double factor = 1.0;
      switch (this.pageUnit)
      {
        case GraphicsUnit.Document:
          factor = 5;
          break;
        case GraphicsUnit.Inch:
          factor = 0.01;
          break;
        case GraphicsUnit.Millimeter:
          factor = 0.25;
          break;
        default: // Display, Pixel, Point, World
          factor = 1;
          break;
      }

      factor /= this.pageScale;

      this.widthBox.Items.Clear();
      this.widthBox.Items.Add(TorraNor.Drawing.Design.Strings.DefaultString);
      this.widthBox.Items.Add("0");
      for (int i = 1; i <= 8; i++)
      {
        this.widthBox.Items.Add(i * factor);
      }
      this.unitValueLabel.Text = unitName;
    }

    /// <summary>
    /// The colour button shows a colour only for a SolidBrushStyle whose colour is set; any other
    /// brush leaves it unselected.
    /// </summary>
    protected override void UpdateControlsCore()
    {
      if (newValue.BrushStyle is SolidBrushStyle)
      {
        var solidBrushStyle = (SolidBrushStyle)newValue.BrushStyle;
        if (solidBrushStyle.ColorIsSet)
        {
          this.colorButton.SelectedColor = newValue.Color;
        }
        this.colorButton.ColorSelected = solidBrushStyle.ColorIsSet;
      }
      else
      {
        this.colorButton.ColorSelected = false;
      }
      this.opacityControl.Opacity = newValue.Opacity;
      if (newValue.WidthIsSet)
      {
        // Index -1 is set first so that a width absent from the list, such as 2.5, can still be
        // shown as typed text.
        this.widthBox.SelectedIndex = -1;
        this.widthBox.Text = newValue.Width.ToString();
      }
      else
      {
        this.widthBox.SelectedIndex = 0;
      }
      if (newValue.DashStyleIsSet)
      {
        this.dashStyleBox.Value = newValue.DashStyle;
      }
      else
      {
        this.dashStyleBox.Value = null;
      }
      // Pattern editing is enabled only when DashStyle is set to Custom; the two cap-customise
      // buttons below follow the same rule.
      this.dashPatternLabel.Enabled = (newValue.DashStyleIsSet && newValue.DashStyle == DashStyle.Custom);
      this.dashPatternButton.Enabled = dashPatternLabel.Enabled;
      if (newValue.AlignmentIsSet)
      {
        this.alignmentBox.Value = newValue.Alignment;
      }
      else
      {
        this.alignmentBox.Value = null;
      }
      if (newValue.StartCapIsSet)
      {
        this.startCapBox.Value = newValue.StartCap;
      }
      else
      {
        this.startCapBox.Value = null;
      }
      this.customStartCapLabel.Enabled = (newValue.StartCapIsSet && newValue.StartCap == LineCap.Custom);
      this.customStartCapButton.Enabled = customStartCapLabel.Enabled;
      if (newValue.EndCapIsSet)
      {
        this.endCapBox.Value = newValue.EndCap;
      }
      else
      {
        this.endCapBox.Value = null;
      }
      this.customEndCapLabel.Enabled = (newValue.EndCapIsSet && newValue.EndCap == LineCap.Custom);
      this.customEndCapButton.Enabled = customEndCapLabel.Enabled;
      if (newValue.DashCapIsSet)
      {
        this.dashCapBox.Value = newValue.DashCap;
      }
      else
      {
        this.dashCapBox.Value = null;
      }
      if (newValue.LineJoinIsSet)
      {
        this.lineJoinBox.Value = newValue.LineJoin;
      }
      else
      {
        this.lineJoinBox.Value = null;
      }
      // Reset and the preview are enabled only when at least one property is set, matching
      // sampleControl_Paint, which draws nothing for a default style.
      bool isSetSomething = !newValue.IsDefault;
      this.resetButton.Enabled = isSetSomething;
      this.sampleLabel.Enabled = isSetSomething;
      this.sampleControl.Enabled = isSetSomething;

      this.sampleControl.Invalidate();
    }

    /// <summary>
    /// Only a width box carrying an error is touched: it reverts to the default entry and its
    /// message is cleared.
    /// </summary>
    protected override void ClearErrors()
    {
      if (errorProvider.GetError(this.widthBox) != "")
      {
        this.widthBox.SelectedIndex = 0;
        errorProvider.SetError(this.widthBox, "");
      }
      this.opacityControl.ClearErrors();
    }

    // Private methods (26) 
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.brushStyleEditButton = new System.Windows.Forms.Button();
      this.cancelButton = new System.Windows.Forms.Button();
      this.okButton = new System.Windows.Forms.Button();
      this.colorLabel = new System.Windows.Forms.Label();
      this.brushStyleLabel = new System.Windows.Forms.Label();
      this.opacityLabel = new System.Windows.Forms.Label();
      this.colorButton = new ColorButton();
      this.opacityControl = new OpacityControl();
      this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
      this.widthBox = new CustomComboBox();
      this.toolTip = new System.Windows.Forms.ToolTip(this.components);
      this.dashStyleBox = new EnumComboBox();
      this.sampleControl = new SampleControl();
      this.alignmentBox = new EnumComboBox();
      this.dashPatternButton = new System.Windows.Forms.Button();
      this.startCapBox = new EnumComboBox();
      this.endCapBox = new EnumComboBox();
      this.dashCapBox = new EnumComboBox();
      this.lineJoinBox = new EnumComboBox();
      this.customEndCapButton = new System.Windows.Forms.Button();
      this.customStartCapButton = new System.Windows.Forms.Button();
      this.resetButton = new System.Windows.Forms.Button();
      this.widthLabel = new System.Windows.Forms.Label();
      this.dashStyleLabel = new System.Windows.Forms.Label();
      this.sampleLabel = new System.Windows.Forms.Label();
      this.alignmentLabel = new System.Windows.Forms.Label();
      this.unitLabel = new System.Windows.Forms.Label();
      this.dashPatternLabel = new System.Windows.Forms.Label();
      this.startCapLabel = new System.Windows.Forms.Label();
      this.endCapLabel = new System.Windows.Forms.Label();
      this.dashCapLabel = new System.Windows.Forms.Label();
      this.unitValueLabel = new System.Windows.Forms.Label();
      this.lineJoinLabel = new System.Windows.Forms.Label();
      this.customEndCapLabel = new System.Windows.Forms.Label();
      this.customStartCapLabel = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // brushStyleEditButton
      // 
      this.brushStyleEditButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.brushStyleEditButton.Location = new System.Drawing.Point(128, 40);
      this.brushStyleEditButton.Name = "brushStyleEditButton";
      this.brushStyleEditButton.Size = new System.Drawing.Size(160, 23);
      this.brushStyleEditButton.TabIndex = 3;
      this.brushStyleEditButton.Text = "Properties...";
      this.toolTip.SetToolTip(this.brushStyleEditButton, "Modify the BrushStyle");
      this.brushStyleEditButton.Click += new System.EventHandler(this.brushStyleEditButton_Click);
      // 
      // cancelButton
      // 
      this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.cancelButton.Location = new System.Drawing.Point(498, 384);
      this.cancelButton.Name = "cancelButton";
      this.cancelButton.TabIndex = 25;
      this.cancelButton.Text = "Cancel";
      // 
      // okButton
      // 
      this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.okButton.Location = new System.Drawing.Point(418, 384);
      this.okButton.Name = "okButton";
      this.okButton.TabIndex = 24;
      this.okButton.Text = "OK";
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
      this.opacityLabel.Location = new System.Drawing.Point(16, 80);
      this.opacityLabel.Name = "opacityLabel";
      this.opacityLabel.Size = new System.Drawing.Size(112, 23);
      this.opacityLabel.TabIndex = 4;
      this.opacityLabel.Text = "Opacity:";
      // 
      // colorButton
      // 
      this.colorButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.colorButton.Location = new System.Drawing.Point(128, 8);
      this.colorButton.Name = "colorButton";
      this.colorButton.SelectedColor = System.Drawing.Color.FromArgb(((byte)(0)), ((byte)(0)), ((byte)(0)));
      this.colorButton.Size = new System.Drawing.Size(160, 23);
      this.colorButton.TabIndex = 1;
      this.toolTip.SetToolTip(this.colorButton, "Select a Color");
      this.colorButton.SelectedColorChanged += new System.EventHandler(this.colorButton_SelectedColorChanged);
      // 
      // opacityControl
      // 
      this.opacityControl.Location = new System.Drawing.Point(128, 80);
      this.opacityControl.Name = "opacityControl";
      this.opacityControl.Opacity = 1F;
      this.opacityControl.Size = new System.Drawing.Size(224, 32);
      this.opacityControl.TabIndex = 5;
      this.opacityControl.OpacityChanged += new System.EventHandler(this.opacityControl_OpacityChanged);
      // 
      // errorProvider
      // 
      this.errorProvider.ContainerControl = this;
      this.errorProvider.DataMember = "";
      // 
      // widthBox
      // 
      this.widthBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
      this.widthBox.Items.AddRange(new object[] {
                                                  "(not set)",
                                                  "0",
                                                  "1",
                                                  "2",
                                                  "3",
                                                  "4",
                                                  "5",
                                                  "6",
                                                  "7",
                                                  "8"});
      this.widthBox.Location = new System.Drawing.Point(128, 128);
      this.widthBox.MaxDropDownItems = 10;
      this.widthBox.Name = "widthBox";
      this.widthBox.SampleBorder = false;
      this.widthBox.SamplePad = 3;
      this.widthBox.Size = new System.Drawing.Size(160, 23);
      this.widthBox.TabIndex = 7;
      this.widthBox.Text = "0";
      this.toolTip.SetToolTip(this.widthBox, "Select or enter a pen Width");
      this.widthBox.DrawSample += new DrawSampleEventHandler(this.widthBox_DrawSample);
      this.widthBox.Validating += new System.ComponentModel.CancelEventHandler(this.widthBox_Validating);
      this.widthBox.SelectedIndexChanged += new System.EventHandler(this.widthBox_SelectedIndexChanged);
      // 
      // dashStyleBox
      // 
      this.dashStyleBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
      this.dashStyleBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.dashStyleBox.Location = new System.Drawing.Point(128, 200);
      this.dashStyleBox.Name = "dashStyleBox";
      this.dashStyleBox.ProvideDefault = true;
      this.dashStyleBox.SampleBorder = false;
      this.dashStyleBox.SamplePad = 2;
      this.dashStyleBox.Size = new System.Drawing.Size(160, 23);
      this.dashStyleBox.TabIndex = 11;
      this.toolTip.SetToolTip(this.dashStyleBox, "Select a DashStyle");
      this.dashStyleBox.DrawSample += new DrawSampleEventHandler(this.dashStyleBox_DrawSample);
      this.dashStyleBox.SelectedIndexChanged += new System.EventHandler(this.dashStyleBox_SelectedIndexChanged);
      // 
      // sampleControl
      // 
      this.sampleControl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
      this.sampleControl.AntiAlias = false;
      this.sampleControl.Enabled = false;
      this.sampleControl.HalfBlack = true;
      this.sampleControl.Location = new System.Drawing.Point(80, 312);
      this.sampleControl.Name = "sampleControl";
      this.sampleControl.Size = new System.Drawing.Size(576, 64);
      this.sampleControl.TabIndex = 23;
      this.toolTip.SetToolTip(this.sampleControl, "A preview of the BrushStyle");
      this.sampleControl.Paint += new System.Windows.Forms.PaintEventHandler(this.sampleControl_Paint);
      // 
      // alignmentBox
      // 
      this.alignmentBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
      this.alignmentBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.alignmentBox.Location = new System.Drawing.Point(128, 272);
      this.alignmentBox.Name = "alignmentBox";
      this.alignmentBox.ProvideDefault = true;
      this.alignmentBox.Size = new System.Drawing.Size(160, 23);
      this.alignmentBox.TabIndex = 15;
      this.toolTip.SetToolTip(this.alignmentBox, "Select a PenAlignment value");
      this.alignmentBox.SelectedIndexChanged += new System.EventHandler(this.alignmentBox_SelectedIndexChanged);
      // 
      // dashPatternButton
      // 
      this.dashPatternButton.Enabled = false;
      this.dashPatternButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.dashPatternButton.Location = new System.Drawing.Point(128, 232);
      this.dashPatternButton.Name = "dashPatternButton";
      this.dashPatternButton.Size = new System.Drawing.Size(160, 23);
      this.dashPatternButton.TabIndex = 13;
      this.dashPatternButton.Text = "Customize...";
      this.toolTip.SetToolTip(this.dashPatternButton, "Customize the DashPattern");
      this.dashPatternButton.Click += new System.EventHandler(this.dashPatternButton_Click);
      // 
      // startCapBox
      // 
      this.startCapBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
      this.startCapBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.startCapBox.Location = new System.Drawing.Point(496, 16);
      this.startCapBox.Name = "startCapBox";
      this.startCapBox.ProvideDefault = true;
      this.startCapBox.SampleBorder = false;
      this.startCapBox.SamplePad = 3;
      this.startCapBox.Size = new System.Drawing.Size(160, 23);
      this.startCapBox.TabIndex = 17;
      this.toolTip.SetToolTip(this.startCapBox, "Select a LineCap value");
      this.startCapBox.DrawSample += new DrawSampleEventHandler(this.startCapBox_DrawSample);
      this.startCapBox.SelectedIndexChanged += new System.EventHandler(this.startCapBox_SelectedIndexChanged);
      // 
      // endCapBox
      // 
      this.endCapBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
      this.endCapBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.endCapBox.Location = new System.Drawing.Point(496, 88);
      this.endCapBox.Name = "endCapBox";
      this.endCapBox.ProvideDefault = true;
      this.endCapBox.SampleBorder = false;
      this.endCapBox.SamplePad = 3;
      this.endCapBox.Size = new System.Drawing.Size(160, 23);
      this.endCapBox.TabIndex = 19;
      this.toolTip.SetToolTip(this.endCapBox, "Select a LineCap value");
      this.endCapBox.DrawSample += new DrawSampleEventHandler(this.endCapBox_DrawSample);
      this.endCapBox.SelectedIndexChanged += new System.EventHandler(this.endCapBox_SelectedIndexChanged);
      // 
      // dashCapBox
      // 
      this.dashCapBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
      this.dashCapBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.dashCapBox.Location = new System.Drawing.Point(496, 160);
      this.dashCapBox.Name = "dashCapBox";
      this.dashCapBox.ProvideDefault = true;
      this.dashCapBox.SampleBorder = false;
      this.dashCapBox.SamplePad = 3;
      this.dashCapBox.Size = new System.Drawing.Size(160, 23);
      this.dashCapBox.TabIndex = 21;
      this.toolTip.SetToolTip(this.dashCapBox, "Select a DashCap value");
      this.dashCapBox.DrawSample += new DrawSampleEventHandler(this.dashCapBox_DrawSample);
      this.dashCapBox.SelectedIndexChanged += new System.EventHandler(this.dashCapBox_SelectedIndexChanged);
      // 
      // lineJoinBox
      // 
      this.lineJoinBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
      this.lineJoinBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.lineJoinBox.Location = new System.Drawing.Point(496, 200);
      this.lineJoinBox.Name = "lineJoinBox";
      this.lineJoinBox.ProvideDefault = true;
      this.lineJoinBox.SampleBorder = false;
      this.lineJoinBox.SamplePad = 3;
      this.lineJoinBox.Size = new System.Drawing.Size(160, 23);
      this.lineJoinBox.TabIndex = 21;
      this.toolTip.SetToolTip(this.lineJoinBox, "Select a LineJoin value, which specifies how consecutive lines are joined");
      this.lineJoinBox.DrawSample += new DrawSampleEventHandler(this.lineJoinBox_DrawSample);
      this.lineJoinBox.SelectedIndexChanged += new System.EventHandler(this.lineJoinBox_SelectedIndexChanged);
      // 
      // customEndCapButton
      // 
      this.customEndCapButton.Enabled = false;
      this.customEndCapButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.customEndCapButton.Location = new System.Drawing.Point(496, 120);
      this.customEndCapButton.Name = "customEndCapButton";
      this.customEndCapButton.Size = new System.Drawing.Size(160, 23);
      this.customEndCapButton.TabIndex = 28;
      this.customEndCapButton.Text = "Customize...";
      this.toolTip.SetToolTip(this.customEndCapButton, "Customize the CustomEndCap used to draw the end of lines");
      this.customEndCapButton.Click += new System.EventHandler(this.customEndCapButton_Click);
      // 
      // customStartCapButton
      // 
      this.customStartCapButton.Enabled = false;
      this.customStartCapButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.customStartCapButton.Location = new System.Drawing.Point(496, 48);
      this.customStartCapButton.Name = "customStartCapButton";
      this.customStartCapButton.Size = new System.Drawing.Size(160, 23);
      this.customStartCapButton.TabIndex = 30;
      this.customStartCapButton.Text = "Customize...";
      this.toolTip.SetToolTip(this.customStartCapButton, "Customize the CustomEndCap used to draw the beginning of lines");
      this.customStartCapButton.Click += new System.EventHandler(this.customStartCapButton_Click);
      // 
      // resetButton
      // 
      this.resetButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.resetButton.Location = new System.Drawing.Point(578, 384);
      this.resetButton.Name = "resetButton";
      this.resetButton.TabIndex = 26;
      this.resetButton.Text = "Reset";
      this.resetButton.Click += new System.EventHandler(this.resetButton_Click);
      // 
      // widthLabel
      // 
      this.widthLabel.Location = new System.Drawing.Point(16, 128);
      this.widthLabel.Name = "widthLabel";
      this.widthLabel.Size = new System.Drawing.Size(112, 23);
      this.widthLabel.TabIndex = 6;
      this.widthLabel.Text = "Width:";
      // 
      // dashStyleLabel
      // 
      this.dashStyleLabel.Location = new System.Drawing.Point(16, 200);
      this.dashStyleLabel.Name = "dashStyleLabel";
      this.dashStyleLabel.Size = new System.Drawing.Size(112, 23);
      this.dashStyleLabel.TabIndex = 10;
      this.dashStyleLabel.Text = "DashStyle:";
      // 
      // sampleLabel
      // 
      this.sampleLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
      this.sampleLabel.Enabled = false;
      this.sampleLabel.Location = new System.Drawing.Point(16, 336);
      this.sampleLabel.Name = "sampleLabel";
      this.sampleLabel.Size = new System.Drawing.Size(64, 23);
      this.sampleLabel.TabIndex = 22;
      this.sampleLabel.Text = "Samples:";
      // 
      // alignmentLabel
      // 
      this.alignmentLabel.Location = new System.Drawing.Point(16, 272);
      this.alignmentLabel.Name = "alignmentLabel";
      this.alignmentLabel.Size = new System.Drawing.Size(112, 23);
      this.alignmentLabel.TabIndex = 14;
      this.alignmentLabel.Text = "Alignment:";
      // 
      // unitLabel
      // 
      this.unitLabel.Location = new System.Drawing.Point(16, 160);
      this.unitLabel.Name = "unitLabel";
      this.unitLabel.Size = new System.Drawing.Size(112, 23);
      this.unitLabel.TabIndex = 8;
      this.unitLabel.Text = "Width Unit:";
      // 
      // dashPatternLabel
      // 
      this.dashPatternLabel.Enabled = false;
      this.dashPatternLabel.Location = new System.Drawing.Point(16, 232);
      this.dashPatternLabel.Name = "dashPatternLabel";
      this.dashPatternLabel.Size = new System.Drawing.Size(112, 23);
      this.dashPatternLabel.TabIndex = 12;
      this.dashPatternLabel.Text = "DashPattern:";
      // 
      // startCapLabel
      // 
      this.startCapLabel.Location = new System.Drawing.Point(384, 16);
      this.startCapLabel.Name = "startCapLabel";
      this.startCapLabel.Size = new System.Drawing.Size(112, 23);
      this.startCapLabel.TabIndex = 16;
      this.startCapLabel.Text = "StartCap:";
      // 
      // endCapLabel
      // 
      this.endCapLabel.Location = new System.Drawing.Point(384, 88);
      this.endCapLabel.Name = "endCapLabel";
      this.endCapLabel.Size = new System.Drawing.Size(112, 23);
      this.endCapLabel.TabIndex = 18;
      this.endCapLabel.Text = "EndCap:";
      // 
      // dashCapLabel
      // 
      this.dashCapLabel.Location = new System.Drawing.Point(384, 160);
      this.dashCapLabel.Name = "dashCapLabel";
      this.dashCapLabel.Size = new System.Drawing.Size(112, 23);
      this.dashCapLabel.TabIndex = 20;
      this.dashCapLabel.Text = "DashCap:";
      // 
      // unitValueLabel
      // 
      this.unitValueLabel.Location = new System.Drawing.Point(128, 160);
      this.unitValueLabel.Name = "unitValueLabel";
      this.unitValueLabel.Size = new System.Drawing.Size(88, 23);
      this.unitValueLabel.TabIndex = 9;
      this.unitValueLabel.Text = "Display";
      // 
      // lineJoinLabel
      // 
      this.lineJoinLabel.Location = new System.Drawing.Point(384, 200);
      this.lineJoinLabel.Name = "lineJoinLabel";
      this.lineJoinLabel.Size = new System.Drawing.Size(112, 23);
      this.lineJoinLabel.TabIndex = 20;
      this.lineJoinLabel.Text = "LineJoin:";
      // 
      // customEndCapLabel
      // 
      this.customEndCapLabel.Enabled = false;
      this.customEndCapLabel.Location = new System.Drawing.Point(384, 120);
      this.customEndCapLabel.Name = "customEndCapLabel";
      this.customEndCapLabel.Size = new System.Drawing.Size(112, 23);
      this.customEndCapLabel.TabIndex = 27;
      this.customEndCapLabel.Text = "CustomEndCap:";
      // 
      // customStartCapLabel
      // 
      this.customStartCapLabel.Enabled = false;
      this.customStartCapLabel.Location = new System.Drawing.Point(384, 48);
      this.customStartCapLabel.Name = "customStartCapLabel";
      this.customStartCapLabel.Size = new System.Drawing.Size(112, 23);
      this.customStartCapLabel.TabIndex = 29;
      this.customStartCapLabel.Text = "CustomStartCap:";
      // 
      // PenStyleForm
      // 
      this.AcceptButton = this.okButton;
      this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
      this.CancelButton = this.cancelButton;
      this.ClientSize = new System.Drawing.Size(666, 417);
      this.Controls.Add(this.customStartCapButton);
      this.Controls.Add(this.customStartCapLabel);
      this.Controls.Add(this.customEndCapButton);
      this.Controls.Add(this.customEndCapLabel);
      this.Controls.Add(this.dashPatternButton);
      this.Controls.Add(this.dashPatternLabel);
      this.Controls.Add(this.unitLabel);
      this.Controls.Add(this.alignmentLabel);
      this.Controls.Add(this.alignmentBox);
      this.Controls.Add(this.sampleControl);
      this.Controls.Add(this.sampleLabel);
      this.Controls.Add(this.dashStyleLabel);
      this.Controls.Add(this.widthLabel);
      this.Controls.Add(this.resetButton);
      this.Controls.Add(this.okButton);
      this.Controls.Add(this.cancelButton);
      this.Controls.Add(this.widthBox);
      this.Controls.Add(this.dashStyleBox);
      this.Controls.Add(this.opacityControl);
      this.Controls.Add(this.colorLabel);
      this.Controls.Add(this.brushStyleLabel);
      this.Controls.Add(this.opacityLabel);
      this.Controls.Add(this.colorButton);
      this.Controls.Add(this.brushStyleEditButton);
      this.Controls.Add(this.startCapLabel);
      this.Controls.Add(this.startCapBox);
      this.Controls.Add(this.endCapLabel);
      this.Controls.Add(this.endCapBox);
      this.Controls.Add(this.dashCapBox);
      this.Controls.Add(this.dashCapLabel);
      this.Controls.Add(this.unitValueLabel);
      this.Controls.Add(this.lineJoinLabel);
      this.Controls.Add(this.lineJoinBox);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
      this.Name = "PenStyleForm";
      this.ShowInTaskbar = false;
      this.Text = "PenStyle Properties";
      this.ResumeLayout(false);

    }

    /// <summary>
    /// Clears every property of newValue and then refreshes all controls from it.
    /// </summary>
    private void resetButton_Click(object sender, EventArgs e)
    {
      this.newValue.Reset();
      UpdateControls();
    }

    /// <summary>
    /// Splits the control into two halves and draws a line and a square in each with the edited
    /// style. For a 576x64 control: half 288, gap 34, boxSize 38, the line runs from x 34 to 182,
    /// the square starts at x 216, y 13, and the second half repeats this shifted by 288.
    /// </summary>
    private void sampleControl_Paint(object sender, PaintEventArgs e)
    {
      if (newValue.IsDefault)
      {
        return;
      }

      int half = this.sampleControl.Width / 2;
      int gap = (int)(this.sampleControl.Width * 0.06);
      int halfHeight = this.sampleControl.Height / 2;
      int boxSize = (int)(this.sampleControl.Height * 0.6);

      int left = gap;
      int right = half - gap * 2 - boxSize;
      int leftBox = half - gap - boxSize;
      int topBox = (this.sampleControl.Height - boxSize) / 2;

      e.Graphics.CompositingQuality = CompositingQuality.GammaCorrected;
      // The result of Union with DrawContext.DefaultPenStyle is drawn here, not newValue itself.
      PenStyle style = this.newValue.Union(DrawContext.DefaultPenStyle);
      using (var gp = new GraphicsPath())
      {
        gp.AddLine(left, halfHeight, right, halfHeight);
        DrawPath(e.Graphics, gp, style);
        gp.Reset();
        gp.AddRectangle(new RectangleF(leftBox, topBox, boxSize, boxSize));
        DrawPath(e.Graphics, gp, style);
        gp.Reset();
        gp.AddLine(left + half, halfHeight, right + half, halfHeight);
        DrawPath(e.Graphics, gp, style);
        gp.Reset();
        gp.AddRectangle(new RectangleF(leftBox + half, topBox, boxSize, boxSize));
        DrawPath(e.Graphics, gp, style);
      }
    }

    /// <summary>
    /// Uses two pens. The first, with its width scaled to device units, measures the path bounds
    /// including the stroke under an identity matrix. Those bounds go to ToPen(bounds) for the pen
    /// that draws, whose width must be scaled again because it is a new pen.
    /// </summary>
    private void DrawPath(Graphics g, GraphicsPath path, PenStyle s)
    {
      RectangleF bounds;

      using (var pen = s.ToPen())
      {
        pen.Width *= this.pageToDevice.X;
        using (var matrix = new Matrix())
        {
          bounds = path.GetBounds(matrix, pen);
        }
      }
      using (Pen pen = s.ToPen(bounds))
      {
        pen.Width *= this.pageToDevice.X;
        g.DrawPath(pen, path);
      }
    }

    /// <summary>
    /// Opacity is captured before the brush changes, because selecting a colour on a non-solid
    /// brush replaces it with a new SolidBrushStyle. For example, opacity 0.5 set on another brush
    /// type, then picking red, gives a solid red brush with opacity 0.5 restored below.
    /// </summary>
    private void colorButton_SelectedColorChanged(object sender, EventArgs e)
    {
      bool opacityIsSet = (this.newValue.BrushStyleIsSet && this.newValue.BrushStyle.OpacityIsSet);
      float oldOpacity = this.newValue.Opacity;
      var button = (ColorButton)sender;
      Color color = button.SelectedColor;
      var brushStyle = this.newValue.BrushStyle as SolidBrushStyle;
      if (button.ColorSelected)
      {
        if (brushStyle == null)
        {
          brushStyle = new SolidBrushStyle(color);
          this.newValue.BrushStyle = brushStyle;
        }
        else
        {
          brushStyle.Color = color;
        }
      }
      else if (brushStyle != null)
      {
        // Deselecting the colour clears only the colour and keeps the solid brush object.
        brushStyle.ResetColor();
      }
      if (opacityIsSet && brushStyle != null)
      {
        brushStyle.Opacity = oldOpacity;
      }
      UpdateControls();
    }

    /// <summary>
    /// The shared form is built once with the pen default colour and centred on its parent. Only an
    /// OK result stores a clone of its NewValue; cancelling leaves newValue untouched.
    /// </summary>
    private void brushStyleEditButton_Click(object sender, EventArgs e)
    {
      if (PenStyleForm.brushStyleForm == null)
      {
        PenStyleForm.brushStyleForm = new BrushStyleForm();
        PenStyleForm.brushStyleForm.DefaultColor = PenStyle.DefaultColor;
        PenStyleForm.brushStyleForm.StartPosition = FormStartPosition.CenterParent;
      }
      DialogResult result = PenStyleForm.brushStyleForm.EditValue(this.Provider, this.newValue.BrushStyle);
      if (result == DialogResult.OK)
      {
        this.newValue.BrushStyle = (BrushStyle)PenStyleForm.brushStyleForm.NewValue.Clone();
        UpdateControls();
      }
    }

    private void opacityControl_OpacityChanged(object sender, EventArgs e)
    {
      this.newValue.Opacity = this.opacityControl.Opacity;
      UpdateControls();
    }

    /// <summary>
    /// The default string resets the width. Otherwise the text must parse as a number of at least
    /// zero. On failure the error icon is set and the method returns before touching newValue, and
    /// e.Cancel is never set, so focus can still leave the box. For example, "1.5" sets 1.5 and
    /// "-1" shows the error.
    /// </summary>
    private void widthBox_Validating(object sender, CancelEventArgs e)
    {
      var box = (ComboBox)sender;
      if (box.Text == TorraNor.Drawing.Design.Strings.DefaultString)
      {
        this.newValue.ResetWidth();
      }
      else
      {
        float width;
        bool success = TextToWidth(box.Text, out width);
        if (!success || width < 0)
        {
          errorProvider.SetError(box, "Please a non-negative floating-point number.");
          return;
        }
        this.newValue.Width = width;
      }
      errorProvider.SetError(box, "");

      UpdateControls();
    }

    /// <summary>
    /// While updatingControls is true the change is ignored; otherwise a picked entry is validated
    /// at once through widthBox_Validating, whose CancelEventArgs result is discarded.
    /// </summary>
    private void widthBox_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      if (updatingControls)
      {
        return;
      }
      widthBox_Validating(sender, new CancelEventArgs());
    }

    /// <summary>
    /// Items are doubles from the scaled list or strings such as "0"; the default string fails to
    /// parse and draws nothing. The width is scaled to device units, so with pageToDevice.X of 4 an
    /// entry of 0.5 draws 2 pixels wide.
    /// </summary>
    private void widthBox_DrawSample(object sender, DrawSampleEventArgs e)
    {
      float width;

      if (e.Item is double)
      {
        width = Convert.ToSingle(e.Item);
      }
      else if (e.Item is string && TextToWidth((string)e.Item, out width) && width >= 0)
      {
      }
      else return;
      width *= this.pageToDevice.X;
      using (var pen = new Pen(e.ForeColor, width))
      {
        DrawSampleLine(e, pen);
      }
    }

    /// <summary>
    /// Parses with the current culture and NumberStyles.Float. On failure doubleWidth is 0, so
    /// width is 0 and false is returned. A value beyond float range converts to infinity.
    /// </summary>
    private bool TextToWidth(string text, out float width)
    {
      double doubleWidth;
      bool success = Double.TryParse(text, NumberStyles.Float, NumberFormatInfo.CurrentInfo, out doubleWidth);
      width = (float)doubleWidth;
      return success;
    }

    /// <summary>
    /// A null Value means the default entry was picked, so DashStyle is cleared; the refresh then
    /// enables pattern editing if Custom was chosen. The alignment, cap and line-join handlers
    /// below follow the same pattern.
    /// </summary>
    private void dashStyleBox_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      var enumBox = (EnumComboBox)sender;
      object value = enumBox.Value;
      if (value == null)
      {
        this.newValue.ResetDashStyle();
      }
      else
      {
        this.newValue.DashStyle = (DashStyle)value;
      }
      UpdateControls();
    }

    /// <summary>
    /// The Custom entry previews the pattern currently held in newValue rather than a fixed
    /// pattern.
    /// </summary>
    private void dashStyleBox_DrawSample(object sender, DrawSampleEventArgs e)
    {
      using (var pen = new Pen(e.ForeColor, 2.0f))
      {
        pen.DashStyle = (DashStyle)e.Item;
        if (pen.DashStyle == DashStyle.Custom)
        {
          pen.DashPattern = this.newValue.DashPattern;
        }
        DrawSampleLine(e, pen);
      }
    }

    private void alignmentBox_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      var enumBox = (EnumComboBox)sender;
      object value = enumBox.Value;
      if (value == null)
      {
        this.newValue.ResetAlignment();
      }
      else
      {
        this.newValue.Alignment = (PenAlignment)value;
      }
      UpdateControls();
    }

    private void startCapBox_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      var enumBox = (EnumComboBox)sender;
      object value = enumBox.Value;
      if (value == null)
      {
        this.newValue.ResetStartCap();
      }
      else
      {
        this.newValue.StartCap = (LineCap)value;
      }
      UpdateControls();
    }

    private void endCapBox_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      var enumBox = (EnumComboBox)sender;
      object value = enumBox.Value;
      if (value == null)
      {
        this.newValue.ResetEndCap();
      }
      else
      {
        this.newValue.EndCap = (LineCap)value;
      }
      UpdateControls();
    }

    private void dashCapBox_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      var enumBox = (EnumComboBox)sender;
      object value = enumBox.Value;
      if (value == null)
      {
        this.newValue.ResetDashCap();
      }
      else
      {
        this.newValue.DashCap = (DashCap)value;
      }
      UpdateControls();
    }

    /// <summary>
    /// Shows the candidate cap at the start only, with a flat end.
    /// </summary>
    private void startCapBox_DrawSample(object sender, DrawSampleEventArgs e)
    {
      DrawSampleCap(e, (LineCap)e.Item, LineCap.Flat);
    }

    private void endCapBox_DrawSample(object sender, DrawSampleEventArgs e)
    {
      DrawSampleCap(e, LineCap.Flat, (LineCap)e.Item);
    }

    /// <summary>
    /// Each DashCap maps to the LineCap of the same name for the preview; any other value stays
    /// Flat. Both ends get the cap.
    /// </summary>
    private void dashCapBox_DrawSample(object sender, DrawSampleEventArgs e)
    {
      var cap = LineCap.Flat;
      switch ((DashCap)e.Item)
      {
        case DashCap.Flat:
          cap = LineCap.Flat;
          break;

        case DashCap.Round:
          cap = LineCap.Round;
          break;

        case DashCap.Triangle:
          cap = LineCap.Triangle;
          break;
      }
      DrawSampleCap(e, cap, cap);
    }

    /// <summary>
    /// The current cap is passed in only when it is set; a null result means the dialog was
    /// cancelled and nothing changes.
    /// </summary>
    private void customStartCapButton_Click(object sender, EventArgs e)
    {
      var cap = newValue.CustomStartCapIsSet ? newValue.CustomStartCap : null;
      cap = EditCustomCap(cap);
      if (cap == null)
      {
        return;
      }
      this.newValue.CustomStartCap = cap;
      this.UpdateControls();
    }

    private void customEndCapButton_Click(object sender, EventArgs e)
    {
      var cap = newValue.CustomEndCapIsSet ? newValue.CustomEndCap : null;
      cap = EditCustomCap(cap);
      if (cap == null)
      {
        return;
      }
      this.newValue.CustomEndCap = cap;
      this.UpdateControls();
    }

    /// <summary>
    /// Pairs the flat pattern into segments, reusing the last dash as its space when the length is
    /// odd, so [3,1,2] becomes (3,1),(2,2). On OK it is flattened back, giving [3,1,2,2]. An empty
    /// pattern yields no segments.
    /// </summary>
    private void dashPatternButton_Click(object sender, EventArgs e)
    {
      float[] pattern = this.newValue.DashPattern;
      var segments = new DashSegment[(pattern.Length + 1) / 2];
      for (int i = 0; i < segments.Length; i++)
      {
        float dash = pattern[2 * i];
        float space = 2 * i + 1 < pattern.Length ? pattern[2 * i + 1] : dash;
        segments[i] = new DashSegment(dash, space);
      }
      using (var form = new DashPatternForm())
      {
        form.DashPattern = segments;
        DialogResult result = EditorService.ShowDialog(form);
        if (result != DialogResult.OK)
        {
          return;
        }
        this.newValue.DashPattern = SegmentsToFloats(form.DashPattern);
        this.UpdateControls();
      }
    }

    /// <summary>
    /// The given cap is cloned and cast to ArrowCap, so any other CustomCap subtype throws
    /// InvalidCastException. OK returns a clone of the edited cap; any other result returns null.
    /// The form is disposed on every path.
    /// </summary>
    private CustomCap EditCustomCap(CustomCap cap)
    {
      using (var form = new CustomCapForm())
      {
        if (cap != null)
        {
          form.CustomCap = (ArrowCap)cap.Clone();
        }
        DialogResult result = EditorService.ShowDialog(form);
        if (result == DialogResult.OK)
        {
          return form.CustomCap.Clone();
        }
        return null;
      }
    }

    private void lineJoinBox_SelectedIndexChanged(object sender, EventArgs e)
    {
      var enumBox = (EnumComboBox)sender;
      object value = enumBox.Value;
      if (value == null)
      {
        this.newValue.ResetLineJoin();
      }
      else
      {
        this.newValue.LineJoin = (LineJoin)value;
      }
      UpdateControls();
    }

    private void lineJoinBox_DrawSample(object sender, DrawSampleEventArgs e)
    {
      DrawSampleLineJoin(e);
    }

    /// <summary>
    /// Draws a horizontal line through the vertical middle of the item, from its left edge to Right
    /// - 1.
    /// </summary>
    private void DrawSampleLine(DrawSampleEventArgs e, Pen pen)
    {
      Rectangle b = e.Bounds;
      e.Graphics.DrawLine(pen, b.Left, b.Top + b.Height / 2, b.Right - 1, b.Top + b.Height / 2);
    }

    #endregion Methods

    #region Properties (1)

    /// <summary>
    /// Returns the working object itself, so changes the caller makes to it also change the form's
    /// state.
    /// </summary>
    public PenStyle NewValue
    {
      get
      {
        return this.newValue;
      }
    }

    #endregion Properties
  }
}

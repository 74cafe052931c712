/*
 * Describes a linear gradient fill as an editable, serializable style and builds a GDI+
 * LinearGradientBrush from it on demand. Most optional properties pair a value with a bit in a
 * SetFlags mask, so the code can tell an explicitly set value from a default. The ShouldSerialize,
 * IsSet and Reset members all read that mask, and setters raise a Display change when the flag is
 * first set or the value differs. Union, Intersect and Equivalent combine or compare two styles
 * property by property using those flags. The ToBrush overloads resolve Bounds against a drawing
 * area before building the brush.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Design;
using System.Runtime.InteropServices;
using TorraNor.Drawing.Styles.Design;

namespace TorraNor.Drawing.Styles {
  [TypeConverter(typeof(LinearGradientBrushStyleConverter))]
  public sealed class LinearGradientBrushStyle : BrushStyle {
    public LinearGradientBrushStyle() {
    }

    /// <summary>
    /// Only the gradient type is chosen; bounds stay at DefaultBounds and every optional property
    /// stays unset.
    /// </summary>
    public LinearGradientBrushStyle(GradientType gradientType) : this() {
      this.data.GradientType = gradientType;
    }

    public LinearGradientBrushStyle(float x, float y, float width, float height, BrushBoundsType boundsType, GradientType gradientType)
      : this(new RectangleF(x, y, width, height), boundsType, gradientType) {
    }

    /// <summary>
    /// Rejects a rectangle whose width and height are both zero or less; one positive side is
    /// enough, so 0 by 10 passes. Fields are written directly, so the constructor raises no change
    /// notification.
    /// </summary>
    public LinearGradientBrushStyle(RectangleF bounds, BrushBoundsType boundsType, GradientType gradientType)
      : this() {
      Check.Argument(bounds.Width > 0 || bounds.Height > 0, "bounds", "Either the width or the height must be greater than 0.");
      this.data.GradientType = gradientType;
      this.bounds = bounds;
      this.data.BoundsType = boundsType;
    }

    /// <summary>
    /// Always builds a TwoColor gradient. Assigning through StartColor and EndColor marks both
    /// colors as set, even when they equal the defaults.
    /// </summary>
    private LinearGradientBrushStyle(RectangleF bounds, BrushBoundsType boundsType, Color startColor, Color endColor)
      : this(bounds, boundsType, GradientType.TwoColor) {
      this.StartColor = startColor;
      this.EndColor = endColor;
    }

    public LinearGradientBrushStyle(RectangleF bounds, BrushBoundsType boundsType, Color startColor, Color endColor, LinearGradientMode orientation)
      : this(bounds, boundsType, startColor, endColor) {
      // Maps the four GDI+ gradient modes to angles in degrees: Horizontal 0, ForwardDiagonal 45,
      // Vertical 90, BackwardDiagonal 135. Even 0 marks the angle as set, and any other mode
      // leaves Angle unset.
      switch (orientation) {
        case LinearGradientMode.Horizontal:
          this.Angle = 0f;
          break;

        case LinearGradientMode.Vertical:
          this.Angle = 90f;
          break;

        case LinearGradientMode.ForwardDiagonal:
          this.Angle = 45f;
          break;

        case LinearGradientMode.BackwardDiagonal:
          this.Angle = 135f;
          break;
      }
    }

    public LinearGradientBrushStyle(RectangleF bounds, BrushBoundsType boundsType, Color startColor, Color endColor, float angle, bool scaleableAngle)
      : this(bounds, boundsType, startColor, endColor) {
      this.Angle           = angle;
      this.ScaleableAngle  = scaleableAngle;
    }
    /// <summary>
    /// Factors are appended after the angle is set. They reach the brush only when there are at
    /// least two and the type is TwoColor.
    /// </summary>
    public LinearGradientBrushStyle(RectangleF bounds, BrushBoundsType boundsType, Color startColor, Color endColor, float angle, bool scaleableAngle, params BlendFactor[] blendFactors)
      : this(bounds, boundsType, startColor, endColor, angle, scaleableAngle) {
      this.BlendFactors.AddRange(blendFactors);
    }

    /// <summary>
    /// Uses MultipleColor, so StartColor and EndColor report their defaults. The gradient colors
    /// supply the colors when there are two or more.
    /// </summary>
    public LinearGradientBrushStyle(RectangleF bounds, BrushBoundsType boundsType, float angle, bool scaleableAngle, params GradientColor[] gradientColors) : this(bounds, boundsType, GradientType.MultipleColor) {
      this.Angle           = angle;
      this.ScaleableAngle  = scaleableAngle;
      this.GradientColors.AddRange(gradientColors);
    }

    /// <summary>
    /// Only the alpha of the default colors changes and no SetFlags bit is set. StartOpacityIsSet
    /// and EndOpacityIsSet then depend only on the resulting alpha.
    /// </summary>
    public LinearGradientBrushStyle(float startOpacity, float endOpacity) : this() {
      this.StartOpacity = startOpacity;
      this.EndOpacity = endOpacity;
    }

    /// <summary>
    /// Changing the type does not clear colors, blend factors or focus values. It only changes
    /// which of them ShouldSerialize and ToBrush use.
    /// </summary>
    [DefaultValue(GradientType.TwoColor)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public GradientType GradientType {
      get {
        return this.data.GradientType;
      }

      set {
        if (value == this.GradientType)
          return;

        this.data.GradientType = value;
        this.OnChanged(ChangeType.Display);
      }
    }
    
    /// <summary>
    /// A change is raised only when the rectangle differs. Constructors, Clone and Union write the
    /// field directly and raise nothing.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public RectangleF Bounds {
      get {
        return this.bounds;
      }

      set {
        if (value == this.bounds)
          return;

        this.bounds = value;
        this.OnChanged(ChangeType.Display);
      }
    }

    internal bool ShouldSerializeBounds() {
      return this.bounds != DefaultBounds;
    }
    public const BrushBoundsType DefaultBoundsType = BrushBoundsType.Relative;

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public BrushBoundsType BoundsType {
      get {
        return this.data.BoundsType;
      }

      set {
        if (value == this.BoundsType)
          return;

        this.data.BoundsType = value;
        this.OnChanged(ChangeType.Display);
      }
    }

    /// <summary>
    /// Relative is the default, so only other bounds kinds are serialized.
    /// </summary>
    internal bool ShouldSerializeBoundsType() {
      return this.BoundsType != BrushBoundsType.Relative;
    }

    /// <summary>
    /// Unlike GradientType, the setter records the flag even when the value is unchanged. Assigning
    /// 0 to a fresh style makes AngleIsSet true and raises one change.
    /// </summary>
    public float Angle {
      get {
        return this.angle;
      }

      set {
        bool changed = false;

        if (value != this.angle) {
          this.angle = value;
          changed = true;
        }

        this.SetProperty(SetFlags.Angle, changed);
      }
    }
    private bool ShouldSerializeAngle() {
      return this.AngleIsSet; 
    }

    public bool AngleIsSet {
      get {
        return this.data.IsSet(SetFlags.Angle);
      }
    }

    /// <summary>
    /// A change is raised only if AngleIsSet was true. ScaleableAngle is left as it is.
    /// </summary>
    public void ResetAngle() {
      this.angle = 0;
      this.Reset(SetFlags.Angle);
    }

    /// <summary>
    /// Has no set flag of its own; it is serialized, cloned and merged together with Angle. Its
    /// default of true comes from the Data initializer.
    /// </summary>
    public bool ScaleableAngle {
      get {
        return this.data.ScaleableAngle;
      }

      set {
        if (value == this.ScaleableAngle)
          return;

        this.data.ScaleableAngle = value;
        this.OnChanged(ChangeType.Display);
      }
    }

    private bool ShouldSerializeScaleableAngle() {
      return this.AngleIsSet && !this.ScaleableAngle; 
    }

    /// <summary>
    /// Restores true without raising a change.
    /// </summary>
    private void ResetScaleableAngle() {
      this.data.ScaleableAngle = true;
    }

    public WrapMode WrapMode {
      get {
        return this.data.WrapMode;
      }

      set {
        // LinearGradientBrush does not accept WrapMode.Clamp, so the value is refused here before
        // it can reach ToBrush.
        Check.Argument(value != WrapMode.Clamp, "value", "WrapMode can be set to any value except Clamp.");

        bool changed = false;

        if (value != this.WrapMode) {
          this.data.WrapMode = value;
          changed = true;
        }

        this.SetProperty(SetFlags.WrapMode, changed);
      }
    }

    private bool ShouldSerializeWrapMode() {
      return this.WrapModeIsSet;
    }

    public bool WrapModeIsSet {
      get {
        return this.data.IsSet(SetFlags.WrapMode);
      }
    }

    /// <summary>
    /// Tile is the default, and in that case ToBrush leaves the brush's own wrap mode alone.
    /// </summary>
    public void ResetWrapMode() {
      this.data.WrapMode = DefaultWrapMode;
      this.Reset(SetFlags.WrapMode);
    }
    
    public bool GammaCorrection {
      get {
        return this.data.GammaCorrection;
      }

      set {
        bool changed = false;

        if (value != this.GammaCorrection) {
          this.data.GammaCorrection = value;
          changed = true;
        }

        this.SetProperty(SetFlags.GammaCorrection, changed);
      }
    }
    
    private bool ShouldSerializeGammaCorrection() {
      return this.GammaCorrectionIsSet;
    }

    public bool GammaCorrectionIsSet {
      get {
        return this.data.IsSet(SetFlags.GammaCorrection);
      }
    }

    public void ResetGammaCorrection() {
      this.data.GammaCorrection = false;
      this.Reset(SetFlags.GammaCorrection);
    }

    /// <summary>
    /// Used as the bell or triangle peak position by ToBrush. Values outside 0 to 1 are refused,
    /// and an in-range value marks the flag.
    /// </summary>
    public float Focus {
      get {
        return this.focus;
      }

      set {
        Check.Argument(value >= 0f && value <= 1f, "value", "Focus must be a number between 0 and 1.");

        bool changed = false;

        if (value != this.Focus) {
          this.focus = value;
          changed = true;
        }

        this.SetProperty(SetFlags.Focus, changed);
      }
    }

    /// <summary>
    /// Focus and FocusScale only matter for TwoColorBell and TwoColorTriangular, so for other types
    /// they are not serialized even when set.
    /// </summary>
    private bool ShouldSerializeFocus() {
      return this.FocusIsSet && 
            (this.GradientType == GradientType.TwoColorBell || 
             this.GradientType == GradientType.TwoColorTriangular);
    }

    public bool FocusIsSet {
      get {
        return this.data.IsSet(SetFlags.Focus);
      }
    }

    public void ResetFocus() {
      this.focus = DefaultFocus;
      this.Reset(SetFlags.Focus);
    }

    public float FocusScale {
      get {
        return this.focusScale;
      }

      set {
        Check.Argument(value >= 0f && value <= 1f, "value", "FocusScale must be a number between 0 and 1.");

        bool changed = false;

        if (value != this.FocusScale) {
          this.focusScale = value;
          changed = true;
        }

        this.SetProperty(SetFlags.FocusScale, changed);
      }
    }

    private bool ShouldSerializeFocusScale() {
      return this.FocusScaleIsSet && 
            (this.GradientType == GradientType.TwoColorBell || 
             this.GradientType == GradientType.TwoColorTriangular);
    }

    public bool FocusScaleIsSet {
      get {
        return this.data.IsSet(SetFlags.FocusScale);
      }
    }

    public void ResetFocusScale() {
      this.focusScale = DefaultFocusScale;
      this.Reset(SetFlags.FocusScale);
    }

    /// <summary>
    /// Under MultipleColor the getter hides the stored color and returns default white, while the
    /// setter still stores into the field. The stored color shows again once the type changes back.
    /// </summary>
    public Color StartColor {
      get {
        if (this.GradientType == GradientType.MultipleColor)
          return DefaultStartColor;

        return this.startColor;
      }

      set {
        // CopyRGB's result serves as the changed flag, and SetFlags.StartColor is recorded on
        // every assignment.
        this.SetProperty(SetFlags.StartColor, ColorUtility.CopyRGB(value, ref this.startColor));
      }
    }

    public static readonly Color DefaultStartColor = Color.FromArgb(255, 255, 255, 255);

    private bool ShouldSerializeStartColor() {
      return this.StartColorIsSet && this.GradientType != GradientType.MultipleColor; 
    }

    public bool StartColorIsSet {
      get {
        return this.data.IsSet(SetFlags.StartColor);
      }
    }

    public void ResetStartColor() {
      ColorUtility.CopyRGB(DefaultStartColor, ref this.startColor);
      this.Reset(SetFlags.StartColor);
    }

    public float StartOpacity {
      get {
        return ColorUtility.GetOpacity(this.startColor);
      }

      set {
        if (ColorUtility.SetOpacity(ref this.startColor, value))
          this.OnChanged(ChangeType.Display); 
      }
    }
    private bool ShouldSerializeStartOpacity() {
      return this.StartOpacityIsSet && this.GradientType != GradientType.MultipleColor; 
    }

    /// <summary>
    /// True whenever the stored alpha is not 255. No SetFlags bit is involved, so Reset(SetFlags)
    /// never clears it.
    /// </summary>
    public bool StartOpacityIsSet {
      get {
        return this.startColor.A != 255;
      }
    }

    /// <summary>
    /// Goes through the setter, so a change is raised only if SetOpacity reports that the alpha
    /// changed.
    /// </summary>
    public void ResetStartOpacity() {
      this.StartOpacity = 1;
    }

    /// <summary>
    /// Mirrors StartColor, returning default black under MultipleColor.
    /// </summary>
    public Color EndColor {
      get {
        if (this.GradientType == GradientType.MultipleColor)
          return DefaultEndColor;

        return this.endColor;
      }

      set {
        this.SetProperty(SetFlags.EndColor, ColorUtility.CopyRGB(value, ref this.endColor));
      }
    }

    public static readonly Color DefaultEndColor = Color.FromArgb(255, 0, 0, 0);

    private bool ShouldSerializeEndColor() {
      return this.EndColorIsSet && this.GradientType != GradientType.MultipleColor; 
    }

    public bool EndColorIsSet {
      get {
        return this.data.IsSet(SetFlags.EndColor);
      }
    }

    public void ResetEndColor() {
      ColorUtility.CopyRGB(DefaultEndColor, ref this.endColor);
      this.Reset(SetFlags.EndColor);
    }

    public float EndOpacity {
      get {
        return ColorUtility.GetOpacity(this.endColor);
      }

      set {
        if (ColorUtility.SetOpacity(ref this.endColor, value))
          this.OnChanged(ChangeType.Display); 
      }
    }
    private bool ShouldSerializeEndOpacity() {
      return this.EndOpacityIsSet && this.GradientType != GradientType.MultipleColor; 
    }

    public bool EndOpacityIsSet {
      get {
        return this.endColor.A != 255;
      }
    }

    public void ResetEndOpacity() {
      this.EndOpacity = 1;
    }

    /// <summary>
    /// Created on first access with a reference to this style. ShouldSerializeBlendFactors reads
    /// the field instead, so checking never creates the collection.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public BlendFactorCollection BlendFactors {
      get  {
        if (this.blendFactors == null) 
          this.blendFactors = new BlendFactorCollection(this);

        return this.blendFactors;
      }
    }
    /// <summary>
    /// At least two factors are needed, and only under TwoColor. Three factors under TwoColorBell,
    /// for example, are neither serialized nor applied.
    /// </summary>
    private bool ShouldSerializeBlendFactors() {
      return this.GradientType == GradientType.TwoColor && this.blendFactors != null && this.blendFactors.Count > 1;
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public GradientColorCollection GradientColors {
      get {
        if (this.gradientColors == null) 
          this.gradientColors = new GradientColorCollection(this);

        return this.gradientColors;
      }
    }
    /// <summary>
    /// Needs two or more colors under MultipleColor; one color alone is neither serialized nor
    /// applied by ToBrush.
    /// </summary>
    private bool ShouldSerializeGradientColors() {
      return this.GradientType == GradientType.MultipleColor && this.gradientColors != null && this.gradientColors.Count > 1;
    }

    /// <summary>
    /// When a multi-color list is in use, its opacity is reported. Otherwise ColorUtility combines
    /// the alphas of the two end colors.
    /// </summary>
    public override float Opacity {
      get {
        if (this.ShouldSerializeGradientColors())
          return this.GradientColors.Opacity;
        else
          return ColorUtility.GetOpacity(this.startColor, this.endColor);
      }

      // Under MultipleColor the list's opacity is written, and both end alphas are always written
      // as well. The change event depends only on whether the end alphas changed.
      set {
        if (this.GradientType == GradientType.MultipleColor)
          this.GradientColors.Opacity = value;

        if (ColorUtility.SetOpacity(ref this.startColor, ref this.endColor, value))
          this.OnChanged(ChangeType.Display);
      }
    }
    /// <summary>
    /// Opacity is never serialized on its own; the start and end opacities and the gradient colors
    /// carry it.
    /// </summary>
    private bool ShouldSerializeOpacity() {
      return false;
    }

    /// <summary>
    /// Derived from Opacity, so it has no flag and cannot be cleared through Reset(SetFlags).
    /// </summary>
    public override bool OpacityIsSet {
      get {
        return this.Opacity != 1f;
      }
    }

    /// <summary>
    /// Resets the list's opacity, if the list exists, and both end opacities, whatever the gradient
    /// type.
    /// </summary>
    public override void ResetOpacity() {
      if (this.gradientColors != null)
        this.gradientColors.ResetOpacity();

      this.ResetStartOpacity();
      this.ResetEndOpacity();
    }

    /// <summary>
    /// True only when type, bounds and bounds kind are at their defaults, no flag is set and both
    /// alphas are 255. Union uses this to let the other style win outright. GradientColors is not
    /// checked because it is ignored under TwoColor.
    /// </summary>
    public override bool IsDefault {
      get {
        return this.GradientType == GradientType.TwoColor && 
               this.bounds == DefaultBounds && 
               this.BoundsType == BrushBoundsType.Relative && 
              !this.AngleIsSet && 
              !this.FocusIsSet && 
              !this.FocusScaleIsSet && 
              !this.GammaCorrectionIsSet && 
              !this.WrapModeIsSet && 
              !this.ShouldSerializeBlendFactors() && 
              !this.StartColorIsSet && 
              !this.EndColorIsSet && 
              !this.StartOpacityIsSet && 
              !this.EndOpacityIsSet;
      }
    }

    protected internal override PenType PenType {
      get { 
        return PenType.LinearGradient;
      }
    }

    /// <summary>
    /// The Data initializer and the Reset methods use these defaults. DefaultBounds is the empty
    /// rectangle, which Union treats as this style having no bounds of its own.
    /// </summary>
    public const GradientType DefaultGradientType = GradientType.TwoColor;
    private const WrapMode DefaultWrapMode = WrapMode.Tile;
    private const float DefaultFocus = 0.5f;
    private const float DefaultFocusScale = 1f;
    public static readonly RectangleF DefaultBounds = new RectangleF(0,0,0,0);

    /// <summary>
    /// Turns a change in a child object into a Display change on this style.
    /// </summary>
    internal void ChildChanged() {
      this.OnChanged(ChangeType.Display);
    }

    /// <summary>
    /// Bounds are copied through the field, so the clone raises no change. Only flagged properties
    /// are copied, so the clone's IsSet and ShouldSerialize answers match. Collections are copied
    /// only when they would be serialized, and opacities only when alpha is not 255.
    /// </summary>
    public override SubStyle Clone() {
      LinearGradientBrushStyle clone = new LinearGradientBrushStyle(this.GradientType) { bounds = this.bounds, BoundsType = this.BoundsType };

      if (this.AngleIsSet) {
        clone.Angle          = this.Angle;
        clone.ScaleableAngle = this.ScaleableAngle;
      }

      if (this.FocusIsSet)
        clone.Focus = this.Focus;

      if (this.FocusScaleIsSet)
        clone.FocusScale = this.FocusScale;

      if (this.GammaCorrectionIsSet)
        clone.GammaCorrection = this.GammaCorrection;

      if (this.WrapModeIsSet)
        clone.WrapMode = this.WrapMode;

      if (this.ShouldSerializeBlendFactors())
        this.BlendFactors.CopyTo(clone.BlendFactors);

      if (this.ShouldSerializeGradientColors())
        this.GradientColors.CopyTo(clone.GradientColors);

      if (this.StartColorIsSet)
        clone.StartColor = this.StartColor;

      if (this.StartOpacityIsSet)
        clone.StartOpacity = this.StartOpacity;

      if (this.EndColorIsSet)
        clone.EndColor = this.EndColor;

      if (this.EndOpacityIsSet)
        clone.EndOpacity = this.EndOpacity;

      return clone;
    }

    /// <summary>
    /// Merges two brush styles, with this one taking precedence. A default this yields a copy of s,
    /// and a non-linear s yields a copy of this. Otherwise each flagged property comes from this if
    /// set, else from s.
    /// </summary>
    public override BrushStyle Union(BrushStyle s) {
      if (this.IsDefault)
        return (BrushStyle)s.Clone();

      LinearGradientBrushStyle linearBrush = s as LinearGradientBrushStyle;

      if (linearBrush == null)
        return (BrushStyle)this.Clone();

      // If this has DefaultBounds, s supplies the gradient type as well as the bounds, so a
      // MultipleColor s can replace this style's TwoColor type.
      LinearGradientBrushStyle source = this.bounds == DefaultBounds ? linearBrush : this;
      LinearGradientBrushStyle result = new LinearGradientBrushStyle(source.GradientType) { bounds = source.bounds, BoundsType = source.BoundsType };

      if (this.AngleIsSet) {
        result.Angle = this.Angle;
        result.ScaleableAngle = this.ScaleableAngle;
      } 
      else if (linearBrush.AngleIsSet) {
        result.Angle = linearBrush.Angle;
        result.ScaleableAngle = linearBrush.ScaleableAngle;
      }

      if (this.FocusIsSet) 
        result.Focus = this.Focus;
      else if (linearBrush.FocusIsSet) 
        result.Focus = linearBrush.Focus;

      if (this.FocusScaleIsSet) 
        result.FocusScale = this.FocusScale;
      else if (linearBrush.FocusScaleIsSet) 
        result.FocusScale = linearBrush.FocusScale;

      if (this.GammaCorrectionIsSet) 
        result.GammaCorrection = this.GammaCorrection;
      else if (linearBrush.GammaCorrectionIsSet) 
        result.GammaCorrection = linearBrush.GammaCorrection;

      if (this.WrapModeIsSet) 
        result.WrapMode = this.WrapMode;
      else if (linearBrush.WrapModeIsSet) 
        result.WrapMode = linearBrush.WrapMode;

      if (this.ShouldSerializeBlendFactors()) 
        this.BlendFactors.CopyTo(result.BlendFactors);
      else if (linearBrush.ShouldSerializeBlendFactors()) 
        linearBrush.BlendFactors.CopyTo(result.BlendFactors);

      if (this.ShouldSerializeGradientColors()) 
        this.GradientColors.CopyTo(result.GradientColors);
      else if (linearBrush.ShouldSerializeGradientColors()) 
        linearBrush.GradientColors.CopyTo(result.GradientColors);

      if (this.StartColorIsSet) 
        result.StartColor = this.StartColor;
      else if (linearBrush.StartColorIsSet) 
        result.StartColor = linearBrush.StartColor;

      if (this.EndColorIsSet) 
        result.EndColor = this.EndColor;
      else if (linearBrush.EndColorIsSet) 
        result.EndColor = linearBrush.EndColor;

      // Opacities multiply instead of overriding: 0.5 here and 0.8 in s give 0.4, and an opaque 1
      // on one side leaves the other's value.
      result.StartOpacity = this.StartOpacity * linearBrush.StartOpacity;
      result.EndOpacity   = this.EndOpacity * linearBrush.EndOpacity;

      return result;
    }

    /// <summary>
    /// Narrows this style in place to what it shares with subStyle. Any property that is unset on
    /// either side or differs is reset, so only common values survive. Type, Bounds and BoundsType
    /// are not compared, and a non-linear subStyle resets everything.
    /// </summary>
    protected internal override void Intersect(SubStyle subStyle) {
      LinearGradientBrushStyle linearBrush = subStyle as LinearGradientBrushStyle;

      if (linearBrush == null) {
        this.Reset();
        return;
      }

      // Angle and ScaleableAngle go together. Two styles at 45 degrees, one scaleable and one not,
      // reset both to 0 and true.
      if (!this.AngleIsSet || !linearBrush.AngleIsSet || this.Angle != linearBrush.Angle || this.ScaleableAngle != linearBrush.ScaleableAngle) {
        this.ResetAngle();
        this.ResetScaleableAngle();
      }

      if (!this.FocusIsSet || !linearBrush.FocusIsSet || this.Focus != linearBrush.Focus) 
        this.ResetFocus();

      if (!this.FocusScaleIsSet || !linearBrush.FocusScaleIsSet || this.FocusScale != linearBrush.FocusScale) 
        this.ResetFocusScale();

      if (!this.GammaCorrectionIsSet || !linearBrush.GammaCorrectionIsSet || this.GammaCorrection != linearBrush.GammaCorrection) 
        this.ResetGammaCorrection();

      if (!this.WrapModeIsSet || !linearBrush.WrapModeIsSet || this.WrapMode != linearBrush.WrapMode) 
        this.ResetWrapMode();

      if (!this.ShouldSerializeBlendFactors() || !linearBrush.ShouldSerializeBlendFactors() || !this.BlendFactors.Equivalent(linearBrush.BlendFactors)) 
        this.BlendFactors.Clear();

      if (!this.ShouldSerializeGradientColors() || !linearBrush.ShouldSerializeGradientColors() || !this.GradientColors.Equivalent(linearBrush.GradientColors)) 
        this.GradientColors.Clear();

      if (!this.StartColorIsSet || !linearBrush.StartColorIsSet || !ColorUtility.EqualRGB(this.StartColor, linearBrush.StartColor)) 
        this.ResetStartColor();

      // Compared by value, not by flag, and reset to 1 if different.
      if (this.StartOpacity != linearBrush.StartOpacity) 
        this.ResetStartOpacity();

      if (!this.EndColorIsSet || !linearBrush.EndColorIsSet || !ColorUtility.EqualRGB(this.EndColor, linearBrush.EndColor)) 
        this.ResetEndColor();

      if (this.EndOpacity != linearBrush.EndOpacity) 
        this.ResetEndOpacity();
    }

    /// <summary>
    /// Works through the properties and Reset methods, so each change that actually happens raises
    /// a Display change. Collections are cleared only if they already exist.
    /// </summary>
    public override void Reset() {
      this.GradientType = GradientType.TwoColor;
      this.Bounds       = DefaultBounds;
      this.BoundsType   = BrushBoundsType.Relative;
      this.ResetAngle();
      this.ResetScaleableAngle();
      this.ResetFocus();
      this.ResetFocusScale();
      this.ResetGammaCorrection();
      this.ResetWrapMode();
      this.ResetWrapMode();

      if (this.blendFactors != null)
        this.BlendFactors.Clear();

      if (this.gradientColors != null)
        this.GradientColors.Clear();

      this.ResetStartColor();
      this.ResetStartOpacity();
      this.ResetEndColor();
      this.ResetEndOpacity();
    }

    /// <summary>
    /// Compares flags first, then values only where set, so a set angle of 0 and an unset one are
    /// not equivalent. Colors compare by RGB, and opacities are compared by value whether flagged
    /// or not.
    /// </summary>
    public override bool Equivalent(BrushStyle brushStyle) {
      LinearGradientBrushStyle style = brushStyle as LinearGradientBrushStyle;

      if (style == null) 
        return false;
        
      if (style.Bounds != this.Bounds || style.BoundsType != this.BoundsType)
        return false;

      if (style.AngleIsSet != this.AngleIsSet) 
        return false;

      if (this.AngleIsSet) {
        if (style.Angle != this.Angle || style.ScaleableAngle != this.ScaleableAngle)
          return false;
      }

      if (style.FocusIsSet != this.FocusIsSet) 
        return false;

      if (this.FocusIsSet && style.Focus != this.Focus)
        return false;

      if (style.FocusScaleIsSet != this.FocusScaleIsSet) 
        return false;

      if (this.FocusScaleIsSet && style.FocusScale != this.FocusScale)
        return false;

      if (style.GammaCorrectionIsSet != this.GammaCorrectionIsSet) 
        return false;

      if (this.GammaCorrectionIsSet && style.GammaCorrection != this.GammaCorrection)
        return false;

      if (style.WrapModeIsSet != this.WrapModeIsSet) 
        return false;

      if (this.WrapModeIsSet && style.WrapMode != this.WrapMode)
        return false;

      if (style.ShouldSerializeBlendFactors() != this.ShouldSerializeBlendFactors()) 
        return false;

      if (this.ShouldSerializeBlendFactors() && !style.BlendFactors.Equivalent(this.BlendFactors))
        return false;

      if (style.ShouldSerializeGradientColors() != this.ShouldSerializeGradientColors()) 
        return false;

      if (this.ShouldSerializeGradientColors() && !style.GradientColors.Equivalent(this.GradientColors))
        return false;

      if (style.StartColorIsSet != this.StartColorIsSet) 
        return false;

      if (this.StartColorIsSet && !ColorUtility.EqualRGB(style.StartColor, this.StartColor)) 
        return false;

      if (style.StartOpacity != this.StartOpacity)
        return false;

      if (style.EndColorIsSet != this.EndColorIsSet) 
        return false;

      if (this.EndColorIsSet && !ColorUtility.EqualRGB(style.EndColor, this.EndColor)) 
        return false;

      if (style.EndOpacity != this.EndOpacity)
        return false;

      return true;
    }

    /// <summary>
    /// Relative bounds are resolved against the area being drawn, so the resulting brush depends on
    /// the context.
    /// </summary>
    internal override bool IsContextDependent {
      get {
        return (this.BoundsType == BrushBoundsType.Relative);
      }
    }

    /// <summary>
    /// For pens, the context's whole pen bounds serve as the draw area. Without a context, or for
    /// non-relative bounds, an empty rectangle makes ToBrush use Bounds as they stand.
    /// </summary>
    internal override Brush ToPenBrush(DrawContext context) {
      if (this.BoundsType == BrushBoundsType.Relative && context != null)
        return ToBrush(context.PenBounds);
      else
        return ToBrush(RectangleF.Empty);	
    }
    
    /// <summary>
    /// The context converts Bounds to absolute coordinates first. Without a context, or for
    /// non-relative bounds, Bounds is used unchanged.
    /// </summary>
    internal override Brush ToBrush(DrawContext context) {
      if (this.BoundsType == BrushBoundsType.Relative && context != null)
        return ToBrush(context.RelativeToAbsoluteBounds(this.Bounds));
      else
        return ToBrush(RectangleF.Empty);	
    }

    internal override Brush ToBrush(RectangleF drawBounds) {
      RectangleF brushBounds;

      // Relative Bounds are mapped into drawBounds only when it has both width and height. An
      // empty area falls back to treating Bounds as absolute coordinates.
      if (this.BoundsType == BrushBoundsType.Relative && drawBounds.Width != 0 && drawBounds.Height != 0)
        brushBounds = CoordMath.RelativeToAbsoluteRectangle(this.Bounds, drawBounds);
      else
        brushBounds = this.Bounds;

      // Grows the rectangle by 0.1% of its size on each side: 200 by 50 becomes 200.4 by 50.1,
      // starting 0.2 and 0.05 earlier. This puts the gradient ends just outside the fill, so the
      // wrapped first color of the next tile does not show at the far edge.
      float inflateX = brushBounds.Width  * 0.001f;
      float inflateY = brushBounds.Height * 0.001f;

      brushBounds.Inflate(inflateX, inflateY);

      // The colors come through their getters, so under MultipleColor the brush starts with
      // default white and black until InterpolationColors replaces them.
      LinearGradientBrush brush = new LinearGradientBrush(brushBounds, this.StartColor, this.EndColor, this.Angle, this.ScaleableAngle);

      brush.GammaCorrection = this.GammaCorrection;

      // Tile is the brush's own default, so only other modes are assigned.
      if (this.WrapMode != WrapMode.Tile)
        brush.WrapMode = this.WrapMode;
    
      // One shaping applies per type: a blend for TwoColor, a bell or triangular falloff from
      // focus and focusScale, or interpolation colors for MultipleColor. Without enough factors or
      // colors, the plain two-color gradient stays.
      switch (this.GradientType) {
        case GradientType.TwoColor:
          if (this.ShouldSerializeBlendFactors())
            brush.Blend = this.blendFactors.ToBlend();
        break;

        case GradientType.TwoColorBell:
          brush.SetSigmaBellShape(this.focus, this.focusScale);
        break;

        case GradientType.TwoColorTriangular:
          brush.SetBlendTriangularShape(this.focus, this.focusScale);
        break;

        case GradientType.MultipleColor:
          if (this.ShouldSerializeGradientColors())
            brush.InterpolationColors = this.gradientColors.ToColorBlend();
        break;
      }

      return brush;
    }
    
    /// <summary>
    /// Marks the flag and raises a single Display change if the flag was new or the value changed.
    /// Repeating an assignment of the same value raises nothing.
    /// </summary>
    private void SetProperty(SetFlags flag, bool valueChanged) {
      if (this.data.SetProperty(flag) || valueChanged)
        this.OnChanged(ChangeType.Display);
    }

    /// <summary>
    /// Raises a change only if at least one of the given flags was set.
    /// </summary>
    private void Reset(SetFlags flags) {
      if (this.data.Reset(flags)) 
        this.OnChanged(ChangeType.Display);
    }

    /// <summary>
    /// Packs the gradient type, bounds kind, set-flags mask and three small settings into one value
    /// held inline in the style.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct Data {
      [Flags]
      private enum Bits : byte {
        /// <summary>
        /// WrapMode uses the low three bits, enough for Tile through Clamp (0 to 4).
        /// GammaCorrection and ScaleableAngle take the next two bits.
        /// </summary>
        WrapMode       = 0x07,
        GammaCorrection= 0x08,
        ScaleableAngle = 0x10,
      }

      public Data(GradientType gradientType, BrushBoundsType boundsType, WrapMode wrapMode, bool gammaCorrection, bool scaleableAngle) {
        this.gradientType = gradientType;
        this.boundsType   = boundsType;
        this.setFlags     = 0;
        this.bits         = 0;

        this.WrapMode        = wrapMode;
        this.GammaCorrection = gammaCorrection;
        this.ScaleableAngle  = scaleableAngle;
      }

      public GradientType GradientType {
        get {
          return this.gradientType;
        }

        set {
          this.gradientType = value;
        }
      }

      public BrushBoundsType BoundsType {
        get {
          return this.boundsType;
        }

        set {
          this.boundsType = value;
        }
      }

      public WrapMode WrapMode {
        get {
          return (WrapMode) (this.bits & Bits.WrapMode);
        }

        set {
          // Clears the wrap bits, then ORs in the new value masked to three bits, leaving the
          // other bits alone. For example, bits 0x13 set to TileFlipX (1) become 0x10 | 0x01 =
          // 0x11.
          this.bits = (Bits) (((byte) this.bits & ~(byte) Bits.WrapMode) | ((byte) value & (byte) Bits.WrapMode));
        }
      }

      public bool GammaCorrection {
        get {
          return (this.bits & Bits.GammaCorrection) != 0;
        }

        set {
          this.SetFlag(Bits.GammaCorrection, value);
        }
      }

      public bool ScaleableAngle {
        get {
          return (this.bits & Bits.ScaleableAngle) != 0;
        }

        set {
          this.SetFlag(Bits.ScaleableAngle, value);
        }
      }

      /// <summary>
      /// Returns true only when the flag was not set before, which lets the caller raise one change
      /// on first assignment.
      /// </summary>
      public bool SetProperty(SetFlags flag) {
        if ((this.setFlags & flag) == 0) {
          this.setFlags |= flag;
          return true;
        }
        return false;
      }

      /// <summary>
      /// Clears all the given flags and returns true if any of them was set.
      /// </summary>
      public bool Reset(SetFlags flags) {
        if ((this.setFlags & flags) != 0) {
          this.setFlags &= ~flags;
          return true;
        }
        return false;
      }

      public bool IsSet(SetFlags flags) {
        return (this.setFlags & flags) != 0;
      }

      private void SetFlag(Bits mask, bool value) {
        if (value) 
          this.bits |= mask;
        else
          this.bits &= ~mask;
      }

      private GradientType     gradientType;
      private BrushBoundsType  boundsType;
    
      private SetFlags         setFlags;
      private Bits             bits;
    }

    /// <summary>
    /// One bit per optional property. ScaleableAngle, bounds, opacities and the collections have no
    /// bit and follow other rules.
    /// </summary>
    [Flags]
    private enum SetFlags : byte {
      Angle          = 0x01,
      StartColor     = 0x02,
      EndColor       = 0x04,
      WrapMode       = 0x08,
      GammaCorrection= 0x10,
      Focus          = 0x20,
      FocusScale     = 0x40,
    }

    private RectangleF  bounds;
    private float       angle;
    /// <summary>
    /// Starts as TwoColor with Relative bounds, Tile, no gamma correction and a scaleable angle,
    /// with no flags set.
    /// </summary>
    private Data        data = new Data(DefaultGradientType, DefaultBoundsType, DefaultWrapMode, false, true);
    private Color       startColor = DefaultStartColor;
    private Color       endColor = DefaultEndColor;
    private BlendFactorCollection blendFactors;
    private GradientColorCollection gradientColors;
    private float       focus = DefaultFocus;
    private float       focusScale = DefaultFocusScale;
  }
}

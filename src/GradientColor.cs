using System;
using System.ComponentModel;
using System.Drawing;
using TorraNor.Drawing.Styles.Design;

namespace TorraNor.Drawing {
  /// <summary>
  /// A color stop of a multiple-color gradient: the color at a Position between 0 and 1.
  /// The alpha of Color is the Opacity.
  /// </summary>
  [Serializable]
  [TypeConverter(typeof(GradientColorConverter))]
  public struct GradientColor : IComparable {
    private float position;
    private Color color;

    /// <summary>
    /// Creates a color stop.
    /// </summary>
    /// <param name="position">Where the color is, between 0 (start) and 1 (end).</param>
    /// <param name="color">The color; its alpha is the opacity.</param>
    public GradientColor(float position, Color color) {
      this.position = position;
      this.color = color;
    }

    /// <summary>
    /// Creates a color stop with the given opacity.
    /// </summary>
    /// <param name="position">Where the color is, between 0 (start) and 1 (end).</param>
    /// <param name="color">The color.</param>
    /// <param name="opacity">The opacity, between 0 and 1.</param>
    public GradientColor(float position, Color color, float opacity) : this(position, color) {
      // The chained constructor must run first, because the opacity is written into the alpha of
      // the color it stores.
      this.Opacity = opacity;
    }

    /// <summary>
    /// Where the color is, between 0 (start) and 1 (end).
    /// </summary>
    public float Position {
      get {
        return this.position;
      }

      set {
        this.position = value;
      }
    }

    /// <summary>
    /// The color; its alpha is the opacity.
    /// </summary>
    public Color Color {
      get {
        return this.color;
      }

      set {
        this.color = value;
      }
    }

    /// <summary>
    /// The opacity of the color, between 0 and 1.
    /// </summary>
    public float Opacity {
      get {
        return ColorUtility.GetOpacity(this.color);
      }

      set {
        // Rewrites the alpha of this instance's field, so a copy of the struct that was read out
        // of a list or property keeps its old opacity.
        ColorUtility.SetOpacity(ref this.color, value);
      }
    }

    /// <summary>
    /// Orders color stops by Position.
    /// </summary>
    public int CompareTo(object obj) {
      // Orders stops by Position only, so stops at the same Position compare as 0 and keep no
      // defined order under Array.Sort. The argument must be a boxed GradientColor: another type
      // fails the cast and null fails the unboxing.
      return this.position.CompareTo(((GradientColor)obj).position);
    }
  }
}

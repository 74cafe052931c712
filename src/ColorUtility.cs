using System;
using System.Drawing;

namespace TorraNor.Drawing {
  /// <summary>
  /// Color helpers for styles that keep the opacity of a color in its alpha value (opacity = alpha / 255).
  /// </summary>
  internal static class ColorUtility {
    /// <summary>
    /// Copies the red, green and blue of source into destination, keeping the alpha of destination.
    /// Returns true if destination's red, green or blue changed.
    /// </summary>
    public static bool CopyRGB(Color source, ref Color destination) {
      // Only red, green and blue are compared. A change of alpha alone returns false and leaves
      // destination untouched.
      if (EqualRGB(source, destination))
        return false;
      // keep a named color when it already has the right alpha
      destination = source.A == destination.A ? source : Color.FromArgb(destination.A, source);
      return true;
    }

    /// <summary>
    /// Returns the opacity (0 to 1) of a color.
    /// </summary>
    public static float GetOpacity(Color color) {
      return color.A / 255f;
    }

    /// <summary>
    /// Returns the opacity (0 to 1) of two colors: their common opacity, or the mean if they differ.
    /// </summary>
    public static float GetOpacity(Color color1, Color color2) {
      // This is the mean alpha over 510. Alphas 255 and 0 give 0.5, and two equal alphas give
      // their own opacity.
      return (color1.A + color2.A) / 510f;
    }

    /// <summary>
    /// Sets the alpha of a color from an opacity (0 to 1, clamped). Returns true if the alpha changed.
    /// </summary>
    public static bool SetOpacity(ref Color color, float opacity) {
      // The opacity is clamped to 0 to 1 before scaling. 0.5 gives 127.5, which Math.Round rounds
      // to the even 128.
      int alpha = (int) Math.Round(Math.Max(0f, Math.Min(1f, opacity)) * 255);
      if (alpha == color.A)
        return false;
      color = Color.FromArgb(alpha, color);
      return true;
    }

    /// <summary>
    /// Sets the alpha of two colors from an opacity (0 to 1). Returns true if either alpha changed.
    /// </summary>
    public static bool SetOpacity(ref Color color1, ref Color color2, float opacity) {
      // Both are set before the results are combined, so a change to the first cannot skip the
      // second.
      bool changed1 = SetOpacity(ref color1, opacity);
      bool changed2 = SetOpacity(ref color2, opacity);
      return changed1 || changed2;
    }

    /// <summary>
    /// Returns the color with full opacity.
    /// </summary>
    public static Color OpaqueColor(Color color) {
      return color.A == 255 ? color : Color.FromArgb(255, color);
    }

    /// <summary>
    /// Returns true if the two colors have the same red, green and blue (alpha is ignored).
    /// </summary>
    public static bool EqualRGB(Color a, Color b) {
      return a.R == b.R && a.G == b.G && a.B == b.B;
    }

    /// <summary>
    /// Returns the color seen when foreground is drawn over background (alpha blending).
    /// </summary>
    public static Color ColorCombine(Color background, Color foreground) {
      float fa = foreground.A / 255f;
      // The background shows only through what the foreground leaves. A 50% foreground over an
      // opaque background gives ba 0.5 and a total alpha of 1.
      float ba = background.A / 255f * (1 - fa);
      float a = fa + ba;
      // Both layers are fully transparent, so there is no weight to divide by. The result is the
      // foreground with zero alpha.
      if (a == 0)
        return Color.FromArgb(0, foreground);
      // Each channel is weighted by its layer's visible share and divided by the total alpha. The
      // output colour is not premultiplied.
      return Color.FromArgb(
        (int) Math.Round(a * 255),
        (int) Math.Round((foreground.R * fa + background.R * ba) / a),
        (int) Math.Round((foreground.G * fa + background.G * ba) / a),
        (int) Math.Round((foreground.B * fa + background.B * ba) / a));
    }
  }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace TorraNor.Drawing.Styles {
  /// <summary>
  /// The color stops of a multiple-color <see cref="LinearGradientBrushStyle"/>.
  /// Every change makes the owning brush style report a change.
  /// </summary>
  public sealed class GradientColorCollection : ICollection {
    internal GradientColorCollection(LinearGradientBrushStyle owner) {
      this.owner = owner;
    }

    public int Count {
      get {
        return this.items.Count;
      }
    }

    public void AddRange(GradientColor[] colors) {
      if (colors == null || colors.Length == 0)
        return;

      this.items.AddRange(colors);
      this.Changed();
    }

    public void Clear() {
      if (this.items.Count == 0)
        return;

      this.items.Clear();
      this.Changed();
    }

    public void CopyTo(GradientColor[] array, int index) {
      this.items.CopyTo(array, index);
    }

    /// <summary>
    /// Replaces the contents of <c>destination</c> with the color stops of this collection.
    /// </summary>
    public void CopyTo(GradientColorCollection destination) {
      // Copying onto itself would clear the source before reading it and leave it empty.
      if (destination == this)
        return;

      destination.items.Clear();
      destination.items.AddRange(this.items);
      destination.Changed();
    }

    /// <summary>
    /// Determines if <c>other</c> holds the same color stops in the same order.
    /// </summary>
    public bool Equivalent(GradientColorCollection other) {
      if (other == null || other.items.Count != this.items.Count)
        return false;

      for (int i = 0; i < this.items.Count; i++) {
        // Colors are compared by ARGB value, so a named color and an unnamed color with the same
        // components count as equal.
        if (this.items[i].Position != other.items[i].Position || this.items[i].Color.ToArgb() != other.items[i].Color.ToArgb())
          return false;
      }
      return true;
    }

    /// <summary>
    /// Orders the color stops by Position.
    /// </summary>
    public void Sort() {
      // This sorts and reports a change only when some neighbouring pair is out of order; an
      // already ordered list stays untouched.
      for (int i = 1; i < this.items.Count; i++) {
        if (this.items[i - 1].Position > this.items[i].Position) {
          this.items.Sort(ComparePositions);
          this.Changed();
          return;
        }
      }
    }

    /// <summary>
    /// The mean opacity of the color stops (1 if there are none), as for the two colors
    /// of a two-color gradient. Setting it gives every color stop that opacity.
    /// </summary>
    public float Opacity {
      get {
        if (this.items.Count == 0)
          return 1f;

        float sum = 0f;
        foreach (GradientColor item in this.items)
          sum += item.Opacity;
        // This is the plain mean, e.g. stops at opacity 1 and 0.5 give 0.75.
        return sum / this.items.Count;
      }

      set {
        bool changed = false;

        for (int i = 0; i < this.items.Count; i++) {
          Color color = this.items[i].Color;
          if (ColorUtility.SetOpacity(ref color, value)) {
            this.items[i] = new GradientColor(this.items[i].Position, color);
            changed = true;
          }
        }

        // The whole update gives one notification, and none when no stop's alpha changed.
        if (changed)
          this.Changed();
      }
    }

    /// <summary>
    /// Makes every color stop fully opaque.
    /// </summary>
    public void ResetOpacity() {
      bool changed = false;

      for (int i = 0; i < this.items.Count; i++) {
        Color color = this.items[i].Color;
        if (color.A != 255) {
          this.items[i] = new GradientColor(this.items[i].Position, ColorUtility.OpaqueColor(color));
          changed = true;
        }
      }

      if (changed)
        this.Changed();
    }

    /// <summary>
    /// Creates the GDI+ interpolation colors: the stops ordered by Position, extended
    /// with the first color at 0 and the last color at 1 where they do not reach them.
    /// </summary>
    public ColorBlend ToColorBlend() {
      // This works on a copy so the collection keeps its own order.
      List<GradientColor> stops = new List<GradientColor>(this.items);
      stops.Sort(ComparePositions);

      if (stops.Count == 0) {
        stops.Add(new GradientColor(0f, LinearGradientBrushStyle.DefaultStartColor));
        stops.Add(new GradientColor(1f, LinearGradientBrushStyle.DefaultEndColor));
      }
      // The list is never empty here. A single red stop at 0.5 becomes red at 0, 0.5 and 1.
      if (stops[0].Position > 0f)
        stops.Insert(0, new GradientColor(0f, stops[0].Color));
      if (stops[stops.Count - 1].Position < 1f)
        stops.Add(new GradientColor(1f, stops[stops.Count - 1].Color));

      ColorBlend blend = new ColorBlend(stops.Count);
      for (int i = 0; i < stops.Count; i++) {
        blend.Colors[i] = stops[i].Color;
        // Stops outside 0..1 are clamped; one at -0.2 is placed at 0, and no stop is inserted
        // before it.
        blend.Positions[i] = Math.Min(1f, Math.Max(0f, stops[i].Position));
      }
      return blend;
    }

    private static int ComparePositions(GradientColor a, GradientColor b) {
      return a.Position.CompareTo(b.Position);
    }

    private void Changed() {
      if (this.owner != null)
        this.owner.ChildChanged();
    }

    bool ICollection.IsSynchronized {
      get {
        return false;
      }
    }

    object ICollection.SyncRoot {
      get {
        return ((ICollection)this.items).SyncRoot;
      }
    }

    void ICollection.CopyTo(Array array, int index) {
      ((ICollection)this.items).CopyTo(array, index);
    }

    IEnumerator IEnumerable.GetEnumerator() {
      return this.items.GetEnumerator();
    }

    private readonly LinearGradientBrushStyle owner;
    private readonly List<GradientColor> items = new List<GradientColor>();
  }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Drawing2D;

namespace TorraNor.Drawing.Styles {
  /// <summary>
  /// The blend points of a two-color <see cref="LinearGradientBrushStyle"/>.
  /// Every change makes the owning brush style report a change.
  /// </summary>
  public sealed class BlendFactorCollection : ICollection {
    internal BlendFactorCollection(LinearGradientBrushStyle owner) {
      this.owner = owner;
    }

    public int Count {
      get {
        return this.items.Count;
      }
    }

    /// <summary>
    /// A null or empty array adds nothing and reports no change.
    /// </summary>
    public void AddRange(BlendFactor[] factors) {
      if (factors == null || factors.Length == 0)
        return;

      this.items.AddRange(factors);
      this.Changed();
    }

    public void Clear() {
      if (this.items.Count == 0)
        return;

      this.items.Clear();
      this.Changed();
    }

    public void CopyTo(BlendFactor[] array, int index) {
      this.items.CopyTo(array, index);
    }

    /// <summary>
    /// Replaces the contents of <c>destination</c> with the blend points of this collection.
    /// </summary>
    public void CopyTo(BlendFactorCollection destination) {
      // Without this check, Clear would empty the list before AddRange reads it, and all points
      // would be lost.
      if (destination == this)
        return;

      destination.items.Clear();
      destination.items.AddRange(this.items);
      destination.Changed();
    }

    /// <summary>
    /// Determines if <c>other</c> holds the same blend points in the same order.
    /// </summary>
    public bool Equivalent(BlendFactorCollection other) {
      if (other == null || other.items.Count != this.items.Count)
        return false;

      for (int i = 0; i < this.items.Count; i++) {
        if (this.items[i].Position != other.items[i].Position || this.items[i].Value != other.items[i].Value)
          return false;
      }
      return true;
    }

    /// <summary>
    /// Orders the blend points by Position.
    /// </summary>
    public void Sort() {
      // Sorts and reports a change only when an out-of-order pair is found. List.Sort is not
      // stable, so points with equal positions may swap places.
      for (int i = 1; i < this.items.Count; i++) {
        if (this.items[i - 1].Position > this.items[i].Position) {
          this.items.Sort(ComparePositions);
          this.Changed();
          return;
        }
      }
    }

    /// <summary>
    /// Creates the GDI+ blend: the points ordered by Position, extended with the first
    /// value at 0 and the last value at 1 where they do not reach them.
    /// </summary>
    public Blend ToBlend() {
      // Sorts a copy, so the collection keeps its order and reports no change.
      List<BlendFactor> points = new List<BlendFactor>(this.items);
      points.Sort(ComparePositions);

      // With no points, the result is a plain linear blend: 0 at position 0, 1 at position 1.
      if (points.Count == 0) {
        points.Add(new BlendFactor(0f, 0f));
        points.Add(new BlendFactor(1f, 1f));
      }
      // Example: (0.25, 0.4) and (0.75, 0.9) become (0, 0.4), (0.25, 0.4), (0.75, 0.9) and (1,
      // 0.9).
      if (points[0].Position > 0f)
        points.Insert(0, new BlendFactor(0f, points[0].Value));
      if (points[points.Count - 1].Position < 1f)
        points.Add(new BlendFactor(1f, points[points.Count - 1].Value));

      Blend blend = new Blend(points.Count);
      for (int i = 0; i < points.Count; i++) {
        blend.Factors[i] = points[i].Value;
        // Positions outside 0..1 are clamped. A point at -0.2 is not extended by the step above;
        // it is placed at 0 here.
        blend.Positions[i] = Math.Min(1f, Math.Max(0f, points[i].Position));
      }
      return blend;
    }

    private static int ComparePositions(BlendFactor a, BlendFactor b) {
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
    private readonly List<BlendFactor> items = new List<BlendFactor>();
  }
}

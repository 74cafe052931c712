using System;

namespace TorraNor.Drawing {
  /// <summary>
  /// A point of the blend of a two-color gradient: at Position (between 0 and 1) the
  /// fraction Value of the end color is mixed in.
  /// </summary>
  [Serializable]
  public struct BlendFactor : IComparable {
    /// <summary>
    /// No range is enforced: the constructor and setters store any value as given.
    /// </summary>
    private float position;
    private float value;

    /// <summary>
    /// Creates a blend point.
    /// </summary>
    /// <param name="position">Where the point is, between 0 (start) and 1 (end).</param>
    /// <param name="value">The fraction of the end color, between 0 and 1.</param>
    public BlendFactor(float position, float value) {
      this.position = position;
      this.value = value;
    }

    /// <summary>
    /// Where the point is, between 0 (start) and 1 (end).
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
    /// The fraction of the end color at Position, between 0 and 1.
    /// </summary>
    public float Value {
      get {
        return this.value;
      }

      set {
        this.value = value;
      }
    }

    /// <summary>
    /// Orders blend points by Position.
    /// </summary>
    public int CompareTo(object obj) {
      // Comparing against something that is not a BlendFactor throws InvalidCastException.
      // Comparing against null throws NullReferenceException, since null cannot be unboxed to the
      // struct.
      return this.position.CompareTo(((BlendFactor)obj).position);
    }
  }
}

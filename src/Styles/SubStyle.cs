using System.ComponentModel;


namespace TorraNor.Drawing.Styles {
	/// <summary>
	/// The base of every group of formatting properties (pen, brush, text, render) that a
	/// <see cref="Style"/> or an Element can hold.
	/// </summary>
	/// <remarks>
	/// A SubStyle reports each change to its <see cref="Parent"/>, which passes it on to the
	/// Elements that are drawn with it.
	/// </remarks>
	public abstract class SubStyle {
		private ISubStyleParent parent;

		/// <summary>
		/// The owner that is told when this SubStyle changes, or null.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ISubStyleParent Parent {
			get {
				return parent;
			}
			set {
				parent = value;
			}
		}

		/// <summary>
		/// Tells the <see cref="Parent"/> that this SubStyle has changed.
		/// </summary>
		/// <param name="type">What kind of redraw the change needs.</param>
		protected void OnChanged(ChangeType type) {
			if (parent != null) {
				parent.ChildChanged(this, type);
			}
		}

		/// <summary>
		/// Creates and returns a copy of this SubStyle, with no Parent.
		/// </summary>
		/// <returns>The copy.</returns>
		public abstract SubStyle Clone();

		/// <summary>
		/// Reports whether this SubStyle has no values assigned to it.
		/// </summary>
		[Browsable(false)]
		public abstract bool IsDefault { get; }

		/// <summary>
		/// Clears all values of this SubStyle.
		/// </summary>
		public abstract void Reset();

		/// <summary>
		/// Modifies this SubStyle to become its intersection with the given sub-style:
		/// every value the two do not share is reset.
		/// </summary>
		/// <param name="subStyle">The sub-style to intersect with.</param>
		protected internal abstract void Intersect(SubStyle subStyle);

		/// <summary>
		/// Scales the values of this SubStyle that are lengths in page coordinates.
		/// This SubStyle has none; sub-styles that have some override it.
		/// </summary>
		/// <param name="scaling">The scaling to apply.</param>
		protected internal virtual void ScaleCoordinates(Scaling scaling) {
		}

		/// <summary>
		/// Releases the resources of this SubStyle and detaches it from its Parent,
		/// which is told to release it.
		/// </summary>
		public virtual void Dispose() {
			ISubStyleParent oldParent = parent;
			if (oldParent != null) {
				parent = null;
				oldParent.ReleaseChild(this);
			}
		}
	}
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using TorraNor.Drawing.Styles.Design;


namespace TorraNor.Drawing.Styles {
	/// <summary>
	/// A set of formatting properties to apply to renderable elements of a <see cref="Picture"/>.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Styles are usually part of a <see cref="StyleCollection"/>, within which each Style has a unique Name.
	/// Elements that reference a Style are notified when it changes.
	/// </para>
	/// <para>
	/// A Style contains a set of <see cref="SubStyle"/>s which can be independently manipulated to define different groups 
	/// of formatting properties: pen, brush, text and render. Each Element that uses a Style will modify its appearance 
	/// based on whichever of these SubStyles are defined. If a SubStyle is null then this portion of the display of the 
	/// Element will remain unaffected by the Style.
	/// </para>
	/// </remarks>
	[TypeConverter(typeof(StyleConverter))]
	[DefaultProperty("Name")]
	public class Style : ISubStyleParent, IDisposable {
		const int defaultReferencesSize = 4;

		private StyleCollection parent;
		private string name;

		private PenStyle penStyle;
		private BrushStyle brushStyle;
		private TextStyle textStyle;
		private RenderStyle renderStyle;

		private ElementList references;

		/// <summary>
		/// Create an empty style with an empty name.
		/// </summary>
		public Style() {
			name = "";
			references = new ElementList();
		}

		/// <summary>
		/// Create a Style with an empty set of SubStyles.
		/// </summary>
		/// <param name="name">The name of the Style.</param>
		public Style(string name) : this() {
			this.name = name;
		}

		/// <summary>
		/// Create a new Style with the given name and sub-styles.
		/// </summary>
		/// <param name="name">The name of the Style.</param>
		public Style(string name, PenStyle penStyle, BrushStyle brushStyle,
			TextStyle textStyle, RenderStyle renderStyle)
			: this(name) {
			// The setters are used so that each SubStyle gets this Style as its Parent. No element
			// is notified yet because references is still empty.
			this.PenStyle = penStyle;
			this.BrushStyle = brushStyle;
			this.TextStyle = textStyle;
			this.RenderStyle = renderStyle;
		}

		#region IDisposable Members

		/// <summary>
		/// Releases (some or all of the) resources that belong to this object.
		/// </summary>
		/// <remarks>
		/// After calling Dispose, the Style is removed from its collection, released by all Elements
		/// that referenced it, and its SubStyles are disposed and set to null.
		/// </remarks>
		public virtual void Dispose() {
			// ChildDisposed takes the Style out of the collection's list directly, skipping
			// OnRemove, so the Parent setter is not run. Clearing parent here keeps a later
			// Dispose from calling back into the collection.
			if (parent != null) {
				parent.ChildDisposed(this);
				parent = null;
			}
			// Unbinding comes before the SubStyles are disposed, so elements let go of the Style
			// while it is still whole.
			Unbind();
			DisposePenStyle();
			DisposeBrushStyle();
			DisposeTextStyle();
			DisposeRenderStyle();
		}

		private void Unbind() {
			//release from all elements that hold references
			foreach (Element e in references) {
				//rely on the element to release the reference even if the owner
				// clears the style out. so you don't want to clear a pictures style
				// without telling the Element to clear its reference
				e.UnbindStyle(this);
			}
			references.Clear();
		}

		private void DisposePenStyle() {
			if (penStyle != null) {
				penStyle.Dispose();
				penStyle = null;
			}
		}

		private void DisposeBrushStyle() {
			if (brushStyle != null) {
				brushStyle.Dispose();
				brushStyle = null;
			}
		}

		private void DisposeTextStyle() {
			if (textStyle != null) {
				textStyle.Dispose();
				textStyle = null;
			}
		}

		private void DisposeRenderStyle() {
			if (renderStyle != null) {
				renderStyle.Dispose();
				renderStyle = null;
			}
		}

		#endregion

		internal StyleCollection Parent {
			get {
				return parent;
			}
			set {
				if (value == parent) return;
				if (value != null) {
					//if already a parent, this style can't be moved to new collection
					//usually this is an implicit operation that does not involve
					//the user explicitly
					Check.Operation(parent == null, "Style Parent can only be set once.");
				} else {
					//parent is being removed, so remove from all elements
					if (parent != null) {
						// A Style taken out of its collection no longer belongs to any element.
						Unbind();
					}
				}
				parent = value;
			}
		}

		/// <summary>
		/// A string that describes a particular <see cref="Style"/>. Elements are assigned
		/// to a Style by this unique Name.
		/// </summary>
		[MergableProperty(false)]
		[Category("Design")]
		[DefaultValue("")]
		public string Name {
			get {
				return name;
			}
			set {
				if (name == value) return;
				if (parent != null) {
					parent.ChildNameChanging(value);
				}
				// ChildNameChanging throws if another Style already has the new name, before the
				// field is assigned, so a rejected rename leaves this Style and its elements
				// untouched.
				name = value;
				foreach (Element e in references) {
					e.StyleNameChanged(this);
				}
			}
		}

		/// <summary>
		/// The <see cref="PenStyle"/> assigned to this Style.
		/// </summary>
		[Category("Sub Styles")]
		public PenStyle PenStyle {
			get {
				return penStyle;
			}
			set {
				if (value == penStyle) return;
				// The previous SubStyle is owned by this Style and is disposed here, so a caller
				// must not keep using it. The equality check above keeps the incoming value from
				// being disposed when it is assigned again.
				DisposePenStyle();
				penStyle = value;
				if (penStyle != null) {
					penStyle.Parent = this;
				}
				Changed();
			}
		}

		internal bool ShouldSerializePenStyle() {
			// An unset SubStyle and one still at its defaults are both treated as nothing to
			// serialize.
			return (penStyle != null) && !penStyle.IsDefault;
		}

		/// <summary>
		/// Clears the penStyle.
		/// </summary>
		public void ResetPenStyle() {
			DisposePenStyle();
			Changed();
		}

		/// <summary>
		/// The <see cref="BrushStyle"/> assigned to this Style.
		/// </summary>
		[Category("Sub Styles")]
		public BrushStyle BrushStyle {
			get {
				return brushStyle;
			}
			set {
				if (value == brushStyle) return;
				DisposeBrushStyle();
				brushStyle = value;
				if (brushStyle != null) {
					brushStyle.Parent = this;
				}
				// Only the brush reports a Display change; the other SubStyles fall back to Shape
				// through Changed().
				Changed(ChangeType.Display);
			}
		}

		internal bool ShouldSerializeBrushStyle() {
			return (brushStyle != null) && !brushStyle.IsDefault;
		}

		/// <summary>
		/// Clears the brushStyle.
		/// </summary>
		public void ResetBrushStyle() {
			DisposeBrushStyle();
			Changed(ChangeType.Display);
		}

		/// <summary>
		/// The <see cref="TextStyle"/> assigned to this Style.
		/// </summary>
		[Category("Sub Styles")]
		public TextStyle TextStyle {
			get {
				return textStyle;
			}
			set {
				if (value == textStyle) return;
				DisposeTextStyle();
				textStyle = value;
				if (textStyle != null) {
					textStyle.Parent = this;
				}
				Changed();
			}
		}

		internal bool ShouldSerializeTextStyle() {
			return (textStyle != null) && !textStyle.IsDefault;
		}

		/// <summary>
		/// Clears the textStyle.
		/// </summary>
		public void ResetTextStyle() {
			DisposeTextStyle();
			Changed();
		}

		/// <summary>
		/// The <see cref="RenderStyle"/> assigned to this Style.
		/// </summary>
		[Category("Sub Styles")]
		public RenderStyle RenderStyle {
			get {
				return renderStyle;
			}
			set {
				if (value == renderStyle) return;
				DisposeRenderStyle();
				renderStyle = value;
				if (renderStyle != null) {
					renderStyle.Parent = this;
				}
				Changed();
			}
		}

		internal bool ShouldSerializeRenderStyle() {
			return (renderStyle != null) && !renderStyle.IsDefault;
		}

		/// <summary>
		/// Clears the renderStyle.
		/// </summary>
		public void ResetRenderStyle() {
			DisposeRenderStyle();
			Changed();
		}

		/// <summary>
		/// Returns <c>true</c> if all of the SubStyles are null or default.
		/// </summary>
		/// <returns>Returns <c>true</c> if PenStyle, BrushStyle, TextStyle, and RenderStyle are null or default.
		/// Otherwise <c>false</c>.</returns>
		[Browsable(false)]
		public bool IsDefault {
			get {
				return !ShouldSerializePenStyle() && !ShouldSerializeBrushStyle()
					&& !ShouldSerializeTextStyle() && !ShouldSerializeRenderStyle();
			}
		}

		/// <summary>
		/// Creates and returns an exact copy of this <see cref="Style"/> object.
		/// </summary>
		/// <returns>Style. A copy of this Style.</returns>
		public Style Clone() {
			// The clone has the same Name but no parent and no references. It must be renamed
			// before it can join the same collection. Each SubStyle is cloned, so disposing one
			// copy leaves the other intact.
			Style style = new Style(name);
			if (brushStyle != null) {
				style.BrushStyle = (BrushStyle)brushStyle.Clone();
			}
			if (penStyle != null) {
				style.PenStyle = (PenStyle)penStyle.Clone();
			}
			if (textStyle != null) {
				style.TextStyle = (TextStyle)textStyle.Clone();
			}
			if (renderStyle != null) {
				style.RenderStyle = (RenderStyle)renderStyle.Clone();
			}
			return style;
		}

		void ISubStyleParent.ChildChanged(SubStyle child, ChangeType type) {
			Changed(type);
		}

		void ISubStyleParent.ReleaseChild(SubStyle child) {
			// The child is only dropped, not disposed. All four fields are checked rather than
			// stopping at the first match.
			if (child == penStyle) {
				penStyle = null;
			}
			if (child == brushStyle) {
				brushStyle = null;
			}
			if (child == textStyle) {
				textStyle = null;
			}
			if (child == renderStyle) {
				renderStyle = null;
			}
			Changed();
		}

		internal void AddReference(Element element) {
			references.Add(element);
		}

		internal void RemoveReference(Element element) {
			references.Remove(element);
		}

		private void Changed() {
			Changed(ChangeType.Shape);
		}

		private void Changed(ChangeType type) {
			foreach (Element e in references) {
				e.Changed(type);
			}
		}

		// Have the given context push my substyles
		internal void PushSubStyles(DrawContext context) {
			// Only SubStyles that are set get pushed, and PopSubStyles pops on the same null
			// tests. Assigning or clearing a SubStyle between the two calls would leave the
			// context stacks unbalanced.
			if (penStyle != null) {
				context.PushPenStyle(penStyle);
			}
			if (brushStyle != null) {
				context.PushBrushStyle(brushStyle);
			}
			if (textStyle != null) {
				context.PushTextStyle(textStyle);
			}
			if (renderStyle != null) {
				context.PushRenderStyle(renderStyle);
			}
		}

		// Have the given context pop my substyles
		internal void PopSubStyles(DrawContext context) {
			if (penStyle != null) {
				context.PopPenStyle();
			}
			if (brushStyle != null) {
				context.PopBrushStyle();
			}
			if (textStyle != null) {
				context.PopTextStyle();
			}
			if (renderStyle != null) {
				context.PopRenderStyle();
			}
		}

		/// <summary>
		/// RenderStyle is not scaled; only the pen, brush and text styles take part.
		/// </summary>
		internal void ScaleCoordinates(Scaling scaling) {
			if (penStyle != null) {
				penStyle.ScaleCoordinates(scaling);
			}
			if (brushStyle != null) {
				brushStyle.ScaleCoordinates(scaling);
			}
			if (textStyle != null) {
				textStyle.ScaleCoordinates(scaling);
			}
		}
	}
}

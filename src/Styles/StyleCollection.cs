using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;
using TorraNor.Drawing.Styles.Design;


namespace TorraNor.Drawing.Styles {
	/// <summary>
	/// A <see cref="StyleCollection"/> contains a grouping of <see cref="Style"/> objects.
	/// </summary>
	/// <remarks>
	/// Each Style in the collection has a unique Name. A Style added without a name is
	/// given a generated one of the form "StyleN".
	/// </remarks>
	[Editor(typeof(StyleCollectionEditor), typeof(UITypeEditor))]
	public class StyleCollection : CollectionBase {
		private Picture parent;
		private Hashtable stylesByName;
		
		/// <summary>
		/// Parent is cleared first so that Dispose does not reach ChildDisposed, which would remove
		/// the Style from InnerList while this loop is enumerating it.
		/// </summary>
		internal void Dispose() {
			// a collection holds onto registered styles unless they 
			// are not needed
			foreach (Style style in InnerList) {
				//do this first so it doesn't request to be removed
				style.Parent = null;
				style.Dispose();
			}
			InnerList.Clear();
			stylesByName = null;
			parent = null;
		}
		
		internal Picture Parent {
			get {
				return parent;
			}
			set {
				Check.Operation(parent == null, "Parent can only be set once");
				parent = value;
			}
		}

		/// <summary>
		/// Add an item to the collection of Styles.
		/// </summary>
		/// <param name="style">The Style to be added to the collection.</param>
		/// <returns>The position of the new Style within this StyleCollection.</returns>
		public int Add(Style style) {
			Check.ArgumentNotNull(style, "style", "Null cannot be added to a StyleCollection");
			return List.Add(style);
		}

		/// <summary>
		/// Returns one past the highest numeric suffix. With "Style1" and "Style3" present this
		/// gives "Style4", and an empty collection gives "Style1". Suffixes with signs, separators
		/// or other characters fail NumberStyles.None and are ignored, as is a bare "Style".
		/// </summary>
		private string nextStyleName() {
			string root = "Style";
			int bestNumber = 0;
			foreach (Style style in InnerList) {
				string name = style.Name;
				if (name.StartsWith(root)) {
					string suffix = name.Remove(0, root.Length);
					double number;
					if (Double.TryParse(suffix, System.Globalization.NumberStyles.None,
						System.Globalization.NumberFormatInfo.CurrentInfo, out number)) 
					{
						int n = (int)number;
						if (n > bestNumber ) {
							bestNumber = n;
						}
					}
				}
			}
			return "Style" + (bestNumber + 1).ToString();
		}

		/// <summary>
		/// Remove an item from the collection of Styles.
		/// </summary>
		/// <param name="style">The <see cref="Style"/> to be removed from the collection.</param>
		public void Remove(Style style) {
			List.Remove(style);
		}

		/// <summary>
		/// Access a particular Style by the unique Style.Name property.
		/// </summary>
		/// <param name="name">The name of the Style used as an index into the StyleCollection.</param>
		/// <returns>The specified <see cref="Style"/> from this StyleCollection, or <c>null</c> if it does not exist.</returns>
		public Style this[string name] {
			get {
				//use a hashtable after a certain point so many
				//  elements can be configured without repeatedly iterating the collection
				//  a simple test shows that the two are about equal at 6 elements
				//  leaving a little margin, switch to the hashetable at 10 elements
				if (Count > 10) {
					if (stylesByName == null) {
						stylesByName = new Hashtable(Count);
						for (int i = 0; i < Count; i++) {
							Style style = this[i];
							stylesByName[style.Name] = style;
						}
					}
					return (Style)stylesByName[name];
				} else {
					for (int i = 0; i < Count; i++) {
						Style style = (Style)InnerList[i];
						if (style.Name == name) {
							return style;
						}
					}
					return null;
				}
			}
		}

		/// <summary>
		/// Access a particular Style by position number.
		/// </summary>
		/// <param name="index">The index at which the desired <see cref="Style"/> is located.</param>
		/// <returns>The specified Style from this StyleCollection.</returns>
		public Style this[int index] {
			get {
				return (Style)InnerList[index];
			}
		}

		#region CollectionBase Overrides

		protected override void OnClear() {
			stylesByName = null;
			foreach (Style style in InnerList) {
				//referencing elements MUST set their style property to null BEFORE
				//this method happens, so OnStyleRemove is never called
				style.Parent = null;
			}
		}

		protected override void OnInsert(int index, object value) {
			Style style = value as Style;
			Check.Argument(style != null, "value", "Only Style objects can be contained in a StyleCollection.");
			// The Style has no parent yet (it is only set in OnInsertComplete), so assigning a
			// generated name does not go through ChildNameChanging.
			if (style.Name == "") {
				style.Name = nextStyleName();
			} else {
				// A duplicate name throws here, before the Style is put in the list.
				Check.Argument(this[style.Name] == null, "style", string.Format(
					"A Style with the name \"{0}\" already exists in this collection", style.Name));
			}
			stylesByName = null;
		}

		protected override void OnInsertComplete(int index, object value) {
			Style style = value as Style;
			//prevent circular calling through next call)
			style.Parent = this;
			if (parent != null) {
				parent.Changed(ChangeType.Shape);
			}
		}

		protected override void OnRemove(int index, object value) {
			// Setting Parent to null unbinds the Style from every element that references it.
			stylesByName = null;
			Style style = value as Style;
			// prevent circular calling through OnStyleRemove
			style.Parent = null;
		}

		protected override void OnSet(int index, object oldValue, object newValue) {
			//does not occur -- there is no parameterized setter on StyleCollections
			throw new NotImplementedException("Set by index is not implemented.");
		}

		#endregion

		internal void ChildDisposed(Style child) {
			// The Style is removed straight from InnerList, so OnRemove does not run and the
			// picture is not notified. The Style does its own unbinding in Dispose.
			stylesByName = null;
			InnerList.Remove(child);
		}

		/// <summary>
		/// The Name setter returns early when the name is unchanged, so a Style never collides with
		/// itself here.
		/// </summary>
		internal void ChildNameChanging(string newName) {
			Check.Operation(this[newName] == null, string.Format(
				"A Style named \"{0}\" is already present in the StyleCollection", newName));
			stylesByName = null;
		}

		/// <summary>
		/// Gives foreach a typed Current so that callers get Style items without casting.
		/// </summary>
		public struct Enumerator : System.Collections.IEnumerator {
			private IEnumerator enumerator;

			internal Enumerator(StyleCollection collection) {
				enumerator = ((IEnumerable)collection).GetEnumerator();
			}

			// Inherited from IEnumerator
			public bool MoveNext() {
				return enumerator.MoveNext();
			}

			public void Reset() {
				enumerator.Reset();
			}

			object System.Collections.IEnumerator.Current {
				get {
					return enumerator.Current;
				}
			}

			public Style Current {
				get {
					return (Style) enumerator.Current;
				}
			}
		}

		/// <summary>
		/// Access to each of the <see cref="Style"/>s within this <c>StyleCollection</c>.
		/// </summary>
		public StyleCollection.Enumerator GetEnumerator() {
			return new StyleCollection.Enumerator(this);
		}
	}
}

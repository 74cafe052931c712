namespace TorraNor.Drawing {
	/// <summary>
	/// A Collection of Elements. Change events can only be generated if an
	/// Element is contained in a Composite.
	/// </summary>
	public sealed class ElementCollection : ElementList {
		/// <summary>
		/// Null when the collection has no owning Composite. Then no element is attached, detached
		/// or disposed through it, and no change events follow.
		/// </summary>
		private Composite parent;

		/// <summary>Create a generic ElementCollection</summary>
		public ElementCollection() : this(null) {
		}

		internal ElementCollection(Composite parent) {
			this.parent = parent;
		}

		internal ElementCollection(Composite parent, int capacity) : base(capacity) {
			this.parent = parent;
		}

		/// <summary>
		/// DisposeAll must run before parent is cleared. It disposes elements only while parent is
		/// set, so the reverse order would drop them undisposed.
		/// </summary>
		internal void DisposeByParent() {
			DisposeAll();	// Dispose the elements in the collection
			parent = null;	// Remove Element collection from parent
		}

		/// <summary>Add an element to the end of the list</summary>
		public override int Add(Element element) {
			// The element is attached before it is stored. Without a parent it is stored
			// unattached.
			if (parent != null) element.AttachParent(parent);
			return base.Add(element);
		}

		/// <summary>Add an array (range) of elements to the end of the collection</summary>
		public override void AddRange(Element[] elementArray) {
			// An empty collection takes the whole array in one step. The per-element path below
			// also handles elements already owned by this parent.
			if (Count == 0) {
				base.AddRange(elementArray);
				if (parent != null) {
					for (int i=0 ; i<elementArray.Length ; i++) {
						elementArray[i].AttachParent(parent);
					}
				}
				return;
			}
			for (int i=0 ; i<elementArray.Length ; i++) {
				Element element = elementArray[i];
				Check.Argument(element != null, "Null Elements cannot be added.");
				// An element already under this parent is moved to the last position rather than
				// added a second time. Without a parent, duplicates are appended again.
				if (parent != null && element.Parent == parent) {
					MoveToIndex(element, Count-1);
				} else {
					base.Add(element);
					if (parent != null) element.AttachParent(parent);
				}
			}
		}

		/// <summary>Add an element to the specified index</summary>
		public override void Insert(int index, Element element) {
			base.Insert(index, element);
			if (parent != null) element.AttachParent(parent);
		}

		/// <summary>Remove an element from the collection</summary>
		public override bool Remove(Element element) {
			// Detach only when the element was actually present, so removing an element that is
			// not here leaves its parent untouched.
			if (base.Remove(element)) {
				if (parent != null)
					element.DetachParent(parent);
				return true;
			}
			return false;
		}

		/// <summary>Move an element to end of collection for drawing purposes</summary>
		public void MoveToTail(Element element) {
			base.MoveToTail(element);
		}

		/// <summary>Move an element to beginning of collection for drawing purposes</summary>
		public void MoveToHead(Element element) {
			base.MoveToHead(element);
		}

		/// <summary>Move an element within the collection for drawing purposes</summary>
		public void MoveToIndex(Element element, int newIndex) {
			base.MoveToIndex(element, newIndex);
		}

		/// <summary>Remove all references to all elements in collection</summary>
		public override void Clear() {
			if (parent != null) {
				// Every element is detached while it is still reachable by index; base.Clear then
				// drops them all.
				for (int i=Count ; --i >= 0 ;) {
					Element element = (Element) GetObjectAt(i);
					element.DetachParent(parent);
				}
			}
			base.Clear();
		}

		/// <summary>Dispose of all the elements in the collection</summary>
		public void DisposeAll() {
			// Without a parent the elements are only removed, not disposed.
			if (parent != null) {
				for (int i=Count ; --i >= 0 ;) {
					Element element = (Element) GetObjectAt(i);
					element.DisposeByParent(parent);
				}
			}
			base.Clear();
		}

		/// <summary>Notify that ordering of objects has changed</summary>
		internal override void OrderChanged(object e) {
			((Element)e).Changed(ChangeType.Display);
		}
	}
}

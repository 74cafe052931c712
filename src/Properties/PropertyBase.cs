/*
 * Base for element properties, kept as a singly linked list through the next field; static helpers
 * work on a list head that is passed in, by ref when they change it. Each subclass gets an integer
 * key from CreateKey, which is its slot in a shared template list, and registers there a template
 * that CreateDefault clones. Find and Remove act on the first node with a given key, and the draw
 * helpers call every node's hook from head to tail. Each node forwards change notices to its
 * parent Element, which Insert sets.
 */
using System;
using System.Collections;

namespace TorraNor.Drawing.Properties {
	abstract class PropertyBase : System.ICloneable, IDisposable {
		protected internal abstract int TypeKey { get; }

		public abstract PropertyBase Clone();

		static ArrayList templates = new ArrayList();

		public static int CreateKey() {
			// ArrayList.Add returns the new index, so keys are 0, 1, 2 and so on in registration
			// order, and each slot holds null until SetTemplate fills it.
			return templates.Add(null);
		}

		public static void SetTemplate(int key, PropertyBase template) {
			if (template == null)
				throw new ArgumentNullException("template");
			templates[key] = template;
		}

		public static PropertyBase CreateDefault(int key) {
			// A reserved key with no template returns null; a key that was never created throws
			// from the ArrayList indexer.
			System.ICloneable template = templates[key] as System.ICloneable;
			if (template != null)
				return (PropertyBase) template.Clone();
			return null;
		}

		public static void Insert(ref PropertyBase head, PropertyBase newProperty, Element parent) {
			// Prepends the property, which becomes the new head; when the list is empty, whatever
			// newProperty.next already holds is left as it is.
			if (head != null)
				newProperty.next = head;
			head = newProperty;
			newProperty.parent = parent;
		}

		internal static void InsertSubStyle(ref PropertyBase head, PropertyBase newProperty, Element parent) {
			// Sub-style properties go right after the style reference property when one exists,
			// else at the front. For example, [A, StyleRef, B] becomes [A, StyleRef, New, B].
			PropertyBase previous = Find(head, StyleReferenceProperty.Key);
			if (previous == null) {
				Insert(ref head, newProperty, parent);
				return;
			}

			PropertyBase next = previous.next;
			previous.next = newProperty;
			newProperty.next = next;
			newProperty.parent = parent;
		}

		public static PropertyBase Find(PropertyBase head, int typeKey) {
			while (head != null) {
				if (head.TypeKey == typeKey)
					return head;
				head = head.next;
			}
			return null;
		}

		/// <summary>
		/// Only the first node with the key is unlinked and disposed; if no node has the key, the
		/// list is left unchanged.
		/// </summary>
		public static void Remove(ref PropertyBase head, int typeKey) {
			PropertyBase previous = null;
			PropertyBase current = head;
			while (current != null) {
				if (current.TypeKey == typeKey) {
					if (previous == null)
						head = current.next;
					else
						previous.next = current.next;
					// Cleared so the removed node no longer points into the rest of the list.
					current.next = null;
					current.Dispose();
					return;
				}

				previous = current;
				current = current.next;
			}
		}

		public static void BeginPrepareDraw(PropertyBase head, DrawContext context) {
			while (head != null) {
				head.BeginPrepareDraw(context);
				head = head.next;
			}
		}

		public static void EndPrepareDraw(PropertyBase head, DrawContext context) {
			while (head != null) {
				head.EndPrepareDraw(context);
				head = head.next;
			}
		}

		public static void BeginDraw(PropertyBase head, DrawContext context) {
			while (head != null) {
				head.BeginDraw(context);
				head = head.next;
			}
		}

		public static void EndDraw(PropertyBase head, DrawContext context) {
			while (head != null) {
				head.EndDraw(context);
				head = head.next;
			}
		}

		protected internal Element Parent {
			get { return parent; }

			set { parent = value; }
		}

		object ICloneable.Clone() {
			return Clone();
		}

		public virtual void Dispose() {}

		public virtual void Reset() {}


		public void Changed(ChangeType type) {
			// Parent must be set, normally by Insert, before this is called; a null parent throws
			// NullReferenceException.
			parent.Changed(type);
		}

		protected internal virtual void ScaleCoordinates(Scaling scaling) {}

		public virtual void BeginPrepareDraw(DrawContext context) {
			// By default the prepare pass runs the draw hooks, so the styles a property pushes are
			// in effect while the element prepares to draw.
			this.BeginDraw(context); // push references
		}

		public virtual void EndPrepareDraw(DrawContext context) {
			this.EndDraw(context); // pop references
		}

		public virtual void BeginDraw(DrawContext context) {}

		public virtual void EndDraw(DrawContext context) {}

		public PropertyEnumerator GetEnumerator() {
			return new PropertyEnumerator(this);
		}

		/// <summary>
		/// Supports foreach starting at the node GetEnumerator was called on, and that node is
		/// included as the first item.
		/// </summary>
		public struct PropertyEnumerator {
			PropertyBase head;
			PropertyBase current;

			public PropertyEnumerator(PropertyBase head) {
				this.head = head;
				this.current = null;
			}

			public bool MoveNext() {
				// The first MoveNext gives head, and later calls follow next until the end of the
				// list.
				if (current == null)
					current = head;
				else
					current = current.next;
				return current != null;
			}

			public PropertyBase Current {
				get { return current; }
			}
		}

		Element parent;
		PropertyBase next;
	}
}

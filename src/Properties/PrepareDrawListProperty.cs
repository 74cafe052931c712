namespace TorraNor.Drawing.Properties {
	using System;
	using System.Drawing;


	/*/
	/// <summary>
	/// Contains an ordered list of <see cref="Element"/>s for the <see cref="Picture.OnPaint"/> method and cleanup functionality.
	/// </summary>
	//*/
	[Serializable]
	internal sealed class PrepareDrawListProperty: PropertyBase {
		static PrepareDrawListProperty() {
			Key = CreateKey();
			SetTemplate(Key, new PrepareDrawListProperty());
		}


		/*/
		/// <summary>
		/// Creates a new <see cref="PrepareDrawListProperty"/>.
		/// </summary>
		//*/
		public PrepareDrawListProperty() {
			items = new Element[initialCapacity];
			deletedPixelBounds = Rectangle.Empty;
		}


		private const int initialCapacity = 4;


		/*/
		/// <summary>
		/// The type key that identifies <see cref="PrepareDrawListProperty"/> instances.
		/// </summary>
		//*/
		public static readonly int Key;

		private Element[] items;
		private int count;


		protected internal override int TypeKey { get { return Key; } }


		/*/
		/// <summary>
		/// Gets the number of <see cref="Element"/>s in the <see cref="PrepareDrawListProperty"/>.
		/// </summary>
		//*/
		public int Count { get { return count; } }


		/*/
		/// <summary>
		/// Gets the <see cref="Element"/> at the specified index.
		/// </summary>
		/// <param name="index">
		/// The zero-based index of the element to get.
		/// </param>
		//*/
		public Element this[int index] { get { return items[index]; } }
		
		
		/*/
		/// <summary>
		/// Gets the union of old pixel bounds of all <see cref="Element"/>s that have been deleted.
		/// </summary>
		//*/
		public Rectangle DeletedPixelBounds { get { return deletedPixelBounds; } }
		
		private Rectangle deletedPixelBounds;
		
		
		/*/
		/// <summary>
		/// Gets a value indicating whether <see cref="DeletedPixelBounds"/> is empty.
		/// </summary>
		//*/
		public bool DeletedPixelBoundsIsEmpty { get { return deletedPixelBounds.IsEmpty; } }



		/*/
		/// <summary>
		/// Copies the property to a new instance of the same type and returns it.
		/// </summary>
		/// <returns>
		/// A copy of the property.
		/// </returns>
		//*/
		public override PropertyBase Clone() {
			// The clone starts with an empty list and empty deleted bounds; only the source's
			// per-pass state is left behind.
			return new PrepareDrawListProperty();
		}


		/*/
		/// <summary>
		/// Adds an <see cref="Element"/> to the <see cref="PrepareDrawListProperty"/>.
		/// </summary>
		/// <param name="element">
		/// The <see cref="Element"/> to add.
		/// </param>
		//*/
		public void Add(Element element) {
			// When the array is full its capacity doubles, giving 4, 8, 16 and so on. The copy is
			// skipped when the list is empty.
			if (items.Length == count) {
				int capacity = items.Length*2;
				Element[] newItems = new Element[capacity];
				if (count > 0)
					Array.Copy(items, 0, newItems, 0, count);
				items = newItems;
			}
			items[count++] = element;
		}
		
		
		/*/
		/// <summary>
		/// Removes an <see cref="Element"/> from the <see cref="PrepareDrawListProperty"/>.
		/// </summary>
		/// <param name="element">
		/// The <see cref="Element"/> to remove.
		/// </param>
		//*/
		public bool Remove(Element element) {
			// Only the first match is removed. The later items move down one slot so their order
			// is kept, and the last slot is set to null so the array holds no stale reference.
			// Removing index 1 of 4 copies count - i - 1 = 2 items. Returns false if the element
			// is not found.
			for (int i = 0; i < items.Length; ++i) {
				if (items[i] == element) {
					Array.Copy(items, i + 1, items, i, count - i - 1);
					items[--count] = null;
					return true;
				}
			}
			return false;
		}
		
		
		/*/
		/// <summary>
		/// Updates the <see cref="DeletedPixelBounds"/> with a new <see cref="Element"/>.
		/// </summary>
		/// <remarks>
		/// Is called from <see cref="Element.OnDeleted"/>.
		/// </remarks>
		//*/
		public void UnionDeletedPixelBounds(Element element) {
			// An empty pixel rectangle is ignored. The first non-empty one replaces Empty instead
			// of being unioned with it, because a union with Empty at 0,0 would stretch the result
			// to the origin.
			Rectangle pixelBounds = element.PixelBounds;
			if (!pixelBounds.IsEmpty) {
				if (deletedPixelBounds.IsEmpty)
					deletedPixelBounds = pixelBounds;
				else
					deletedPixelBounds = Rectangle.Union(pixelBounds, deletedPixelBounds);
			}
		}


		/*/
		/// <summary>
		/// Removes all <see cref="Element"/>s from the <see cref="PrepareDrawListProperty"/>.
		/// </summary>
		//*/
		public void Clear() {
			// The used slots are cleared so removed elements are not kept reachable. The array
			// capacity is kept for reuse.
			if (count > 0) {
				Array.Clear(items, 0, count);
				count = 0;
			}
			if (!deletedPixelBounds.IsEmpty)
				deletedPixelBounds = Rectangle.Empty;
		}


		/*/
		/// <summary>
		/// Prepares drawing of the <see cref="Element"/> the property belongs to by <see cref="Element.Prepare"/>.
		/// </summary>
		/// <param name="context">
		/// The <see cref="DrawContext"/> to use.
		/// </param>
		//*/
		public override void BeginPrepareDraw(DrawContext context) {
			context.PrepareDrawListProperty = this;
		}


		/*/
		/// <summary>
		/// Prepares drawing of the <see cref="Element"/> the property belongs to by <see cref="Element.EndPrepare"/>.
		/// </summary>
		/// <param name="context">
		/// The <see cref="DrawContext"/> to use.
		/// </param>
		//*/
		public override void EndPrepareDraw(DrawContext context)  {
			// The list is detached from the context and then emptied, so its contents never carry
			// over into the next prepare pass.
			context.PrepareDrawListProperty = null;
			Clear();
		}
	}
}

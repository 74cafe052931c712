using System;
using System.Drawing;
using System.Diagnostics;


namespace TorraNor.Drawing
{
	/// <summary>
	/// Represents a collection of floating-point rectangles.
	/// </summary>
	[DebuggerDisplay("Count = {Count}")]
	internal sealed class RectangleFList : ListBase
	{
		#region Enumerator

		/// <summary>
		/// Represents an enumerator that iterates through a <see cref="RectangleFList"/> collection.
		/// </summary>
		public struct Enumerator : System.Collections.IEnumerator
		{
			/// <summary>
			/// Items and count are captured when the enumerator is created. Later additions are not
			/// seen, and after the array is replaced it still reads the old one.
			/// </summary>
			private int index, endIndex;
			private RectangleF[] items;

			internal Enumerator(RectangleFList collection)
			{
				items = collection.items;
				index = -1;
				if (items != null)
				{
					// An empty list gives endIndex -1, so the first MoveNext returns false.
					endIndex = collection.Count - 1;
				}
				else
				{
					endIndex = -1;
				}
			}

			/// <summary>
			/// Advances the enumerator to the next element of the collection.
			/// </summary>
			/// <returns>True if the enumerator was successfully advanced to the next element; false if 
			/// the enumerator has passed the end of the collection.</returns>
			public bool MoveNext()
			{
				if (index < endIndex)
				{
					index++;
					return true;
				}
				return false;
			}

			/// <summary>
			/// Sets the enumerator to its initial position, which is before the first element in the collection.
			/// </summary>
			public void Reset()
			{
				index = -1;
			}

			/// <summary>
			/// Gets the current element in the collection.
			/// </summary>
			/// <value>The current element in the collection.</value>
			public RectangleF GetCurrent()
			{
				// Only valid after MoveNext returns true; at index -1 this throws.
				return items[index];
			}

			#region IEnumerator Members

			object System.Collections.IEnumerator.Current { get { return items[index]; } }
			#endregion

		}
		#endregion

		private RectangleF[] items;
		
		/// <summary>
		/// Initializes a new instance of the <b>RectangleFList</b> class with the default capacity.
		/// </summary>
		public RectangleFList()
			: this(DefaultCapacity)
		{
		}
		
		/// <summary>
		/// Initializes a new instance of the <b>RectangleFList</b> class with the specified capacity.
		/// </summary>
		public RectangleFList(int capacity)
		{
			this.items = new RectangleF[capacity];
		}
		
		internal override Array Items
		{
			get { return items; }
			// An array of any other element type is stored as null.
			set { items = value as RectangleF[]; }
		}
		
		/// <summary>
		/// Gets or sets a rectangle in the collection.
		/// </summary>
		/// <value>The rectangle at position <paramref name="index"/>.</value>
		public RectangleF this[int index]
		{
			get
			{
				return items[index];
			}
			
			set
			{
				// Check whether the index is contained in this collection
				if (index >= Count)
				{
					throw new ArgumentOutOfRangeException("index", index, "Index must be smaller than Count.");
				}

				items[index] = value;
			}
		}
		
		/// <summary>
		/// Lets the base allocate an array of this list's element type.
		/// </summary>
		internal override Array CreateArray(int size)
		{
			return new RectangleF[size];
		}
		
		/// <summary>
		/// Adds a rectangle to this collection and returns its index.
		/// </summary>
		/// <param name="rectangle">The rectangle to add.</param>
		/// <returns>The index of the added rectangle.</returns>
		public int Add(RectangleF rectangle)
		{
			// The index comes from AddSlot, and items is read only after the call, so the write
			// goes to the array held at that point.
			int index = AddSlot();
			items[index] = rectangle;
			return index;
		}

		#region Enumeration
		/// <summary>
		/// Returns an enumerator for this collection
		/// </summary>
		/// <returns>An enumerator for this collection.</returns>
		public new RectangleFList.Enumerator GetEnumerator() 
		{ 
			return new RectangleFList.Enumerator(this); 
		}

		/// <exclude/>
		/// <summary>
		/// Returns an enumerator for this collection
		/// </summary>
		/// <returns>An enumerator for this collection.</returns>
		internal override System.Collections.IEnumerator GetGenericEnumerator() 
		{ 
			return new RectangleFList.Enumerator(this); 
		}
		#endregion

	}
}

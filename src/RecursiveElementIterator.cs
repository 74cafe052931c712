using System;
using System.Collections;

namespace TorraNor.Drawing
{
	/// <summary>
	/// An iterator class to sequentially iterate through all elements of an element tree.
	/// </summary>
	/// <remarks>
	/// Trees are built on groups and pictures. An <b>ElementList</b> contains all the
	/// <see cref="Element">elements</see> in an element tree at the same level, from first
	/// to last, bottom to top. A <b>RecursiveElementIterator</b>
	/// returns the elements from an ElementList by enumerating them in root-to-leaf order.
	/// </remarks>
	/// <threadsafety>
	/// Any public static members of this type are thread safe. Any instance members are not 
	/// guaranteed to be thread safe.
	/// </threadsafety>
	public class RecursiveElementIterator : IEnumerable
	{
		#region Enumerator

		/// <summary>
		/// Represents an enumerator that iterates through all <see cref="Element">elements</see>
		/// of an <see cref="ElementList">element collection</see>.
		/// </summary>
		public class Enumerator : IEnumerator
		{
			/// <summary>
			/// Elements are returned in pre-order: a group, or a picture when recursing, comes
			/// before its children.
			/// </summary>
			private bool recursePictures;
			private bool ascending;

			private Location Top
			{
				get { return locations.Peek() as Location; }
			}

			class Location
			{
				public ElementList collection;
				/// <summary>
				/// An index of -1 means the list has not been entered yet.
				/// </summary>
				public int index;
				public Location(ElementList collection)
				{
					this.collection = collection;
					this.index = -1;
				}
			}

			/// <summary>
			/// One Location per open level. The bottom entry is the root list and is never popped.
			/// </summary>
			private Stack locations;
			internal Enumerator(RecursiveElementIterator iterator, bool recursePictures)
			{
				locations = new Stack();
				locations.Push(new Location(iterator.elements));
				this.recursePictures = recursePictures;
				ascending = false;
			}

			/// <summary>
			/// Sets the enumerator to its initial position, which is before the first 
			/// <see cref="Element">element</see> of the 
			/// <see cref="TorraNor.Drawing.ElementList">element list</see>
			/// that this enumerator was created for.
			/// </summary>
			public void Reset()
			{
				// Drops every nested level and rewinds the root list.
				while (locations.Count > 1)
				{
					locations.Pop();
				}
				Top.index = -1;
			}

			#region IEnumerator Members

			object IEnumerator.Current
			{
				get { return this.Current; }
			}

			/// <summary>
			/// Gets the current <see cref="Element">element</see> in the 
			/// <see cref="ElementList">element tree</see>.
			/// </summary>
			public Element Current
			{
				get 
				{
					Location top = Top;
					// Only valid after MoveNext has returned true.
					return top.collection[top.index];
				}
			}

			/// <summary>
			/// Advances the enumerator to the next <see cref="Element">element</see> of the <b>
			/// ElementList</b>.
			/// </summary>
			/// <returns>
			/// <p>True if the enumerator was successfully advanced to the next element; false if 
			/// the enumerator has passed the end of the collection.</p>
			/// </returns>
			public bool MoveNext()
			{
				Location top = Top;
				// After returning from a child list, the parent's index still points at the group
				// just finished. Skipping the descent here keeps that group from being entered
				// again.
				if (ascending)
				{
					ascending = false;
				} 
				else if (top.index > -1)
				{
					Element element = top.collection[top.index];

					// This returns the elements in root-to-leaf order.
					Picture picture = element as Picture;
					// Pictures are entered only when recursePictures is set; groups are always
					// entered.
					if (picture != null && recursePictures)
					{
						locations.Push(new Location(picture.Elements));
					}

					Group group = element as Group;
					if (group != null)
					{
						locations.Push(new Location(group.Elements));
					}
					top = Top;
				}

				top.index++;
				if (top.index >= top.collection.Count)
				{
					// The end of the root list ends the enumeration.
					if (locations.Count == 1)
					{
						return false;
					} 
					else
					{
						locations.Pop();
						ascending = true;
						// Recursion pops one more level each time nested lists end together. Its
						// depth is bounded by the nesting of the tree.
						return MoveNext();
					}
				}

				return true;
			}

			#endregion
		}
		#endregion

		private ElementList elements;
		private bool recursePictures;

		/// <summary>
		/// Creates a new instance of the <b>RecursiveElementIterator</b> class.
		/// </summary>
		public RecursiveElementIterator(ElementList elements, bool recursePictures)
		{
			this.elements = elements;
			this.recursePictures = recursePictures;
		}
		
		/// <summary>
		/// Creates a new instance of the <b>RecursiveElementIterator</b> class.
		/// </summary>
		public RecursiveElementIterator(ElementList elements)
			: this(elements, false)
		{
		}

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		/// <summary>
		/// Returns an enumerator that can iterate through the elements in the
		/// <see cref="ElementList">ElementList</see>.
		/// </summary>
		/// <returns>An enumerator for the elements in the <b>ElementList</b>.</returns>
		public RecursiveElementIterator.Enumerator GetEnumerator()
		{
			// Each call returns a new enumerator with its own stack, so enumerations are
			// independent.
			return new RecursiveElementIterator.Enumerator(this, recursePictures);
		}

		#endregion



	}
}

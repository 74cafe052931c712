using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Windows.Forms.Design;
using System.Drawing.Drawing2D;


namespace TorraNor.Drawing
{
	/// <summary>
	/// Represents a collection of two-dimensional points.
	/// </summary>
	/// <remarks>
	/// The <see cref="TorraNor.Drawing.Vector"/> class is, internally, converted to a
	/// <see cref="PointF"/> structure to render geometries.
	/// </remarks>
	[Editor(typeof(TorraNor.Drawing.Design.PointListEditor), typeof(System.Drawing.Design.UITypeEditor))]
	public sealed class PointList : ListBase
	{
		#region Enumerator

		/// <summary>
		/// Represents an enumerator that iterates through a <see cref="PointList"/> collection.
		/// </summary>
		public struct Enumerator : System.Collections.IEnumerator
		{
			/// <summary>
			/// The array and the last index are captured when the enumerator is created, so points
			/// added or removed afterwards are not seen by this enumeration.
			/// </summary>
			private int index, endIndex;
			private Vector[] items;

			internal Enumerator(PointList collection)
			{
				items = collection.items;
				index = -1;

				// A null array gives an end index of -1, so MoveNext returns false at once.
				if (items != null)
				{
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
				// Once the last element is reached, further calls return false without moving, so
				// the position stays on the last element.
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
			public Vector GetCurrent()
			{
				// Calling this before the first MoveNext reads index -1 and throws
				// IndexOutOfRangeException.
				return items[index];
			}

			#region IEnumerator Members

			object System.Collections.IEnumerator.Current { get { return items[index]; } }
			#endregion
		}

		#endregion

		/// <summary>
		/// Null for lists built with the public constructors; such lists raise no change
		/// notification.
		/// </summary>
		private MultiPointShape parent;
		private Vector[] items;

		/// <summary>
		/// Initializes a new instance of the <b>PointList</b> class with the default capacity.
		/// </summary>
		public PointList()
			: this(null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <b>PointList</b> class with the specified capacity.
		/// </summary>
		/// <param name="capacity">The estimated capacity.</param>
		public PointList(int capacity)
			: this(null, capacity)
		{
		}

		internal PointList(MultiPointShape parent)
			: this(parent, DefaultCapacity)
		{
		}

		internal PointList(MultiPointShape parent, int capacity)
		{
			this.parent = parent;
			// A negative capacity makes the array creation throw OverflowException.
			items = new Vector[capacity];
		}

		internal override Array Items
		{
			get { return items; }
			// An array of any other element type becomes null here.
			set { items = value as Vector[]; }
		}

		/// <summary>
		/// Gets or sets a point in the collection.
		/// </summary>
		/// <value>The point at position <paramref name="index"/>.</value>
		public Vector this[int index]
		{
			get { return items[index]; }

			set
			{
				// The backing array can be longer than Count, so the array bounds alone would not
				// reject writes past the last point.
				if (index >= Count)
				{
					throw new ArgumentOutOfRangeException("index", index, "Index must be smaller than Count.");
				}

				// The parent is notified only when the stored point actually differs.
				if (items[index] != value)
				{
					items[index] = value;
					Changed();
				}
			}
		}

		/// <summary>
		/// Gets or sets the last point in the collection.
		/// </summary>
		/// <value>The point at position N-1, where N is <see cref="ListBase.Count"/>.
		/// This property is view-only in the Property Grid.</value>
		/// <exception cref="InvalidOperationException">An attempt was made to set
		/// the last element of an empty collection.</exception>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Vector Last
		{
			get
			{
				// An empty list returns Vector.Empty instead of throwing, unlike the setter.
				if (Count > 0)
				{
					return items[Count - 1];
				}
				else
				{
					return Vector.Empty;
				}
			}

			set
			{
				if (Count < 1)
				{
					throw new InvalidOperationException("PointList is empty.");
				}
				// Goes through the indexer, so assigning an equal point raises no notification.
				this[Count - 1] = value;
			}
		}

		internal override Array CreateArray(int size)
		{
			return new Vector[size];
		}

		/// <summary>
		/// Copies the items in this collection to the specified collection.
		/// </summary>
		/// <param name="destination">The target collection.</param>
		/// <remarks>
		/// The <b>CopyTo</b> method copies elements starting at index 0 of this <see cref="PointList"/>
		/// into the specified collection, starting at index 0. Any items in the destination
		/// collection in that range are overridden, and the two collections must be of compatible types.
		/// For a more flexible copy operation, use the <see cref="ListBase.CopyTo(ListBase,int,int,int)"/> method.
		/// </remarks>
		public void CopyTo(PointList destination)
		{
			base.CopyTo(destination);

			// Notifies the destination's parent, not this list's parent, because only the
			// destination changed.
			destination.Changed();
		}

		/// <summary>
		/// Adds a point to this collection and returns its index.
		/// </summary>
		/// <param name="point">The point to add.</param>
		/// <returns>The index of the added point.</returns>
		public int Add(Vector point)
		{
			int index = AddSlot();
			// items is read only after AddSlot, so any array installed through Items during that
			// call is the one written to.
			items[index] = point;

			Changed();
			return index;
		}

		/// <summary>
		/// Copies a range of points into this collection, at the end.
		/// </summary>
		/// <param name="points">The points to add.</param>
		/// <remarks>
		/// The method calls <see cref="ListBase.AddRange(Array)"/> and then <see cref="Changed"/>.
		/// </remarks>
		public void AddRange(Vector[] points)
		{
			base.AddRange(points);
			Changed();
		}

		/// <summary>
		/// Removes an item from the list at the specified index.
		/// </summary>
		/// <param name="index">The element index.</param>
		public void RemoveAt(int index)
		{
			RemoveSlot(index);
			// Runs after RemoveSlot, so Count here refers to the slot just past the remaining
			// points, which is reset to Vector.Empty.
			items[Count] = Vector.Empty;
			Changed();
		}

		/// <summary>
		/// Removes the last item from the collection.
		/// </summary>
		/// <remarks>
		/// The <b>RemoveLast</b> method simply calls <see cref="RemoveAt(int)"/> with index <see cref="ListBase.Count"/> - 1.
		/// </remarks>
		public void RemoveLast()
		{
			// On an empty list this passes -1 to RemoveAt.
			RemoveAt(Count - 1);
		}

		/// <summary>
		/// Inserts a point in the collection at the specified index.
		/// </summary>
		/// <param name="index">The position where to insert the element.</param>
		/// <param name="point">The element to insert.</param>
		public void Insert(int index, Vector point)
		{
			InsertSlot(index);
			items[index] = point;
			Changed();
		}

		/// <summary>
		/// Removes all elements from the list, leaving the capacity unchanged.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			Changed();
		}

		/// <summary>
		/// Returns a newly-allocated array containing the points of this collection converted
		/// to PointF format.
		/// </summary>
		/// <returns>An array of points.</returns>
		public PointF[] GetPointFArray()
		{
			PointF[] result = new PointF[Count];
			for (int i = 0; i < Count; i++)
			{
				// Only the first Count points are converted; spare capacity is not included.
				result[i] = (PointF)items[i];
			}
			return result;
		}

		/// <summary>
		/// Translates points by the specified vector.
		/// </summary>
		/// <param name="offset">The vector to add.</param>
		public void Translate(Vector offset)
		{
			for (int i = 0; i < Count; i++)
			{
				items[i] += offset;
			}
			Changed();
		}

		/// <summary>
		/// Scales the points using the specified ScalingTranslation object.
		/// </summary>
		/// <param name="scalingTranslation">The ScalingTranslation object.</param>
		public void Scale(ScalingTranslation scalingTranslation)
		{
			for (int i = 0; i < Count; i++)
			{
				items[i] = scalingTranslation.TransformPoint(items[i]);
			}
			Changed();
		}

		/// <summary>
		/// Transforms the points by the specified matrix.
		/// </summary>
		/// <param name="matrix">The transform matrix.</param>
		public void Transform(FMatrix matrix)
		{
			for (int i = 0; i < Count; i++)
			{
				items[i] = matrix.TransformPoint(items[i]);
			}
			Changed();
		}

		/// <summary>
		/// Reverses the order of the elements in the entire <see cref="PointList"/>.
		/// </summary>
		public void Reverse()
		{
			// An empty list returns without raising a notification; a single point still raises
			// one.
			if (Count == 0)
			{
				return;
			}
			
			Array.Reverse(items, 0, Count);
			Changed();
		}

		/// <summary>
		/// Returns a bounding rectangle for the points in this list.
		/// </summary>
		/// <returns>The bounding rectangle.</returns>
		public RectangleF GetBounds()
		{
			// A single point yields zero width and height at that point.
			if (Count == 0)
			{
				return RectangleF.Empty;
			}

			// Find the minimum and maximum points
			float right = items[0].X, bottom = items[0].Y;
			float left = right, top = bottom;
			for (int i = 1; i < Count; i++)
			{
				float x = items[i].X;
				float y = items[i].Y;

				// The else-if is enough because left never exceeds right. For example, points
				// (1,5), (3,2) and (-1,4) give left -1, right 3, top 2 and bottom 5, so the
				// rectangle is (-1, 2, 4, 3).
				if (x > right)
				{
					right = x;
				}
				else if (x < left)
				{
					left = x;
				}

				if (y > bottom)
				{
					bottom = y;
				}
				else if (y < top)
				{
					top = y;
				}
			}

			// Return the bounding rectangle
			return new RectangleF(left, top, right - left, bottom - top);
		}

		private void Changed()
		{
			if (parent != null)
			{
				parent.OnPointsChanged(EventArgs.Empty);
			}
		}

		#region Enumeration
		/// <summary>
		/// Returns an enumerator for this collection
		/// </summary>
		/// <returns>An enumerator for this collection.</returns>
		public new PointList.Enumerator GetEnumerator()
		{
			return new PointList.Enumerator(this);
		}

		/// <exclude/>
		/// <summary>
		/// Returns an enumerator for this collection
		/// </summary>
		/// <returns>An enumerator for this collection.</returns>
		internal override System.Collections.IEnumerator GetGenericEnumerator()
		{
			return new PointList.Enumerator(this);
		}
		#endregion

	}
}

using System; 
using System.Collections;
using System.Resources; 

namespace TorraNor.Drawing
{
	//
	//	List is a Collection base class that handles all the Collection
	//	annoyances for you.  Subclass this class to create IList derived
	//	collections
	//
	public abstract class ListBase : ICollection
	{
		//
		//	Required methods for subclasses to imlpement
		//
		internal abstract Array Items {get;set;}
		internal abstract Array CreateArray(int size);
		internal abstract IEnumerator GetGenericEnumerator();

		//
		//	Overridden IList functions
		//

		bool ICollection.IsSynchronized
		{
			get {return false;}
		}
		
		object ICollection.SyncRoot
		{
			get {return this;}
		}

		/// <summary>
		/// Returns the number of objects that the collection is holding
		/// </summary>
		public int Count 
		{
			get { return count; }
		}

		internal void SetCount(int newCount)
		{	count = newCount;
		}

		/// <summary>
		/// Returns or sets the capacity of the collection, which grows as needed
		/// </summary>
		public int Capacity 
		{	get
			{	return Items.Length;
			}
			set
			{	
				// An unchanged capacity skips the reallocation.
				if (Items.Length == value) 
				{	
					return;
				}

				// Shrinking below Count would lose items and is rejected.
				Check.Argument(value >= count, "value", "Capacity must be greater or equal to Count");

				// The capacity never drops below DefaultCapacity: a request for 0 or 2 gives 4.
				int newCapacity = (value > DefaultCapacity ? value : DefaultCapacity);

				Array newItems = CreateArray(newCapacity);
				
				if (count > 0) 
				{
					Array.Copy(Items, 0, newItems, 0, count);
				}
				
				Items = newItems;
			}
		}
					
		internal void CopyTo(ListBase destination)
		{	if (destination.Items.Length < count)
			{	destination.Capacity = count;
			}

			// The two arrays must have compatible element types.
			Array.Copy(Items, destination.Items, count);

			destination.count = count;
		}
		
		/// <summary>
		/// Copies the collection to a specified array, starting at a particular index
		/// </summary>
		public void CopyTo(Array destination, int index) 
		{
			//
			//	The count argument is omitted because you may not know be able to tell
			//	how much room the destination has.
			//
			Array.Copy(Items, 0, destination, index, count);
		}

		/// <summary>
		/// Adds an empty slot at the end of the collection
		/// </summary>
		internal int AddSlot()
		{	if (Items.Length == count)
			{Capacity = Items.Length == 0 ? DefaultCapacity : Items.Length * 2;}

			// The new slot holds whatever the array had there; the caller fills it.
			int newIndex = count;
			count++;

			return newIndex;

		}
		
		/// <summary>
		/// Adds the contents of another array to the end of the collection
		/// </summary>
		internal void AddRange(Array addition) 
		{
			if (count == 0)
			{	Items = CreateArray(addition.Length);
				Array.Copy(addition, Items, addition.Length);
				count = addition.Length;
			}
			else
			{
				int newCount = count + addition.Length;

				if (newCount > Items.Length)
				{	Capacity = (newCount > DefaultCapacity ? newCount : DefaultCapacity);
				}
				
				Array.Copy(addition, 0, Items, count, addition.Length);

				count += addition.Length;
			}
		}
		
		/// <summary>
		/// Inserts an empy slot at the specified location
		/// </summary>
		internal void InsertSlot(int index)
		{	Check.Argument(index >= 0 && index <= count, "index");

			// Index equal to Count appends. The slot at index keeps its old reference until the
			// caller writes it.
			if (Items.Length == count)
			{Capacity = Items.Length == 0 ? DefaultCapacity : Items.Length * 2;}

			//
			//	move things down if needed:
			//
			if (index < count)
			{	Array.Copy(Items, index, Items, index+1, count-index);
			}

			count++;
		}
		
		/// <summary>
		/// Removes the object at the specified location
		/// </summary>
		internal void RemoveSlot(int index)
		{	Check.Argument(index >= 0 && index < count, "index");

			// Decremented first, so count-index is the number of items after index: Count 5,
			// removing index 1 moves items 2 to 4 to places 1 to 3.
			count--;

			//
			//	move things up if needed:
			//
			if (index < count)
			{	Array.Copy(Items, index+1, Items, index, count-index);
			}
		}

		/// <summary>
		/// Clears all the items in the array (removes references for GC)
		/// </summary>
		public virtual void Clear() 
		{
			// Clears only the used slots; the capacity is kept.
			Array.Clear(Items, 0, count);

			count = 0;
		}

		System.Collections.IEnumerator  System.Collections.IEnumerable.GetEnumerator()
        {
			return GetGenericEnumerator();
		}

		internal const int				DefaultCapacity = 4;
		int								count;
	}
	
	//
	//	ObjectList is a List that holds arbitrary Objects arranged in an ordered list.
	//	It is serializable, and is the basis for all Collections in Listing.
	//	Rules:  Derive from this class only.
	//
	[Serializable]
	public abstract class ObjectList : ListBase, IList
	{
		//
		//	Overridden ListBase functions
		//

		internal sealed override Array Items
		{
			get {return items;}
			// Anything other than an object[] fails the cast.
			set {items = (object[])value;}
		}
		
		internal override Array CreateArray(int size)
		{	return new object[size];
		}
		
		//
		//	Our constructors
		//
		protected ObjectList() : this(DefaultCapacity)
		{}
		
		/// <summary>
		/// Constructs a new ObjectList with the specified capacity
		/// </summary>
		/// <param name="capacity"></param>
		protected ObjectList(int capacity)
		{	items = new object[capacity];
		}
		
		//
		//	Public API of ObjectList
		//
		
		protected void CopyTo(ObjectList destination)
		{	base.CopyTo(destination);
		}
		
		/// <summary>
		/// Add an Object to the end of the list
		/// </summary>
		protected int Add(object o)
		{	int slot = AddSlot();

			items[slot] = o;

			return slot;
		}

		/// <summary>
		/// Add an Element to the end of the list, but only if it is unique
		/// </summary>
		/// <param name="e"></param>
		/// <returns></returns>
		protected int AddUnique(object o)
		{
			// A linear search that compares references; it returns -1 when o is already present.
			if (Contains(o))
				return -1;
				
			return Add(o);
		}

		/// <summary>
		/// Add an array of Objects to this list
		/// </summary>
		protected void AddRange(object[] objectArray)
		{	base.AddRange(objectArray);
		}

		/// <summary>
		/// Insert an Object at the specified index
		/// </summary>
		protected void Insert(int index, object value)
		{	InsertSlot(index);

			items[index] = value;
		}

		/// <summary>
		/// Remove an Object from the list
		/// </summary>
		protected bool Remove(object o)
		{
			// Removes only the first occurrence, compared by reference.
			for (int i=0;i<Count;i++)
			{	if (items[i] == o)
				{	RemoveAt(i);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Remove an Object from the specified location within the list
		/// </summary>
		protected void RemoveAt(int index)
		{	RemoveSlot(index);

			// After RemoveSlot, index Count still holds a duplicate of the old last item.
			items[Count]		= null;
		}

		protected void MoveToIndex(object o, int newIndex)
		{	int	oldIndex	= IndexOf(o);
				
			Check.Argument(oldIndex != -1, "o", "Object not found in collection.");
			
			MoveToIndex(o, oldIndex, newIndex);
		}
		
		private void MoveToIndex(object o, int oldIndex, int newIndex)
		{	if (newIndex == oldIndex)
				return;
				
			//
			//	First convert the old index into the new range
			//

			int diff = newIndex - oldIndex;

			// For adjacent indexes the item at newIndex moves to oldIndex, then o takes newIndex.
			if (diff == 1 || diff == -1)
			{
				//
				//	A toggle is enough to move the list element
				//
				items[oldIndex] = items[newIndex];
			}
			else
			{
				int		copyStartIndex;
				int		pasteStartIndex;
				int		length;
			
				// Moving from 1 to 4 copies items 2 to 4 into places 1 to 3; moving from 4 to 1
				// copies places 1 to 3 into 2 to 4. Either way o is written at newIndex.
				if (diff > 0)			
				{
					copyStartIndex	= oldIndex + 1;
					pasteStartIndex	= oldIndex;
					length 			= diff;
				}
				else
				{
					copyStartIndex	= newIndex;
					pasteStartIndex	= newIndex + 1;
					length 			= -diff;
				}
				
				Array.Copy(items, copyStartIndex, items, pasteStartIndex, length);
			}
			
			items[newIndex] = o;
			
			OrderChanged(o);
		}
		
		/// <summary>
		/// On an empty list IndexOf gives -1 and the argument check throws.
		/// </summary>
		internal void MoveToTail(object o)
		{	MoveToIndex(o, Count-1);
		}
		
		internal void MoveToHead(object o)
		{	MoveToIndex(o, 0);
		}
		
		internal virtual void OrderChanged(object o)
		{
		}
		
		/// <summary>
		/// Returns the index of an Object, or -1 if it is not found
		/// </summary>
		protected int IndexOf(object o)
		{	for (int i=0;i<Count;i++)
			{	if (items[i] == o) return i;
			}

			return -1;
		}

		/// <summary>
		/// Returns true if a Object is in the list, and false otherwise
		/// </summary>
		protected bool Contains(object o)
		{
			return IndexOf(o) != -1;
		}
		
		/// <summary>
		/// Retrieves the Object at the specified index
		/// </summary>
		protected object GetObjectAt(int index)
		{	Check.Argument(index < Count, "index", "The index must be less than Count.");

			return items[index];
		}

		protected void SetObjectAt(int index, object value)
		{	Check.Argument(index < Count, "index", "The index must be less than Count.");

			items[index] = value;
		}

		//
		//	Explicitly map the IList interface to our typed interface
		//

		bool IList.IsReadOnly
		{
			get {return false;}
		}

		bool IList.IsFixedSize
		{
			get {return false;}
		}

		object IList.this[int index] 
		{	get 
			{
				return GetObjectAt(index);
			}
			
			set
			{	SetObjectAt(index, value);
			}
		}

		int IList.Add(object value)
		{	
			return Add(value); 
		}

		void IList.Insert(int index, object value)
		{
			Insert(index, value); 
		}

		void IList.Remove(object value) 
		{
			Remove(value);
		}

		void IList.RemoveAt(int index) 
		{
			RemoveAt(index);
		}

		int IList.IndexOf(object value) 
		{
			return IndexOf(value);
		}

		bool IList.Contains(object value) 
		{
			return Contains(value);
		}
		
		internal override IEnumerator GetGenericEnumerator()
		{
			return new Enumerator(this);
		}

		public struct Enumerator : IEnumerator 
		{
			public Enumerator(ObjectList collection)
			{
				// Takes the array and Count at creation. Items added later are not seen, and after
				// growth the old array is still read.
				items 		= collection.items;
				index 		= -1;

				// A null array yields an empty enumeration.
				if (items == null)
					endIndex 		= -1;
				else
					endIndex 		= collection.Count - 1;
			}

			public bool MoveNext()
			{
				if (index < endIndex)
				{
					index++;

					return true;
				}
				else
					return false;
			}

			public void Reset()
			{
				index = -1;
			}

			/// <summary>
			/// Before MoveNext, index -1 throws.
			/// </summary>
			public object GetCurrent()
			{	return items[index];
			}

			object IEnumerator.Current { get { return items[index]; } }

			private int index, endIndex;
			private object[] items;
		}

		////////////////////////////////////////////////////////////////////////////////
		// Stuff required by ListBase, here to become usable by the child
		// classes.
		//
		// For more information, see ListBase.

		private object[] items;
	};

	/////////////////////////////////////////////////////////////////////////////////
	//
	//	The actual implementation of ElementList is here.
	//

	public partial class ElementList : ObjectList, IEnumerable
	{
		/// <summary>
		/// Construct an empty ElementList.
		/// </summary>
		public ElementList()
		{}
	
	
	
		/// <summary>
		/// Construct an empty ElementList with the specified capacity.
		/// </summary>
		/// <param name="capacity"></param>
		internal ElementList(int capacity) : base(capacity)
		{}
				
	
	
		/// <summary>
		/// Add an Element to the end of the list.
		/// </summary>
		public virtual int Add(Element element)
		{
			Check.ArgumentNotNull(element, "element", "Cannot put null values in ElementList");

			return base.Add(element);
		}
	

	
		/// <summary>
		/// Add an array of Elements to this list.
		/// </summary>
		public virtual void AddRange(Element[] elementArray)
		{	
			base.AddRange(elementArray);
		}

		/// <summary>
		/// Add all elements in the input element list to this list.
		/// </summary>
		public void AddRange(ElementList elements)
		{
			// Goes through the virtual Add for each item, so overrides and the null check run,
			// unlike the array overload.
			foreach (Element element in elements)
			{
				Add(element);
			}
		}

		/// <summary>
		/// Insert an Element at the specified index.
		/// </summary>
		public virtual void Insert(int index, Element element)
		{
			Check.ArgumentNotNull(element, "element", "Cannot put null values in ElementList");

			base.Insert(index, element);
		}

		/// <summary>
		/// Remove an Element from the list.
		/// </summary>
		public virtual bool Remove(Element element)
		{
			return base.Remove(element);
		}

		public int IndexOf(Element element)
		{
			return base.IndexOf(element); 
		}
		
		
		
		/// <summary>
		/// Returns true if an Element is in the list, and false otherwise.
		/// </summary>
		public bool Contains(Element element)
		{
			// Null is answered without a search.
			if (element == null)
				return false;
	
			return IndexOf(element) != -1;
		}
		
		
		
		/// <summary>
		/// Retrieves the Element at the specified index.
		/// </summary>
		public Element this[int index]
		{
			get { return (Element) GetObjectAt(index); }
		}
		
		
		
		/// <summary>
		/// The struct enumerator lets foreach run without boxing.
		/// </summary>
		public Enumerator GetEnumerator()
		{
			return new Enumerator(this);
		}
		
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return new Enumerator(this);
		}

		public new partial struct Enumerator : IEnumerator
		{
			internal Enumerator(ElementList list)
			{
				enumerator = new ObjectList.Enumerator(list);
			}

			public Element Current
			{
				// A stored object that is not an Element comes back as null.
				get { return enumerator.GetCurrent() as Element; }
			}
			
			public bool MoveNext()
			{
				return enumerator.MoveNext();
			}
			
			public void Reset()
			{
				enumerator.Reset();
			}

			object IEnumerator.Current { get { return this.Current; } }
			ObjectList.Enumerator enumerator;
		}
	}
}

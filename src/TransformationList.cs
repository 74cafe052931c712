/*
 * Keeps a list of Transformation values on top of ListBase. The backing array comes from
 * CreateArray with every slot set to Transformation.Identity. Add stores the value at the index
 * AddSlot returns. Clear puts the used slots back to Identity before SetCount(0), so a slot that
 * is reused starts from Identity again. The struct Enumerator holds the array and the Count that
 * exist when it is created.
 */
using System;
using System.Collections;
namespace TorraNor.Drawing
{
	internal sealed class TransformationList : ListBase
	{
		public TransformationList() : this(DefaultCapacity) { }
		public TransformationList(int capacity)
		{
			this.Items = CreateArray(capacity);
		}
		Array items;
		internal override Array Items
		{
			get
			{
				return items;
			}
			set
			{
				// The as cast yields null for any array that is not a Transformation[], rather
				// than throwing.
				items = value as Transformation[];
			}
		}

		public Transformation this[int index]
		{
			get
			{
				// Reads check only the array bounds, not Count, so a slot at or past Count returns
				// whatever it holds.
				return ((Transformation[])this.items)[index];
			}
			set
			{
				if (index >= Count) throw new ArgumentOutOfRangeException("index", index, "Index must be smaller than Count.");
				((Transformation[])this.items)[index] = value;
			}
		}

		internal override Array CreateArray(int size)
		{
			Transformation[] transformations = new Transformation[size];
			for (int i = 0; i < transformations.Length; i++)
			{
				ref Transformation transformation = ref transformations[i];
				// Each slot starts as Identity, not as the zeroed default struct value.
				transformation = Transformation.Identity;
			}
			return transformations;
		}

		public int Add(Transformation transform)
		{
			int index = AddSlot();
			((Transformation[])this.items)[index] = transform;
			return index;
		}

		public override void Clear()
		{
			for (int i = 0; i < Count; i++)
			{
				ref Transformation transform = ref ((Transformation[])this.items)[i];
				transform = Transformation.Identity;
			}
			SetCount(0);
		}


		public Enumerator GetEnumerator()
		{
			return new Enumerator(this);
		}
		internal override IEnumerator GetGenericEnumerator()
		{
			return new Enumerator(this);
		}

		public struct Enumerator : IEnumerator
		{
			int index, endIndex;
			Transformation[] items;

			internal Enumerator(TransformationList collection)
			{
				this.items = (Transformation[])collection.items;
				// Index starts before the first item, so MoveNext must run before GetCurrent.
				this.index = -1;

				if (this.items == null)
				{
					this.endIndex = -1;
				}
				else
				{
					// With Count 3 at creation, endIndex is 2 and MoveNext succeeds three times;
					// items added later are not visited.
					this.endIndex = collection.Count - 1;
				}
			}

			public bool MoveNext()
			{
				if (index < endIndex)
				{
					index++;
					return true;
				}
				else
				{
					return false;
				}
			}
			public void Reset()
			{
				index = -1;
			}
			public Transformation GetCurrent()
			{
				return items[index];
			}
			object IEnumerator.Current
			{
				get
				{
					return items[index];
				}
			}
		}
	}
}

/*
 * Keeps a list of TransformationReference values on top of ListBase. It mirrors the Transformation
 * list: CreateArray fills every slot with TransformationReference.Default, and Add writes into the
 * index that AddSlot returns. Clear resets the used slots to Default before SetCount(0). The
 * struct Enumerator walks the array and Count captured when it is created.
 */
using System;
using System.Collections;

namespace TorraNor.Drawing
{
	internal sealed class TransformationReferenceList : ListBase
	{
		public TransformationReferenceList() : this(DefaultCapacity) { }
		public TransformationReferenceList(int capacity)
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
				// Any array that is not a TransformationReference[] leaves items null, because the
				// as cast does not throw.
				items = value as TransformationReference[];
			}
		}

		public TransformationReference this[int index]
		{
			get
			{
				// Only the array bounds are checked here, so indexes at or past Count still read
				// their stored slot.
				return ((TransformationReference[])this.items)[index];
			}
			set
			{
				// Writes must fall below Count; use Add to grow the list.
				if (index >= Count) throw new ArgumentOutOfRangeException("index", index, "Index must be smaller than Count.");
				((TransformationReference[])this.items)[index] = value;
			}
		}

		internal override Array CreateArray(int size)
		{
			TransformationReference[] references = new TransformationReference[size];
			for (int i = 0; i < references.Length; i++)
			{
				ref TransformationReference reference = ref references[i];
				// Each slot holds Default, a Center type with an empty location, rather than the
				// zeroed struct.
				reference = TransformationReference.Default;
			}
			return references;
		}

		public int Add(TransformationReference reference)
		{
			int index = AddSlot();
			((TransformationReference[])this.items)[index] = reference;
			return index;
		}

		public override void Clear()
		{
			for (int i = 0; i < Count; i++)
			{
				ref TransformationReference item = ref ((TransformationReference[])this.items)[i];
				// Only slots below Count are reset; slots beyond it were never handed out by Add.
				item = TransformationReference.Default;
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
			TransformationReference[] items;

			internal Enumerator(TransformationReferenceList collection)
			{
				this.items = (TransformationReference[])collection.items;
				this.index = -1;

				if (this.items == null)
				{
					// With no array, endIndex is -1, so the first MoveNext returns false.
					this.endIndex = -1;
				}
				else
				{
					// Count is captured now, so references added after creation are not
					// enumerated.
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
			public TransformationReference GetCurrent()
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

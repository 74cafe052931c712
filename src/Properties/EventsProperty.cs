namespace TorraNor.Drawing.Properties {
	using System;
	using System.Windows.Forms;


	/*/
	/// <summary>
	/// Contains event handlers for the non-standard events supported by <see cref="Element"/>.
	/// </summary>
	//*/
	[Serializable]
	internal class EventsProperty: PropertyBase {
		static EventsProperty() {
			// Event keys start at 1, so 0, the key of a default Entry, is never issued.
			nextEventKey = 1;
			Key = CreateKey();
			SetTemplate(Key, new EventsProperty());
		}
		
		
		/*/
		/// <summary>
		/// Generates a new type key for registering a new event.
		/// </summary>
		/// <returns>
		/// The unique type key.
		/// </returns>
		//*/
		public static int CreateEventKey() {
			// Returns the current value, then increments it; the first call returns 1.
			return nextEventKey++;
		}
		
		private static int nextEventKey;


		/*/
		/// <summary>
		/// Creates a new <see cref="EventsProperty"/>.
		/// </summary>
		//*/
		public EventsProperty() {
			entries = new Entry[initialCapacity];
		}
		
		
		public override void Dispose() {
			if (entries != null) {
				// Releases the stored delegates; afterwards entries is null.
				Array.Clear(entries, 0, entries.Length);
				entries = null;
				count = 0;
			}
		}


		private const int initialCapacity = 4;

		/*/
		/// <summary>
		/// The type key that identifies <see cref="EventsProperty"/> instances.
		/// </summary>
		//*/
		public static readonly int Key;

		private Entry[] entries;
		private int count;


		protected internal override int TypeKey { get { return Key; } }


		private int FindEvent(int key) {
			// Only the first count slots are searched; later slots are unused.
			for (int i = 0; i < count; ++i) {
				if (entries[i].key == key)
					return i;
			}
			return -1;
		}


		/*/
		/// <summary>
		/// Gets the event handler delegate associated with the specified event.
		/// </summary>
		/// <param name="key">
		/// The unique type key for the event obtained with <see cref="CreateEventKey"/>.
		/// </param>
		/// <returns>
		/// The event handler delegate if any.  The delegate must be cast to the specific event handler type to be useful.
		/// </returns>
		/// <include file='documentation.xml' path='DocComments/ProxyMethod[@file="EventsProperty.cs" and @name="EventsProperty.this[]"]/*'/>
		//*/
		internal Delegate this[int key] {
			get {
				int i = FindEvent(key);
				if (i == -1)
					return null;
				return entries[i].handler;
			}
		}


		/*/
		/// <summary>
		/// Adds an event handler delegate to the specified event.
		/// </summary>
		//*/
		public void AddHandler(int key, Delegate value) {
			int i = FindEvent(key);
			if (i != -1) {
				// An existing entry is combined with the new handler; a null value leaves the
				// handler unchanged.
				entries[i].handler = Delegate.Combine(entries[i].handler, value);
				return;
			}
			// A null handler never creates a new entry.
			if (value == null)
				return;
			if (count == entries.Length) {
				// Capacity doubles when full: 4, 8, 16, and so on.
				Entry[] newEntries = new Entry[2 * entries.Length];
				Array.Copy(entries, 0, newEntries, 0, count);
				entries = newEntries;
			}
			entries[count++] = new Entry(key, value);
		}


		/*/
		/// <summary>
		/// Removes an event handler delegate from the specified event.
		/// </summary>
		//*/
		public void RemoveHandler(int key, Delegate value) {
			int i = FindEvent(key);
			if (i == -1)
				return;
			entries[i].handler = Delegate.Remove(entries[i].handler, value);
			// The entry stays while any handler remains.
			if (entries[i].handler != null)
				return;
			--count;
			// Shifts later entries down to keep slots 0 to count-1 contiguous. For example,
			// removing i=0 with count 3 copies 2 entries and clears slot 2.
			Array.Copy(entries, i + 1, entries, i, count - i);
			entries[count] = new Entry();
		}


		/*/
		/// <summary>
		/// Copies the property to a new instance of the same type and returns it.
		/// </summary>
		/// <returns>
		/// A copy of the property.
		/// </returns>
		//*/
		public override PropertyBase Clone() {
			// Handlers are not copied to the clone.
			return new EventsProperty();
		}
		
		
		private struct Entry {
			public Entry(int key, Delegate handler) {
				this.key = key;
				this.handler = handler;
			}
			
			public int key;
			public Delegate handler;
		}
	}
}

using System;
using System.Collections.Generic;

using TorraNor.Drawing.Properties;

namespace TorraNor.Drawing
{
	/// <summary>
	/// Registers the events of element types and hands out their keys for <see cref="EventsProperty"/>.
	/// </summary>
	internal static class ElementEventHelper
	{
		/// <summary>
		/// Maps "type:owner full name.name" to its key. Entries are never removed, so each distinct
		/// id keeps its key for the life of the process.
		/// </summary>
		private static readonly Dictionary<string, int> keys = new Dictionary<string, int>();

		/// <summary>
		/// Returns the event key of the named event of the owner type; the same event always gets the same key.
		/// </summary>
		/// <param name="type">The kind of event.</param>
		/// <param name="name">The event name.</param>
		/// <param name="owner">The type that declares the event.</param>
		/// <returns>A key usable with Element.AddHandler, RemoveHandler and FindHandler.</returns>
		public static int Register(EventTypes type, string name, Type owner)
		{
			Check.ArgumentNotNull(name, "name");
			Check.ArgumentNotNull(owner, "owner");
			// Each EventTypes value, owner type and name combination gives its own id, so the same
			// name on another owner or event type gets a different key.
			string id = type + ":" + owner.FullName + "." + name;
			// Lookup and insert share one lock, so two threads registering the same id cannot
			// create two keys.
			lock (keys)
			{
				int key;
				if (!keys.TryGetValue(id, out key))
				{
					key = EventsProperty.CreateEventKey();
					keys.Add(id, key);
				}
				return key;
			}
		}
	}
}

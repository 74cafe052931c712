// A stand-in for the designer serialization service of Visual Studio's forms designer host, which
// the designer uses for cut, copy, paste and Ctrl-drag duplicates. Mono's System.Design gives none
// that works here (its CodeDomComponentSerializationService gives back error markers for elements),
// so it keeps clones made with Element.Clone, and the clipboard carries a key to them. Not part of
// the library.

using System;
using System.Collections;
using System.ComponentModel.Design.Serialization;

namespace TorraNor.Drawing.Example
{
	/// <summary>
	/// Serializes elements to a key on clones of them; deserializes the key to new clones.
	/// </summary>
	public class DesignerSerializationService : IDesignerSerializationService
	{
		// Like the clipboard, one content for all designers: the last one serialized.
		static string lastKey;
		static Element[] lastElements;

		/// <summary>
		/// Clones the elements that are not inside another of the collection (a group is cloned
		/// with its children) and returns the key to them.
		/// </summary>
		public object Serialize(ICollection objects)
		{
			ArrayList roots = new ArrayList();
			foreach (object obj in objects)
			{
				Element element = obj as Element;
				if (element == null || roots.Contains(element) || HasAncestorIn(element, objects))
					continue;
				roots.Add(element);
			}
			Element[] clones = new Element[roots.Count];
			for (int i = 0; i < clones.Length; i++)
				clones[i] = ((Element)roots[i]).Clone();
			lastKey = Guid.NewGuid().ToString();
			lastElements = clones;
			return lastKey;
		}

		/// <summary>
		/// Returns new clones of the serialized elements, each followed by its descendants;
		/// they belong to no container, and the outer ones to no parent.
		/// </summary>
		public ICollection Deserialize(object serializationData)
		{
			ArrayList result = new ArrayList();
			if (lastKey == null || !lastKey.Equals(serializationData))
				return result;
			foreach (Element element in lastElements)
			{
				Element clone = element.Clone();
				result.Add(clone);
				Composite composite = clone as Composite;
				if (composite != null)
				{
					foreach (Element child in new RecursiveElementIterator(composite.Elements, false))
						result.Add(child);
				}
			}
			return result;
		}

		static bool HasAncestorIn(Element element, ICollection objects)
		{
			foreach (object obj in objects)
			{
				for (Composite parent = element.Parent; parent != null; parent = parent.Parent)
				{
					if (parent == obj)
						return true;
				}
			}
			return false;
		}
	}
}

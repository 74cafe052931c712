// A stand-in for the toolbox of Visual Studio's forms designer host: the IToolboxService
// that the designer host gives, over a plain list of toolbox items. Not part of the library.

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows.Forms;

namespace TorraNor.Drawing.Example
{
	/// <summary>
	/// The toolbox: the items the designer adds, by category, and the one selected as the current tool.
	/// </summary>
	public class ToolboxService : IToolboxService
	{
		/// <summary>
		/// The clipboard format under which SerializeToolboxItem stores an item, and the first one
		/// that DeserializeToolboxItem and IsToolboxItem look for.
		/// </summary>
		const string DataFormat = "CF_TOOLBOXITEM";
		/// <summary>
		/// Each item paired with its category, in the order added. A list rather than a dictionary
		/// lets one item sit under several categories, and lets the same item added twice appear
		/// twice in GetToolboxItems.
		/// </summary>
		readonly List<KeyValuePair<string, ToolboxItem>> items = new List<KeyValuePair<string, ToolboxItem>>();
		/// <summary>
		/// Callbacks from AddCreator, keyed by data format; a second AddCreator for the same format
		/// replaces the first.
		/// </summary>
		readonly Dictionary<string, ToolboxItemCreatorCallback> creators = new Dictionary<string, ToolboxItemCreatorCallback>();
		/// <summary>
		/// The current tool; null stands for the pointer.
		/// </summary>
		ToolboxItem selected;
		/// <summary>
		/// Category given to items added without one; while it is null they go to "General".
		/// </summary>
		string selectedCategory;

		/// <summary>
		/// Raised when an item is added or removed, or the selected item changes.
		/// </summary>
		public event EventHandler Changed;

		/// <summary>
		/// Gets the items of every category, in the order they were added.
		/// </summary>
		public ToolboxItem[] Items
		{
			get
			{
				// Builds a new array on each call, so changing it leaves the list as it is.
				return items.ConvertAll(pair => pair.Value).ToArray();
			}
		}

		public CategoryNameCollection CategoryNames
		{
			get
			{
				// Distinct categories in order of first use: items added to "Shapes", "General",
				// "Shapes" give "Shapes", "General".
				List<string> names = new List<string>();
				foreach (KeyValuePair<string, ToolboxItem> pair in items)
				{
					if (!names.Contains(pair.Key))
						names.Add(pair.Key);
				}
				return new CategoryNameCollection(names.ToArray());
			}
		}

		public string SelectedCategory
		{
			get { return selectedCategory; }
			set { selectedCategory = value; }
		}

		public void AddToolboxItem(ToolboxItem toolboxItem)
		{
			AddToolboxItem(toolboxItem, selectedCategory);
		}

		public void AddToolboxItem(ToolboxItem toolboxItem, string category)
		{
			// Stored keys are never null, so a later lookup by a null category matches nothing.
			items.Add(new KeyValuePair<string, ToolboxItem>(category ?? "General", toolboxItem));
			OnChanged();
		}

		public void AddLinkedToolboxItem(ToolboxItem toolboxItem, IDesignerHost host)
		{
			// The host is not used: there is one toolbox for every host, and a linked item is
			// stored as an ordinary one.
			AddToolboxItem(toolboxItem);
		}

		public void AddLinkedToolboxItem(ToolboxItem toolboxItem, string category, IDesignerHost host)
		{
			AddToolboxItem(toolboxItem, category);
		}

		public void RemoveToolboxItem(ToolboxItem toolboxItem)
		{
			// Drops the item from every category, comparing by reference. Changed is raised even
			// when nothing matched.
			items.RemoveAll(pair => pair.Value == toolboxItem);
			// Removing the current tool puts the pointer back.
			if (selected == toolboxItem)
				selected = null;
			OnChanged();
		}

		public void RemoveToolboxItem(ToolboxItem toolboxItem, string category)
		{
			// Only the entry in the named category goes. An item added without a category has to
			// be removed with "General", not null.
			items.RemoveAll(pair => pair.Value == toolboxItem && pair.Key == category);
			if (selected == toolboxItem)
				selected = null;
			OnChanged();
		}

		public ToolboxItemCollection GetToolboxItems()
		{
			return new ToolboxItemCollection(Items);
		}

		public ToolboxItemCollection GetToolboxItems(IDesignerHost host)
		{
			return GetToolboxItems();
		}

		public ToolboxItemCollection GetToolboxItems(string category)
		{
			List<ToolboxItem> found = new List<ToolboxItem>();
			foreach (KeyValuePair<string, ToolboxItem> pair in items)
			{
				// Exact, case-sensitive comparison with the stored category.
				if (pair.Key == category)
					found.Add(pair.Value);
			}
			return new ToolboxItemCollection(found.ToArray());
		}

		public ToolboxItemCollection GetToolboxItems(string category, IDesignerHost host)
		{
			return GetToolboxItems(category);
		}

		public ToolboxItem GetSelectedToolboxItem()
		{
			return selected;
		}

		public ToolboxItem GetSelectedToolboxItem(IDesignerHost host)
		{
			return selected;
		}

		/// <summary>
		/// Makes an item (or, with null, the pointer) the current tool.
		/// </summary>
		public void SetSelectedToolboxItem(ToolboxItem toolboxItem)
		{
			// Re-selecting the current tool raises no Changed.
			if (selected == toolboxItem)
				return;
			selected = toolboxItem;
			OnChanged();
		}

		/// <summary>
		/// The current tool has been used: back to the pointer.
		/// </summary>
		public void SelectedToolboxItemUsed()
		{
			// Changed is raised only if a tool was selected.
			SetSelectedToolboxItem(null);
		}

		public bool SetCursor()
		{
			// With the pointer as the current tool it returns false and leaves the cursor to the
			// caller.
			if (selected == null)
				return false;
			Cursor.Current = Cursors.Cross;
			return true;
		}

		public void Refresh()
		{
			OnChanged();
		}

		public object SerializeToolboxItem(ToolboxItem toolboxItem)
		{
			return new DataObject(DataFormat, toolboxItem);
		}

		public ToolboxItem DeserializeToolboxItem(object serializedObject)
		{
			IDataObject data = serializedObject as IDataObject;
			if (data == null)
				return null;
			// Items from SerializeToolboxItem are found first. Otherwise a registered format
			// present in the data is handed, with its name, to its creator.
			if (data.GetDataPresent(DataFormat))
				return data.GetData(DataFormat) as ToolboxItem;
			foreach (KeyValuePair<string, ToolboxItemCreatorCallback> creator in creators)
			{
				if (data.GetDataPresent(creator.Key))
					return creator.Value(data, creator.Key);
			}
			return null;
		}

		public ToolboxItem DeserializeToolboxItem(object serializedObject, IDesignerHost host)
		{
			return DeserializeToolboxItem(serializedObject);
		}

		/// <summary>
		/// Runs the same checks as DeserializeToolboxItem, without creating an item.
		/// </summary>
		public bool IsToolboxItem(object serializedObject)
		{
			IDataObject data = serializedObject as IDataObject;
			if (data == null)
				return false;
			if (data.GetDataPresent(DataFormat))
				return true;
			foreach (string format in creators.Keys)
			{
				if (data.GetDataPresent(format))
					return true;
			}
			return false;
		}

		public bool IsToolboxItem(object serializedObject, IDesignerHost host)
		{
			return IsToolboxItem(serializedObject);
		}

		public bool IsSupported(object serializedObject, ICollection filterAttributes)
		{
			// The filter attributes are not used: any data this toolbox can deserialize is
			// accepted.
			return IsToolboxItem(serializedObject);
		}

		public bool IsSupported(object serializedObject, IDesignerHost host)
		{
			return IsToolboxItem(serializedObject);
		}

		public void AddCreator(ToolboxItemCreatorCallback creator, string format)
		{
			creators[format] = creator;
		}

		public void AddCreator(ToolboxItemCreatorCallback creator, string format, IDesignerHost host)
		{
			AddCreator(creator, format);
		}

		public void RemoveCreator(string format)
		{
			creators.Remove(format);
		}

		public void RemoveCreator(string format, IDesignerHost host)
		{
			RemoveCreator(format);
		}

		void OnChanged()
		{
			// Copying to a local keeps a handler removed after the null check from being called
			// through a null field.
			EventHandler handler = Changed;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}
	}
}

/*
 * Toolbox entry for drawing elements that carries four creation flags (filled, multi-point,
 * closed, rounded) alongside the base ToolboxItem data. Serialize writes these flags under fixed
 * keys after the base data, and Deserialize reads them back, so the two must keep the same key
 * names. CreateUnsitedElement resolves the item's type through the designer host and creates it
 * with its parameterless constructor. It returns null if no type comes back or if the created
 * object is not an Element.
 */
using System;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Security.Permissions;
using System.Reflection;
using System.Resources;
using System.Runtime.Serialization;
using System.Windows.Forms.Design;

namespace TorraNor.Drawing.Design
{
	[Serializable]
	public class ElementToolboxItem : ToolboxItem
	{
		/// <summary>
		/// Restores an item from serialized data by delegating to Deserialize, which fills both the
		/// base fields and the four flags.
		/// </summary>
		protected ElementToolboxItem(SerializationInfo info, StreamingContext context)
		{
			Deserialize(info, context);
		}

		protected ElementToolboxItem()
		{
		}

		/// <summary>
		/// Uses the type's short name as the display name.
		/// </summary>
		public ElementToolboxItem(Type type)
			: this(type, type.Name)
		{
		}

		public ElementToolboxItem(Type type, string displayName)
			: base(type)
		{
			DisplayName = displayName;
		}

		protected override void Serialize(SerializationInfo info, StreamingContext context)
		{
			base.Serialize (info, context);
			info.AddValue("filled", filled);
			info.AddValue("multiPoint", multiPoint);
			info.AddValue("closed", closed);
			info.AddValue("rounded", rounded);
		}

		protected override void Deserialize(SerializationInfo info, StreamingContext context)
		{
			base.Deserialize(info, context);
			filled = info.GetBoolean("filled");
			multiPoint = info.GetBoolean("multiPoint");
			closed = info.GetBoolean("closed");
			rounded = info.GetBoolean("rounded");
		}

		private bool filled = true;
		private bool multiPoint = false;
		private bool closed = false;
		private bool rounded = false;

		public bool Filled { get { return filled; } set { filled = value; } }
		public bool MultiPoint { get { return multiPoint; } set { multiPoint = value; } }
		public bool Closed { get { return closed; } set { closed = value; } }
		public bool Rounded { get { return rounded; } set { rounded = value; } }

		protected internal virtual Element CreateUnsitedElement(IDesignerHost host)
		{
			Type type = GetType(host, AssemblyName, TypeName, true);
			if (type == null)
				return null;

			return Activator.CreateInstance(type) as Element;
		}
	}
}

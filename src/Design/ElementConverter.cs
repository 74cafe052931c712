/*
 * Converts values of Element-typed properties for the property grid. Text going out is the
 * element's Name, or its class name when unnamed. Text coming in and the drop-down list are handed
 * to a ReferenceConverter made for the property's declared type, which looks the elements up among
 * the components of the design container reached through the context.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace TorraNor.Drawing.Design
{
	/// <summary>
	/// TypeConverter of Element-typed properties: shows the Element by its Name, lets its
	/// properties be expanded, and lets another Element of the container be chosen by name.
	/// </summary>
	public class ElementConverter : ExpandableObjectConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			// Text is accepted only with a context, because the ReferenceConverter needs it to
			// find the named component.
			if (sourceType == typeof(string) && context != null)
				return true;
			return base.CanConvertFrom(context, sourceType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value is string && context != null)
				return GetReferenceConverter(context).ConvertFrom(context, culture, value);
			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string))
			{
				Element element = value as Element;
				if (element != null)
				{
					string name = element.Name;
					if (name != null && name.Length > 0)
						return name;
					// An element with a null or empty Name shows its class name, so the grid never
					// shows a blank value.
					return element.GetType().Name;
				}
				// A null value is shown with the ReferenceConverter's text for an empty reference,
				// so it matches the entry in the drop-down list.
				if (value == null && context != null)
					return GetReferenceConverter(context).ConvertTo(context, culture, null, destinationType);
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}

		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			// The list can be offered only when there is a container to search.
			return context != null && context.Container != null;
		}

		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			// Only listed values are accepted, so free text that names no element is refused.
			return true;
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			if (context == null)
				return new StandardValuesCollection(null);
			return GetReferenceConverter(context).GetStandardValues(context);
		}

		/// <summary>
		/// A ReferenceConverter for the type of the property being edited.
		/// </summary>
		private static ReferenceConverter GetReferenceConverter(ITypeDescriptorContext context)
		{
			Type type = typeof(Element);
			// Narrowing to the property's type means a property declared as a subclass of Element
			// lists only elements of that subclass.
			if (context.PropertyDescriptor != null && typeof(Element).IsAssignableFrom(context.PropertyDescriptor.PropertyType))
				type = context.PropertyDescriptor.PropertyType;
			return new ReferenceConverter(type);
		}
	}
}

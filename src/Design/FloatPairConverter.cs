/*
 * Converts a value made of two floats, such as an FSize, to and from text and code. A subclass
 * gives the type and the names of its two properties. ConvertFrom splits the text into two floats
 * and calls the type's (float, float) constructor; ConvertTo reads both properties by name and
 * writes them as text or as an InstanceDescriptor for that constructor. CreateInstance rebuilds
 * the value after one expanded sub-property is edited in the grid.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.Reflection;

namespace TorraNor.Drawing.Design
{
	/// <summary>
	/// Converts values of a type made of two floats (two properties, and a constructor taking them in
	/// that order) to and from strings ("first, second" with the culture's list separator) and to
	/// <see cref="InstanceDescriptor"/>s for code serialization.
	/// </summary>
	public abstract class FloatPairConverter : ExpandableObjectConverter
	{
		readonly Type type;
		readonly string[] names;

		protected FloatPairConverter(Type type, string first, string second)
		{
			this.type = type;
			// The order is kept throughout: the first name is always the first constructor
			// argument, the first part of the text and the first row in the grid.
			names = new string[] { first, second };
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if (sourceType == typeof(string))
				return true;
			return base.CanConvertFrom(context, sourceType);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			if (destinationType == typeof(InstanceDescriptor))
				return true;
			return base.CanConvertTo(context, destinationType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			string text = value as string;
			if (text == null)
				return base.ConvertFrom(context, culture, value);
			text = text.Trim();
			// Blank or whitespace-only text gives null instead of throwing.
			if (text.Length == 0)
				return null;
			if (culture == null)
				culture = CultureInfo.CurrentCulture;
			// Only the first character of the list separator is used. With "," the text "3, 4.5"
			// splits into "3" and " 4.5", which are trimmed and parsed as 3 and 4.5.
			string[] parts = text.Split(culture.TextInfo.ListSeparator[0]);
			// Any other count of parts throws, e.g. "1, 2, 3" has three.
			if (parts.Length != 2)
				throw new ArgumentException(string.Format("\"{0}\" is not a valid {1}: it must have the form \"{2}{3} {4}\".",
					text, type.Name, names[0], culture.TextInfo.ListSeparator, names[1]));
			TypeConverter floatConverter = TypeDescriptor.GetConverter(typeof(float));
			// The type must have a public constructor taking the two floats in the order of names.
			return Activator.CreateInstance(type,
				(float) floatConverter.ConvertFromString(context, culture, parts[0].Trim()),
				(float) floatConverter.ConvertFromString(context, culture, parts[1].Trim()));
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (type.IsInstanceOfType(value))
			{
				PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(type);
				object first = properties[names[0]].GetValue(value);
				object second = properties[names[1]].GetValue(value);
				if (destinationType == typeof(string))
				{
					if (culture == null)
						culture = CultureInfo.CurrentCulture;
					TypeConverter floatConverter = TypeDescriptor.GetConverter(typeof(float));
					// The separator is followed by a space, so a width of 100 and a height of 50
					// give "100, 50", which ConvertFrom reads back.
					return floatConverter.ConvertToString(context, culture, first)
						+ culture.TextInfo.ListSeparator + " "
						+ floatConverter.ConvertToString(context, culture, second);
				}
				if (destinationType == typeof(InstanceDescriptor))
				{
					ConstructorInfo constructor = type.GetConstructor(new Type[] { typeof(float), typeof(float) });
					return new InstanceDescriptor(constructor, new object[] { first, second });
				}
			}
			// Values of another type, and destination types other than string and
			// InstanceDescriptor, are left to the base converter.
			return base.ConvertTo(context, culture, value, destinationType);
		}

		public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
		{
			if (propertyValues == null)
				throw new ArgumentNullException("propertyValues");
			// The dictionary holds the grid's values under the property names; each must be a
			// boxed float, or the cast throws.
			return Activator.CreateInstance(type, (float) propertyValues[names[0]], (float) propertyValues[names[1]]);
		}

		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
		{
			// Sorting by names shows the first property above the second instead of in
			// alphabetical order.
			return TypeDescriptor.GetProperties(type, attributes).Sort(names);
		}
	}
}

using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.Reflection;

namespace TorraNor.Drawing.Design
{
	/// <summary>
	/// Converts <see cref="Scaling"/> values to and from strings ("x, y" with the culture's list
	/// separator) and to <see cref="InstanceDescriptor"/>s for code serialization.
	/// </summary>
	public class ScalingConverter : ExpandableObjectConverter
	{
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
			if (text.Length == 0)
				return null;
			if (culture == null)
				culture = CultureInfo.CurrentCulture;
			string[] parts = text.Split(culture.TextInfo.ListSeparator[0]);
			if (parts.Length != 2)
				throw new ArgumentException(string.Format("\"{0}\" is not a valid scaling: it must have the form \"x{1} y\".", text, culture.TextInfo.ListSeparator));
			TypeConverter floatConverter = TypeDescriptor.GetConverter(typeof(float));
			return new Scaling(
				(float) floatConverter.ConvertFromString(context, culture, parts[0].Trim()),
				(float) floatConverter.ConvertFromString(context, culture, parts[1].Trim()));
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (value is Scaling)
			{
				Scaling scaling = (Scaling) value;
				if (destinationType == typeof(string))
				{
					if (culture == null)
						culture = CultureInfo.CurrentCulture;
					TypeConverter floatConverter = TypeDescriptor.GetConverter(typeof(float));
					return floatConverter.ConvertToString(context, culture, scaling.X)
						+ culture.TextInfo.ListSeparator + " "
						+ floatConverter.ConvertToString(context, culture, scaling.Y);
				}
				if (destinationType == typeof(InstanceDescriptor))
				{
					ConstructorInfo constructor = typeof(Scaling).GetConstructor(new Type[] { typeof(float), typeof(float) });
					return new InstanceDescriptor(constructor, new object[] { scaling.X, scaling.Y });
				}
			}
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
			return new Scaling((float) propertyValues["X"], (float) propertyValues["Y"]);
		}

		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
		{
			return TypeDescriptor.GetProperties(typeof(Scaling), attributes).Sort(new string[] { "X", "Y" });
		}
	}
}

using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.Reflection;

namespace TorraNor.Drawing.Design {
	/// <summary>
	/// Converts <see cref="FSize"/> values to and from strings ("width, height" with the culture's list
	/// separator) and to <see cref="InstanceDescriptor"/>s for code serialization.
	/// </summary>
	public class FSizeConverter : ExpandableObjectConverter {
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
			if (sourceType == typeof(string))
				return true;
			return base.CanConvertFrom(context, sourceType);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) {
			if (destinationType == typeof(InstanceDescriptor))
				return true;
			return base.CanConvertTo(context, destinationType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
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
				throw new ArgumentException(string.Format("\"{0}\" is not a valid size: it must have the form \"width{1} height\".", text, culture.TextInfo.ListSeparator));
			TypeConverter floatConverter = TypeDescriptor.GetConverter(typeof(float));
			return new FSize(
				(float) floatConverter.ConvertFromString(context, culture, parts[0].Trim()),
				(float) floatConverter.ConvertFromString(context, culture, parts[1].Trim()));
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) {
			if (value is FSize) {
				FSize size = (FSize) value;
				if (destinationType == typeof(string)) {
					if (culture == null)
						culture = CultureInfo.CurrentCulture;
					TypeConverter floatConverter = TypeDescriptor.GetConverter(typeof(float));
					return floatConverter.ConvertToString(context, culture, size.Width)
						+ culture.TextInfo.ListSeparator + " "
						+ floatConverter.ConvertToString(context, culture, size.Height);
				}
				if (destinationType == typeof(InstanceDescriptor)) {
					ConstructorInfo constructor = typeof(FSize).GetConstructor(new Type[] { typeof(float), typeof(float) });
					return new InstanceDescriptor(constructor, new object[] { size.Width, size.Height });
				}
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}

		public override bool GetCreateInstanceSupported(ITypeDescriptorContext context) {
			return true;
		}

		public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues) {
			if (propertyValues == null)
				throw new ArgumentNullException("propertyValues");
			return new FSize((float) propertyValues["Width"], (float) propertyValues["Height"]);
		}

		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes) {
			return TypeDescriptor.GetProperties(typeof(FSize), attributes).Sort(new string[] { "Width", "Height" });
		}
	}
}

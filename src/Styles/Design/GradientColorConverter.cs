/*
 * Lets a designer write a GradientColor out as a call to its (float, Color) constructor. Every
 * other conversion is passed to the base TypeConverter.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Globalization;
using System.Reflection;

namespace TorraNor.Drawing.Styles.Design {
	public class GradientColorConverter : TypeConverter  {
		public GradientColorConverter() {
		}

		#region TypeConverter implementation
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) {
			// Reporting InstanceDescriptor support is what lets a code serializer ask ConvertTo
			// for a constructor description.
			if (destinationType == typeof(InstanceDescriptor))
				return true;
			return base.CanConvertTo (context, destinationType);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) {
			if (value is GradientColor && destinationType == typeof(InstanceDescriptor)) {
				GradientColor color = (GradientColor)value;
				Type[] paramTypes;
				object[] paramValues;
				paramTypes = new Type[]{typeof(float), typeof(Color)};
				paramValues = new object[]{color.Position, color.Color};
				// The values follow the order of paramTypes, position and then color, so they
				// match the arguments of the constructor found here.
				ConstructorInfo constructor = typeof(GradientColor).GetConstructor(paramTypes);
				return new InstanceDescriptor(constructor, paramValues);
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
		#endregion
	}
}

/*
 * Type converter for Style that exposes its properties through MergableReferencePropertyDescriptor
 * and converts a Style to a display string or to an InstanceDescriptor. Values that are not a
 * Style, and other target types, fall back to the base TypeConverter.
 */
using System;
using System.ComponentModel;
using TorraNor.Drawing;
using System.ComponentModel.Design.Serialization;
using System.Reflection;
using TorraNor.Drawing.Design;
using System.Windows.Forms;

namespace TorraNor.Drawing.Styles.Design
{
	public class StyleConverter : TypeConverter
	{
		public override bool GetPropertiesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override PropertyDescriptorCollection
			GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
		{
			return MergableReferencePropertyDescriptor.ConvertProperties(TypeDescriptor.GetProperties(value, attributes));
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			if (destinationType == typeof(InstanceDescriptor) || destinationType == typeof(string))
			{
				return true;
			}
			return base.CanConvertTo (context, destinationType);
		}

		public override object ConvertTo(ITypeDescriptorContext context,	System.Globalization.CultureInfo culture, object value, System.Type destinationType)
		{
			Style s = value as Style;
			if (s!=null)
			{
				if (destinationType == typeof(string))
				{
					// The runtime type name is used, with the name appended when it is not empty.
					// For example, a Style named Title gives "Style Title".
					string styleType = (s.GetType()).Name;
					if (s.Name=="")
					{
						return styleType;
					}
					
					return styleType+" "+s.Name;
				}
				if (destinationType == typeof(InstanceDescriptor))
				{
					ConstructorInfo inf;
					// A default style needs only its name. Any other style uses the five-argument
					// constructor, where ConstructorArg passes null for each sub-style that is
					// null or default.
					if (s.IsDefault)
					{
						inf = typeof(Style).GetConstructor(new Type[] {typeof(string)});
						return new InstanceDescriptor(inf,new object[]{s.Name});
					}
					else
					{
						inf = typeof(Style).GetConstructor(new Type[] {typeof(string), typeof(PenStyle), 
									typeof(BrushStyle), typeof(TextStyle), typeof(RenderStyle)});
						return new InstanceDescriptor(inf,new object[]{s.Name, ConstructorArg(s.PenStyle), ConstructorArg(s.BrushStyle), ConstructorArg(s.TextStyle), ConstructorArg(s.RenderStyle)});
					}
				}
			}
			return base.ConvertTo (context, culture, value, destinationType);
		}

		private SubStyle ConstructorArg(SubStyle s)
		{
			if (s== null || s.IsDefault)
			{
				return null;
			}
			return s;
		}
	}
}

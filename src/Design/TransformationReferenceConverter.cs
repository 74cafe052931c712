/*
 * Lets a property grid show a TransformationReference as expandable Type and Location
 * sub-properties, build a new one when these are edited, and describe it as code for designer
 * serialization. CreateInstance maps the chosen Type either to a factory call that takes a
 * location or to a shared static value. ConvertTo goes the other way: it picks CreateAbsolute or
 * CreateRelative with two floats, or else the public static field whose name matches the Type's
 * enum name.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Reflection;
using System.Globalization;
using System.Windows.Forms.Design;
using System.ComponentModel.Design.Serialization;
using System.ComponentModel.Design;

namespace TorraNor.Drawing.Design {
	public class TransformationReferenceConverter : TypeConverter {
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override bool GetPropertiesSupported(ITypeDescriptorContext context) {
			return true;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value,
																Attribute[] attributes) {
			// The value must implement ICustomTypeDescriptor; the sort puts Type first and
			// Location second, and orders any other properties by name after them.
			PropertyDescriptorCollection properties = ((ICustomTypeDescriptor)value).GetProperties(attributes);
			return properties.Sort(new string[] { "Type", "Location" });
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override bool GetCreateInstanceSupported(ITypeDescriptorContext context) {
			return true;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues) {
			// The grid passes the current sub-property values by name; a Type with no matching
			// case yields null.
			switch ((TransformationReferenceType) propertyValues["Type"]) {
			case TransformationReferenceType.Absolute:
				// Only Absolute and Relative use a location; every other case returns a fixed
				// static reference and ignores Location.
				return TransformationReference.CreateAbsolute(GetLocation(context, propertyValues));
			case TransformationReferenceType.Relative:
				return TransformationReference.CreateRelative(GetLocation(context, propertyValues));
			case TransformationReferenceType.LeftTop:
				return TransformationReference.LeftTop;
			case TransformationReferenceType.CenterTop:
				return TransformationReference.CenterTop;
			case TransformationReferenceType.RightTop:
				return TransformationReference.RightTop;
			case TransformationReferenceType.LeftCenter:
				return TransformationReference.LeftCenter;
			case TransformationReferenceType.Center:
				return TransformationReference.Center;
			case TransformationReferenceType.RightCenter:
				return TransformationReference.RightCenter;
			case TransformationReferenceType.LeftBottom:
				return TransformationReference.LeftBottom;
			case TransformationReferenceType.CenterBottom:
				return TransformationReference.CenterBottom;
			case TransformationReferenceType.RightBottom:
				return TransformationReference.RightBottom;
			}
			return null;
		}

		Vector GetLocation(ITypeDescriptorContext context, IDictionary propertyValues) {
			// With no Location value, the element being edited supplies its current reference
			// point, so context.Instance must be an Element here.
			if (propertyValues["Location"] == null)
				return ((Element)context.Instance).TransformationReferencePoint;
			return (Vector) propertyValues["Location"];
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) {
			// InstanceDescriptor is available even not only for attributes
			if (destinationType == typeof(InstanceDescriptor))
				return true;
			return base.CanConvertTo(context, destinationType);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) {
			// Any value that is not a TransformationReference, or any destination other than
			// InstanceDescriptor, falls through to the base conversion.
			if (value is TransformationReference) {
				TransformationReference reference = (TransformationReference) value;
				if (destinationType == typeof(InstanceDescriptor)) {
					Type type = typeof(TransformationReference);
					// For example, an Absolute reference at (3, 4) becomes a descriptor for
					// CreateAbsolute(3, 4), so generated code calls the factory with those
					// coordinates.
					if (reference.Type == TransformationReferenceType.Absolute || reference.Type == TransformationReferenceType.Relative) {
						string method;
						if (reference.Type == TransformationReferenceType.Absolute)
							method = "CreateAbsolute";
						else
							method = "CreateRelative";
						MethodInfo methodInfo = type.GetMethod(method, new Type[] { typeof(float), typeof(float) });
						return new InstanceDescriptor(methodInfo, new object[] { reference.Location.X, reference.Location.Y });
					}
					else {
						// Relies on a public static field on TransformationReference with the same
						// name as the enum value, for example Center maps to
						// TransformationReference.Center; GetField returns null when no such field
						// exists.
						string field = reference.Type.ToString();
						FieldInfo fieldInfo = type.GetField(field);
						return new InstanceDescriptor(fieldInfo, null);
					}
				}
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}

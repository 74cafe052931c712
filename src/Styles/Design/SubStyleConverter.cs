using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;

namespace TorraNor.Drawing.Styles.Design {
	/// <summary>
	/// Base TypeConverter of the SubStyles: expandable in the property grid, converts to
	/// a string for display and to an InstanceDescriptor for code serialization.
	/// </summary>
	public abstract class SubStyleConverter : ExpandableObjectConverter {
		/// <summary>
		/// Describes the constructor call that re-creates value.
		/// </summary>
		internal abstract InstanceDescriptor ConvertToInstanceDescriptor(SubStyle value);

		/// <summary>
		/// The text shown for value; null or empty means nothing is set.
		/// </summary>
		internal virtual string ConvertToStringCore(SubStyle value) {
			return value.GetType().Name;
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) {
			if (destinationType == typeof(InstanceDescriptor) || destinationType == typeof(string))
				return true;
			return base.CanConvertTo(context, destinationType);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) {
			SubStyle style = value as SubStyle;
			if (style != null) {
				if (destinationType == typeof(InstanceDescriptor))
					return ConvertToInstanceDescriptor(style);
				if (destinationType == typeof(string)) {
					string s = ConvertToStringCore(style);
					if (s == null || s.Length == 0)
						return TorraNor.Drawing.Design.Strings.DefaultString;
					return s;
				}
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}

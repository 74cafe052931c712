using System;
using System.ComponentModel;

using TorraNor.Drawing.Styles;

namespace TorraNor.Drawing.Design
{
	/// <summary>
	/// Wraps a property whose value is a <see cref="SubStyle"/> so that it can be merged when
	/// several objects are selected: a sub-style belongs to one owner only, so every owner
	/// after the first is given its own copy of the value that is set.
	/// </summary>
	internal sealed class MergableReferencePropertyDescriptor : PropertyDescriptor
	{
		private PropertyDescriptor original;

		/// <summary>
		/// MergablePropertyAttribute.Yes lets the property grid show the property when several
		/// objects are selected.
		/// </summary>
		private MergableReferencePropertyDescriptor(PropertyDescriptor original)
			: base(original, new Attribute[] { MergablePropertyAttribute.Yes })
		{
			this.original = original;
		}

		/// <summary>
		/// Returns the given properties with each sub-style property wrapped.
		/// </summary>
		internal static PropertyDescriptorCollection ConvertProperties(PropertyDescriptorCollection properties)
		{
			// The result keeps the count and order of the given properties.
			PropertyDescriptor[] result = new PropertyDescriptor[properties.Count];
			for (int i = 0; i < result.Length; i++)
			{
				PropertyDescriptor property = properties[i];
				// Only writable sub-style properties are wrapped. A read-only one is never set, so
				// it needs no copying.
				if (typeof(SubStyle).IsAssignableFrom(property.PropertyType) && !property.IsReadOnly)
					result[i] = new MergableReferencePropertyDescriptor(property);
				else
					result[i] = property;
			}
			return new PropertyDescriptorCollection(result, true);
		}

		public override Type ComponentType
		{
			get
			{
				return original.ComponentType;
			}
		}

		public override Type PropertyType
		{
			get
			{
				return original.PropertyType;
			}
		}

		public override bool IsReadOnly
		{
			get
			{
				return original.IsReadOnly;
			}
		}

		public override TypeConverter Converter
		{
			get
			{
				return original.Converter;
			}
		}

		public override object GetEditor(Type editorBaseType)
		{
			return original.GetEditor(editorBaseType);
		}

		public override object GetValue(object component)
		{
			return original.GetValue(component);
		}

		public override void SetValue(object component, object value)
		{
			// The same value is set on every selected owner: the owners after the
			// first one that took it get a copy.
			SubStyle subStyle = value as SubStyle;
			// A value without a parent, or one already owned by this component, is set as it is.
			// This way the first owner keeps the original.
			if (subStyle != null && subStyle.Parent != null && !ReferenceEquals(subStyle.Parent, component))
				value = subStyle.Clone();

			original.SetValue(component, value);
		}

		public override bool CanResetValue(object component)
		{
			return original.CanResetValue(component);
		}

		public override void ResetValue(object component)
		{
			original.ResetValue(component);
		}

		public override bool ShouldSerializeValue(object component)
		{
			return original.ShouldSerializeValue(component);
		}
	}
}

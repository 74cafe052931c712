/*
 * Picks a reference point either as one of nine fixed spots on a bounding rectangle or as a stored
 * Absolute or Relative location. For the fixed spots, Location is only a cached value:
 * UpdateLocation recomputes it from the bounds, so it is only as current as the last call.
 * ICustomTypeDescriptor forwards every query to TypeDescriptor for the struct type. The one
 * exception is property listing, which hides Location unless the type is Absolute or Relative.
 * TransformationReferenceConverter is attached for design-time conversion.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using TorraNor.Drawing.Design;

namespace TorraNor.Drawing
{
	[TypeConverter(typeof(Design.TransformationReferenceConverter))]
	[SuppressMessage("Microsoft.Usage", "CA2231:OverloadOperatorEqualsOnOverloadingValueTypeEquals", Justification = "Mutable value type")]
	public struct TransformationReference : ICustomTypeDescriptor
	{
		/// <summary>
		/// The descriptor methods query by this cached type rather than by the boxed instance.
		/// </summary>
		static Type structType = typeof(TransformationReference);
		/// <summary>
		/// Default and Center are equal under ==, since both hold Center with an empty location.
		/// </summary>
		public static readonly TransformationReference Default = new TransformationReference(TransformationReferenceType.Center);
		public static readonly TransformationReference Center = new TransformationReference(TransformationReferenceType.Center);
		public static readonly TransformationReference LeftTop = new TransformationReference(TransformationReferenceType.LeftTop);
		public static readonly TransformationReference CenterTop = new TransformationReference(TransformationReferenceType.CenterTop);
		public static readonly TransformationReference RightTop = new TransformationReference(TransformationReferenceType.RightTop);
		public static readonly TransformationReference LeftCenter = new TransformationReference(TransformationReferenceType.LeftCenter);
		public static readonly TransformationReference RightCenter = new TransformationReference(TransformationReferenceType.RightCenter);
		public static readonly TransformationReference LeftBottom = new TransformationReference(TransformationReferenceType.LeftBottom);
		public static readonly TransformationReference CenterBottom = new TransformationReference(TransformationReferenceType.CenterBottom);
		public static readonly TransformationReference RightBottom = new TransformationReference(TransformationReferenceType.RightBottom);

		private Vector location;
		private TransformationReferenceType type;

		/// <summary>
		/// Stores the location exactly as given; UpdateLocation never overwrites it.
		/// </summary>
		public static TransformationReference CreateAbsolute(Vector location)
		{
			return new TransformationReference(TransformationReferenceType.Absolute, location);
		}
		public static TransformationReference CreateAbsolute(float x, float y)
		{
			return new TransformationReference(TransformationReferenceType.Absolute, new Vector(x, y));
		}

		/// <summary>
		/// Per the Description attributes, x and y are multiples of Width and Height from the
		/// upper-left corner; UpdateLocation leaves it unchanged.
		/// </summary>
		public static TransformationReference CreateRelative(Vector location)
		{
			return new TransformationReference(TransformationReferenceType.Relative, location);
		}
		public static TransformationReference CreateRelative(float x, float y)
		{
			return new TransformationReference(TransformationReferenceType.Relative, new Vector(x, y));
		}
		/// <summary>
		/// Location starts empty; for the fixed spots it is filled in only by UpdateLocation.
		/// </summary>
		private TransformationReference(TransformationReferenceType type)
		{
			this.type = type;
			this.location = Vector.Empty;
		}

		internal TransformationReference(TransformationReferenceType type, Vector location)
		{
			this.type = type;
			this.location = location;
		}


		[RefreshProperties(RefreshProperties.Repaint)]
		[Description("The type of transformation reference. Relative specifies a vector from the upper left corner of the Bounds, with coordinates interpreted as multiples of the Width and Height.")]
		public TransformationReferenceType Type
		{
			get { return type; }
			// Setting Type does not recompute Location; call UpdateLocation with the bounds
			// afterwards.
			set { type = value; }
		}
		[Description("Location of the reference point, computed automatically if Type is not Absolute or Relative. A Relative Location specifies a vector from the upper left corner of the Bounds, with coordinates interpreted as multiples of the Width and Height.")]
		public Vector Location
		{
			get { return location; }
			set { location = value; }
		}

		// Recomputes Location from the bounds for the corner/center types; Absolute and Relative keep theirs.
		internal void UpdateLocation(System.Drawing.RectangleF bounds)
		{
			// Both factors start at 0.5, the middle, and each switch overrides only one axis. For
			// example, CenterTop keeps x at 0.5 and sets y to 0.
			float x = 0.5f, y = 0.5f;
			switch (type)
			{
				case TransformationReferenceType.Absolute:
				case TransformationReferenceType.Relative:
					// Returning here keeps the stored Absolute or Relative location, because the
					// assignment at the end is never reached.
					return;
				case TransformationReferenceType.LeftTop:
				case TransformationReferenceType.LeftCenter:
				case TransformationReferenceType.LeftBottom:
					x = 0f;
					break;
				case TransformationReferenceType.RightTop:
				case TransformationReferenceType.RightCenter:
				case TransformationReferenceType.RightBottom:
					x = 1f;
					break;
			}
			switch (type)
			{
				case TransformationReferenceType.LeftTop:
				case TransformationReferenceType.CenterTop:
				case TransformationReferenceType.RightTop:
					y = 0f;
					break;
				case TransformationReferenceType.LeftBottom:
				case TransformationReferenceType.CenterBottom:
				case TransformationReferenceType.RightBottom:
					y = 1f;
					break;
			}
			// Example with bounds X=10, Y=20, Width=100, Height=50. RightBottom gives (110, 70)
			// and Center gives (60, 45).
			location = new Vector(bounds.X + bounds.Width * x, bounds.Y + bounds.Height * y);
		}

#region <<<<<IDescriptor implementation>>>>>
		[EditorBrowsable(EditorBrowsableState.Never)]
		TypeConverter ICustomTypeDescriptor.GetConverter()
		{
			return TypeDescriptor.GetConverter(structType);
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
		{
			return TypeDescriptor.GetEvents(structType, attributes);
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
		{
			return TypeDescriptor.GetEvents(structType);
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		string ICustomTypeDescriptor.GetComponentName()
		{
			return null;
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
		{
			// Returning this from a struct boxes a copy, so edits made through the returned owner
			// do not reach the original variable.
			return this;
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		AttributeCollection ICustomTypeDescriptor.GetAttributes()
		{
			return TypeDescriptor.GetAttributes(structType);
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
		{
			PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(structType, attributes);
			// For fixed spots only Type is listed, so a property grid cannot edit Location, which
			// UpdateLocation would overwrite. RefreshProperties.Repaint on Type makes the grid
			// redraw when this list changes.
			if (type != TransformationReferenceType.Absolute && type != TransformationReferenceType.Relative)
				return new PropertyDescriptorCollection(new PropertyDescriptor[] { properties["Type"] });
			else
				return properties;
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
		{
			// Passing null sends the call through the overload above, so the Type-only filtering
			// applies here too.
			return ((ICustomTypeDescriptor)this).GetProperties(null);
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		object ICustomTypeDescriptor.GetEditor(Type editorBaseType)
		{
			return TypeDescriptor.GetEditor(structType, editorBaseType);
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
		{
			return TypeDescriptor.GetDefaultProperty(structType);
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
		{
			return TypeDescriptor.GetDefaultEvent(structType);
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		string ICustomTypeDescriptor.GetClassName()
		{
			// Type.Name is the short name, without the namespace.
			return structType.Name;
		}
#endregion
		public override string ToString()
		{
			// Fixed spots print as the bare enum name, such as "LeftTop". Absolute and Relative
			// append the Location text after a space.
			string typeName = Type.ToString();
			if (Type != TransformationReferenceType.Absolute && Type != TransformationReferenceType.Relative)
				return typeName;
			else
				return typeName + " " + Location.ToString();
		}
		public override bool Equals(object obj)
		{ return obj is TransformationReference && this == (TransformationReference)obj; }
		/// <summary>
		/// Built from the same two fields that == compares, so equal values give equal hashes.
		/// </summary>
		public override int GetHashCode()
		{ return location.GetHashCode() ^ (byte)type; }
		public static bool operator ==(TransformationReference left, TransformationReference right)
		{
			// Location takes part in equality. A Center reference after UpdateLocation with
			// non-empty bounds therefore differs from Default, whose location is empty.
			return left.location == right.location && left.type == right.type;
		}
		public static bool operator !=(TransformationReference left, TransformationReference right)
		{ return !(left == right); }
	}
}

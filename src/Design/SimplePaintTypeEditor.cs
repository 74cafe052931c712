using System.Drawing;
using System.Drawing.Design;
using System.ComponentModel;
using System.Reflection;
using System.Collections;

namespace TorraNor.Drawing.Design
{
	public abstract class SimplePaintTypeEditor : UITypeEditor
	{
		public sealed override bool GetPaintValueSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public sealed override void PaintValue(PaintValueEventArgs pe)
		{
			object value = pe.Value;
			if (value == null || object.ReferenceEquals(value, this.NullValueSubstitute)) {
				// Work around the fact that underlying type doesn't call the defaults
				// provider for the repaint and there is no "hook" into the property setter
				// that is generic for designer host exit, undo, redo, etc.

				value = null;
				ITypeDescriptorContext context = pe.Context;
				object owner = context.Instance;
				ICollection ownerCollection = owner as ICollection;
				// With several objects selected, Instance is a collection; only its first item
				// supplies the default, and an empty one paints nothing.
				if (ownerCollection != null) {
					IEnumerator enumerator = ownerCollection.GetEnumerator();
					if (enumerator.MoveNext()) {
						owner = enumerator.Current;
					} else {
						owner = null;
					}
				}
				if (owner != null) {
					// A public property named "Default" plus the edited name, e.g. "Font" gives
					// "DefaultFont", supplies the value painted.
					PropertyInfo property = owner.GetType().GetProperty(
						"Default" + context.PropertyDescriptor.Name);
					if (property != null) {
						value = property.GetValue(owner, new object[0]);
					}
				}
			}
			// Missing defaults leave the box unpainted.
			if (value != null) {
				this.PaintValueCore(value, pe.Graphics, pe.Bounds);
			}
		}

		internal abstract object NullValueSubstitute
		{
			get;
		}

		internal abstract void PaintValueCore(object value, Graphics graphics, Rectangle bounds);
	}
}

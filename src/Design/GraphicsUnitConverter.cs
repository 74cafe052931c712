using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Resources;

using TorraNor.Drawing.Design;

namespace TorraNor.Drawing.Design
{
	public class GraphicsUnitConverter : EnumConverter
	{
		public GraphicsUnitConverter()
			: base(typeof(GraphicsUnit))
		{
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			// The filtered list is built on the first call and then reused for every later
			// context.
			if (Values == null)
			{
				ArrayList values = new ArrayList(base.GetStandardValues(context));
                // hide GraphicsUnit.World; application doesn't use it
				// (but it is known)
				values.Remove(GraphicsUnit.World);
				Values = new StandardValuesCollection(values);
			}
			return Values;
		}
	}
}

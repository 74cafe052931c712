/*
 * Turns a string property into a drop-down list of the style names defined in the Picture being
 * designed. With no context or no designer host, the list is empty. GetStandardValuesExclusive is
 * not overridden, so other text can still be typed.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Drawing2D;

using TorraNor.Drawing.Styles;

namespace TorraNor.Drawing.Design {
	public class StyleReferenceConverter : StringConverter {
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context) {
			return true;
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) {
			if (context == null)
				return new StandardValuesCollection(null);

			IDesignerHost host = context.GetService(typeof(IDesignerHost)) as IDesignerHost;
			if (host == null)
				return new StandardValuesCollection(null);

			// The designer's root component is the Picture whose style definitions give the names.
			Picture picture = host.RootComponent as Picture;
            // Names are listed in the same order as the style definitions.
            ArrayList names = new ArrayList(picture.StyleDefinitions.Count);
            foreach (Style style in picture.StyleDefinitions) {
                names.Add(style.Name);
            }
			return new StandardValuesCollection(names);
		}
	}
}

/*
 * Picks the shortest HatchBrushStyle constructor call that reproduces the properties set on a
 * style, so BrushStyleConverter can write it out as code.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel.Design.Serialization;
using System.Reflection;
using System.Windows.Forms;

namespace TorraNor.Drawing.Styles.Design {
	public class HatchBrushStyleConverter : BrushStyleConverter {
		internal override InstanceDescriptor ConvertToInstanceDescriptor(SubStyle value) {
			HatchBrushStyle style = (HatchBrushStyle)value;
			Type[] paramTypes = new Type[0];
			object[] paramValues = new object[0];

			// When the hatch style is unset, or the set properties match no branch below, both
			// arrays stay empty and the parameterless constructor is described. For example, a
			// hatch style plus a foreground color gives (HatchStyle, Color), and adding a
			// background color gives three arguments.
			if (style.HatchStyleIsSet) {
				if (!style.ForegroundColorIsSet &&
					!style.ForegroundOpacityIsSet &&
					!style.BackgroundColorIsSet &&
					!style.BackgroundOpacityIsSet) {
					paramTypes = new Type[]{typeof(HatchStyle)};
					paramValues = new object[]{style.HatchStyle};
				} else if (style.ForegroundColorIsSet) {
					if (!style.BackgroundColorIsSet && !style.BackgroundOpacityIsSet) {
						paramTypes = new Type[]{typeof(HatchStyle), typeof(Color)};
						paramValues = new object[]{style.HatchStyle, style.ForegroundColor};
					} else if (style.BackgroundColorIsSet) {
						paramTypes = new Type[]{typeof(HatchStyle), typeof(Color), typeof(Color)};
						paramValues = new object[] {
													   style.HatchStyle,
													   style.ForegroundColor,
													   style.BackgroundColor
												   };
					}
				}
			}
			ConstructorInfo constructor =
				typeof(HatchBrushStyle).GetConstructor(paramTypes);
			// The description is marked complete only when arguments were chosen. With no
			// arguments it is marked incomplete, so the style's other properties are left to
			// separate serialization.
			return new InstanceDescriptor(constructor, paramValues, paramTypes.Length > 0);
		}
	}
}

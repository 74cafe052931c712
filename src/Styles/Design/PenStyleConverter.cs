/*
 * Lets the designer convert a PenStyle, showing it as its pen type name and writing it as a
 * constructor call. The constructor is found by reflection from the argument list: none, the color
 * for solid pens, or the brush style otherwise. Whenever any other property is set, the descriptor
 * is marked incomplete so the serializer writes those properties as well.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel.Design.Serialization;
using System.Reflection;
using System.Windows.Forms;

namespace TorraNor.Drawing.Styles.Design {
	public class PenStyleConverter : SubStyleConverter {
		internal override string ConvertToStringCore (SubStyle value) {
			return ((PenStyle)value).PenType.ToString();
		}
		internal override InstanceDescriptor ConvertToInstanceDescriptor(SubStyle value) {
			PenStyle style = (PenStyle)value;
			object brush = null;
			if (style.BrushStyleIsSet) {
				if (style.PenType == PenType.SolidColor) {
					brush = style.Color;
				} else {
					brush = style.BrushStyle;
				}
			}
			Type[] paramTypes;
			object[] paramValues;

			if (brush == null) {
				paramValues = new object[0];
				paramTypes = new Type[0];
			} else {
				paramValues = new object[]{brush};
				// The constructor is found by the argument's runtime type, e.g. a Color selects a
				// PenStyle(Color) overload.
				paramTypes = new Type[]{brush.GetType()};
			}


			// Passed as the descriptor's completeness flag: true means the constructor call alone
			// rebuilds the style.
			bool isDefault = true;
			if (style.WidthIsSet ||
				style.TransformWidthIsSet ||
				style.AlignmentIsSet ||
				style.DashStyleIsSet ||
				style.DashPatternIsSet ||
				style.DashOffsetIsSet ||
				style.StartCapIsSet ||
				style.EndCapIsSet ||
				style.DashCapIsSet ||
				style.LineJoinIsSet ||
				style.CustomStartCapIsSet ||
				style.CustomEndCapIsSet
				)
				isDefault = false;
			
			ConstructorInfo constructor =
				typeof(PenStyle).GetConstructor(paramTypes);
			return new InstanceDescriptor(constructor, paramValues, isDefault);
		}
	}
}

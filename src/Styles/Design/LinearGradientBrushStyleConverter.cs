/*
 * Describes a LinearGradientBrushStyle as the shortest of three constructor calls that still
 * reproduces its bounds, bounds type and gradient type.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel.Design.Serialization;
using System.Reflection;
using System.Windows.Forms;

namespace TorraNor.Drawing.Styles.Design {
	public class LinearGradientBrushStyleConverter : BrushStyleConverter {
		internal override InstanceDescriptor ConvertToInstanceDescriptor(SubStyle value) {
			LinearGradientBrushStyle style = (LinearGradientBrushStyle)value;
			Type[] paramTypes;
			object[] paramValues;
			// Default bounds with a bounds type that needs no serializing require no geometry: a
			// TwoColor gradient uses the parameterless constructor, and any other gradient type
			// passes only its GradientType.
			if (style.Bounds == LinearGradientBrushStyle.DefaultBounds &&
				!style.ShouldSerializeBoundsType()) {
				if (style.GradientType == GradientType.TwoColor) {
					paramTypes = new Type[0];
					paramValues = new object[0];
				} else {
					paramTypes = new Type[]{typeof(GradientType)};
					paramValues = new object[]{style.GradientType};
				}
			} else {
				Type singleType = typeof(float);
				// Otherwise the rectangle is split into X, Y, Width and Height, followed by the
				// bounds type and gradient type, to match the six-argument constructor.
				paramTypes = 
					new Type[]{singleType,singleType,singleType,singleType,
								  typeof(BrushBoundsType), typeof(GradientType)};
				RectangleF bounds = style.Bounds;
				paramValues = new object[]{
											  bounds.X, bounds.Y, bounds.Width, bounds.Height,
											  style.BoundsType, style.GradientType};
			}
			ConstructorInfo constructor =
				typeof(LinearGradientBrushStyle).GetConstructor(paramTypes);
			// Passing false marks the description as incomplete, so properties the constructor
			// does not cover can still be serialized separately.
			return new InstanceDescriptor(constructor, paramValues, false);
		}
	}
}

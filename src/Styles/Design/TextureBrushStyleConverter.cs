/*
 * Describes for code serialization which TextureBrushStyle constructor re-creates a style. With an
 * Image set, it uses the constructor taking the image plus whichever of wrap mode and opacity are
 * set. Without an Image, it uses the parameterless one. Two parallel lists collect the argument
 * types, which pick the overload, and the values passed to it.
 */
using System;
using System.Collections;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;

namespace TorraNor.Drawing.Styles.Design {
	public class TextureBrushStyleConverter : BrushStyleConverter {
		internal override InstanceDescriptor ConvertToInstanceDescriptor(SubStyle value) {
			TextureBrushStyle style = (TextureBrushStyle)value;
			ArrayList paramTypes = new ArrayList();
			ArrayList paramValues = new ArrayList();
			// With no Image, the descriptor is complete only if the style's IsDefault is true.
			bool isComplete = style.IsDefault;

			if (style.ImageIsSet) {
				// TextureBrushStyle(Image[, WrapMode][, float]) sets everything.
				paramTypes.Add(typeof(Image));
				paramValues.Add(style.Image);
				if (style.WrapModeIsSet) {
					paramTypes.Add(typeof(WrapMode));
					paramValues.Add(style.WrapMode);
				}
				if (style.OpacityIsSet) {
					paramTypes.Add(typeof(float));
					paramValues.Add(style.Opacity);
				}
				isComplete = true;
			}
			// Without an Image, TextureBrushStyle() is used and the WrapMode and Opacity
			// that are set are serialized as properties.
			Type[] types = (Type[])paramTypes.ToArray(typeof(Type));
			// The collected types pick the overload: with Image and Opacity set but no WrapMode,
			// they are (Image, float).
			ConstructorInfo constructor =
				typeof(TextureBrushStyle).GetConstructor(types);
			return new InstanceDescriptor(constructor, paramValues.ToArray(), isComplete);
		}
	}
}

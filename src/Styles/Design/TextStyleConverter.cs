/*
 * Builds the TextStyle constructor descriptor from its brush alone. A set solid brush is passed as
 * the colour, any other set brush is passed as the brush object, and an unset brush selects the
 * parameterless constructor.
 */
using System;
using TorraNor.Drawing;
using System.ComponentModel.Design.Serialization;
using System.Reflection;

namespace TorraNor.Drawing.Styles.Design
{
	public class TextStyleConverter : SubStyleConverter
	{
		internal override InstanceDescriptor ConvertToInstanceDescriptor(SubStyle value)
		{
			TextStyle ts = (TextStyle)value;
			object arg = null;
			if (ts.BrushStyleIsSet)
			{
				if (ts.BrushStyle is SolidBrushStyle)
				{
					arg = ts.Color;
				}
				else
				{
					arg = ts.BrushStyle;
				}
			}
				
			object[] args;
			Type[] signature;

			if (arg==null)
			{
				args = new object[0];
				signature = new Type[0];
			}
			else
			{
				args = new object[] {arg};
				// The constructor is looked up by the argument's runtime type.
				signature = new Type[] {arg.GetType()};
			}
			bool isComplete = true;
			// Any size, alignment, face, non-regular font style, padding or rendering hint makes
			// the descriptor incomplete, so the serializer must also write those properties.
			if (ts.SizeIsSet || ts.AlignmentIsSet || ts.FaceNameIsSet || ts.FontStyle != System.Drawing.FontStyle.Regular ||
				ts.LeftPaddingIsSet || ts.TopPaddingIsSet || ts.RightPaddingIsSet || ts.BottomPaddingIsSet || ts.RenderingHintIsSet)
			{
				isComplete = false;
			}
			ConstructorInfo inf = typeof(TextStyle).GetConstructor(signature);
			return new InstanceDescriptor(inf,args,isComplete);
		}
	}
}

/*
 * Turns a SolidBrushStyle into an InstanceDescriptor for its constructor. It uses the Color
 * constructor when a colour was set and the float constructor, given Opacity, otherwise.
 */
using System;
using System.Drawing;
using System.ComponentModel.Design;
using TorraNor.Drawing;
using System.ComponentModel.Design.Serialization;
using System.Reflection;

namespace TorraNor.Drawing.Styles.Design
{
	public class SolidBrushStyleConverter : BrushStyleConverter
	{
		internal override InstanceDescriptor ConvertToInstanceDescriptor(SubStyle value)
		{	
			SolidBrushStyle style = (SolidBrushStyle)value;
			Type[] signature;
			object[] args;
			if (style.ColorIsSet)
			{
				signature = new Type[] {typeof(Color)};
				args = new object[] {style.Color};
			}
			else
			{
				signature = new Type[] {typeof(float)};
				args = new object[] {style.Opacity};
			}
			ConstructorInfo inf = typeof(SolidBrushStyle).GetConstructor(signature);
			return new InstanceDescriptor(inf,args);
		}
	}
}

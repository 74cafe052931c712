/*
 * Turns a RenderStyle into the two forms a designer needs: an InstanceDescriptor for generated
 * code and a readable summary string. Both read the style's three "IsSet" flags (smoothing mode,
 * pixel offset mode, compositing quality), so a value that was never set contributes nothing to
 * either output.
 */
using System;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Windows.Forms;

namespace TorraNor.Drawing.Styles.Design
{
	public class RenderStyleConverter : SubStyleConverter
	{
		internal override InstanceDescriptor ConvertToInstanceDescriptor(SubStyle value)
		{
			RenderStyle style = (RenderStyle) value;
			ConstructorInfo c;
			Type[] types;
			object[] args;
			bool argumentsAreValid = true;
			// A one-argument constructor is chosen only when exactly one of the three settings is
			// set. With none set, or with two or more set, the else branch is taken.
			if (style.SmoothingModeIsSet && !style.PixelOffsetModeIsSet && !style.CompositingQualityIsSet)
			{
				types = new Type[] {typeof(SmoothingMode)};
				args = new object[] {style.SmoothingMode};
			}
			else if (style.PixelOffsetModeIsSet && !style.SmoothingModeIsSet && !style.CompositingQualityIsSet)
			{
				types = new Type[] {typeof(PixelOffsetMode)};
				args = new object[] {style.PixelOffsetMode};
			}
			else if (style.CompositingQualityIsSet && !style.SmoothingModeIsSet && !style.PixelOffsetModeIsSet)
			{
				types = new Type[] {typeof(CompositingQuality)};
				args = new object[] {style.CompositingQuality};
			}
			else
			{
				types = new Type[] {};
				args = new object[] {};
				// The parameterless constructor is used here and the descriptor is marked
				// incomplete, so a serializer has to write the set properties separately.
				argumentsAreValid = false;
			}
			c = typeof(RenderStyle).GetConstructor(types);
			return new InstanceDescriptor(c, args, argumentsAreValid);
		}

		internal override string ConvertToStringCore(SubStyle value)
		{
			RenderStyle style = (RenderStyle) value;
			// s stays null when nothing is set. For example, with SmoothingMode AntiAlias and
			// CompositingQuality GammaCorrected set, the result is "SmoothingMode=AntiAlias,
			// CompositingQuality=GammaCorrected".
			string s = null;
			if (style.SmoothingModeIsSet)
			{
				s = "SmoothingMode=" + style.SmoothingMode.ToString();
			}
			if (style.PixelOffsetModeIsSet)
			{
				if (s != null)
				{
					s += ", ";
				}
				s += "PixelOffsetMode=" + style.PixelOffsetMode.ToString();
			}
			if (style.CompositingQualityIsSet)
			{
				if (s != null)
				{
					s += ", ";
				}
				s += "CompositingQuality=" + style.CompositingQuality.ToString();
			}
			return s;
		}
	}
}

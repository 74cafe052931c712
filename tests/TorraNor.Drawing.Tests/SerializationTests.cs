/*
 * Checks that the code the designer would generate for a drawing value rebuilds an equal value.
 * Written plays that code out: it asks the value's TypeConverter for an InstanceDescriptor,
 * rebuilds each argument the same way, and invokes the member. When the descriptor is not
 * complete, SetSerializedProperties copies the remaining serializable properties onto the new
 * object. Equal then compares the original with the copy: sub-styles through Equivalent, a Style
 * through its name and its four sub-styles. Values feeds the theory one value per case, and one
 * fact repeats the round trip over the properties of a shape placed in a Picture.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Linq;
using System.Reflection;
using Xunit;

using TorraNor.Drawing.Styles;

namespace TorraNor.Drawing.Tests
{
	/// <summary>
	/// The code Visual Studio writes into InitializeComponent for a value re-creates an equal value.
	/// That code is the InstanceDescriptor of the value's TypeConverter, its arguments written the same
	/// way; when the descriptor is not complete, the serializer then sets each property that should be
	/// serialized (adding the items of the content collections).
	/// </summary>
	public class SerializationTests
	{
		/// <summary>The value the generated code makes.</summary>
		static object Written(object value)
		{
			// A value whose converter cannot produce a descriptor is returned unchanged, which
			// also ends the recursion over constructor arguments.
			TypeConverter converter = TypeDescriptor.GetConverter(value);
			if (!converter.CanConvertTo(typeof(InstanceDescriptor)))
				return value;
			InstanceDescriptor descriptor = (InstanceDescriptor)converter.ConvertTo(value, typeof(InstanceDescriptor));
			MemberInfo member = descriptor.MemberInfo;
			Assert.True(member != null, value.GetType().Name + ": the descriptor names no member");
			// The member has to be reachable from outside its type: a public constructor, method
			// or field, or a property whose getter is public. GetGetMethod without arguments finds
			// only a public getter.
			bool callable = member is MethodBase ? ((MethodBase)member).IsPublic : member is FieldInfo ? ((FieldInfo)member).IsPublic : ((PropertyInfo)member).GetGetMethod() != null;
			Assert.True(callable && member.DeclaringType.IsPublic, value.GetType().Name + ": the generated code cannot call " + member);
			// Each non-null argument goes through Written again, so a nested style argument is
			// itself rebuilt from its own descriptor. Null arguments stay null.
			object[] arguments = descriptor.Arguments.Cast<object>().Select(a => a == null ? null : Written(a)).ToArray();
			// A fresh descriptor built from the rebuilt arguments is invoked, so the result is
			// made only from what the generated code would contain.
			object made = new InstanceDescriptor(member, arguments).Invoke();
			// An incomplete descriptor means the call alone does not carry the whole value, and
			// the property pass must finish it.
			if (!descriptor.IsComplete)
				SetSerializedProperties(value, made);
			return made;
		}

		/// <summary>
		/// Properties that are Hidden, or whose ShouldSerializeValue is false, are skipped. Content
		/// properties are filled through AddRange. Other writable properties get the Written form
		/// of their value, and read-only properties that are not content are left as they are.
		/// </summary>
		static void SetSerializedProperties(object value, object made)
		{
			foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(value))
			{
				DesignerSerializationVisibility visibility = property.SerializationVisibility;
				if (visibility == DesignerSerializationVisibility.Hidden || !property.ShouldSerializeValue(value))
					continue;
				if (visibility == DesignerSerializationVisibility.Content)
				{
					ICollection items = (ICollection)property.GetValue(value);
					// AddRange is expected to take one array parameter. Its element type decides
					// the array the items are copied into; for example, a collection whose
					// AddRange takes GradientColor[] and holds three stops gets a GradientColor
					// array of length 3.
					Type itemType = property.PropertyType.GetMethod("AddRange").GetParameters()[0].ParameterType;
					Array array = Array.CreateInstance(itemType.GetElementType(), items.Count);
					items.CopyTo(array, 0);
					// The array is added to the collection that made already holds, read through
					// the same property, so that collection must exist once construction is done.
					property.PropertyType.GetMethod("AddRange").Invoke(property.GetValue(made), new object[] { array });
				}
				else if (!property.IsReadOnly)
					property.SetValue(made, Written(property.GetValue(value)));
			}
		}

		/// <summary>Sub-styles are equal when Equivalent; a Style when its name and sub-styles are.</summary>
		static void Equal(object expected, object actual)
		{
			// A null original requires a null copy, and Assert.IsType demands the exact runtime
			// type, not a derived one.
			if (expected == null)
			{
				Assert.Null(actual);
				return;
			}
			Assert.IsType(expected.GetType(), actual);
			Style style = expected as Style;
			if (style != null)
			{
				Style other = (Style)actual;
				Assert.Equal(style.Name, other.Name);
				// The four sub-styles are compared pair by pair through this same method, so a
				// sub-style that is null in the original must also be null in the copy.
				SubStyle[] mine = { style.PenStyle, style.BrushStyle, style.TextStyle, style.RenderStyle };
				SubStyle[] theirs = { other.PenStyle, other.BrushStyle, other.TextStyle, other.RenderStyle };
				for (int i = 0; i < mine.Length; i++)
					Equal(mine[i], theirs[i]);
			}
			else if (expected is SubStyle)
				Assert.True((bool)expected.GetType().GetMethod("Equivalent", new[] { expected.GetType() }).Invoke(expected, new[] { actual }),
					expected.GetType().Name + " written is not equivalent to the original");
			else
				Assert.Equal(expected, actual);
		}

		[Fact]
		public void TheSerializedPropertiesOfAStyledElementAreWrittenAsCodeThatRecreatesThem()
		{
			// The shape gets a value in each of the six styled properties that the final assertion
			// requires to have been round-tripped.
			RectangleShape shape = new RectangleShape(new RectangleF(10, 20, 30, 40), new PenStyle(Color.Red, 3),
				new LinearGradientBrushStyle(new RectangleF(0, 0, 1, 1), BrushBoundsType.Relative, Color.White, Color.Blue, 45, true));
			shape.TextStyle = new TextStyle(Color.Green, 12);
			shape.RenderStyle = new RenderStyle(SmoothingMode.AntiAlias);
			shape.TransformationReference = TransformationReference.CreateAbsolute(5, 6);
			shape.Scaling = new Scaling(2, 0.5f);
			new Picture().Elements.Add(shape);
			List<string> written = new List<string>();
			foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(shape))
			{
				object value = property.GetValue(shape);
				// A property is round-tripped only if it holds a value, would be serialized, and
				// has a converter that can produce an InstanceDescriptor.
				if (value != null && property.ShouldSerializeValue(shape) && TypeDescriptor.GetConverter(value).CanConvertTo(typeof(InstanceDescriptor)))
				{
					Equal(value, Written(value));
					written.Add(property.Name);
				}
			}
			// xUnit's Subset takes the superset first, so this asserts that all six names were
			// written; other properties may appear in the list as well.
			Assert.Subset(new HashSet<string>(written), new HashSet<string> { "PenStyle", "BrushStyle", "TextStyle", "RenderStyle", "TransformationReference", "Scaling" });
		}

		/// <summary>
		/// Each case is wrapped as a one-element array for MemberData. The bitmap and the styled
		/// objects built here are shared, and dashed, blend, text and render appear again inside
		/// the "Full" Style.
		/// </summary>
		public static IEnumerable<object[]> Values()
		{
			Bitmap image = new Bitmap(2, 2);
			LinearGradientBrushStyle colors = new LinearGradientBrushStyle(new RectangleF(0, 0, 1, 1), BrushBoundsType.Relative, 90, false,
				new GradientColor(0, Color.Red), new GradientColor(0.5f, Color.Lime), new GradientColor(1, Color.Blue));
			LinearGradientBrushStyle blend = new LinearGradientBrushStyle(new RectangleF(1, 2, 30, 40), BrushBoundsType.Absolute, Color.Red, Color.Blue, 30, false,
				new BlendFactor(0, 0), new BlendFactor(0.3f, 0.8f), new BlendFactor(1, 1));
			blend.WrapMode = WrapMode.TileFlipXY;
			blend.GammaCorrection = true;
			LinearGradientBrushStyle faded = new LinearGradientBrushStyle(0.5f, 0.25f);
			faded.GradientType = GradientType.TwoColorBell;
			faded.Focus = 0.3f;
			TextureBrushStyle wrapped = new TextureBrushStyle();
			wrapped.WrapMode = WrapMode.Clamp;
			wrapped.Opacity = 0.5f;
			HatchBrushStyle fore = new HatchBrushStyle(HatchStyle.Cross);
			fore.ForegroundOpacity = 0.5f;
			HatchBrushStyle back = new HatchBrushStyle(HatchStyle.Cross, Color.Red);
			back.BackgroundOpacity = 0.25f;
			PenStyle dashed = new PenStyle(new HatchBrushStyle(HatchStyle.Cross, Color.Blue, Color.Yellow), 2);
			dashed.DashStyle = DashStyle.Custom;
			dashed.DashPattern = new float[] { 3, 1 };
			dashed.StartCap = LineCap.Round;
			dashed.LineJoin = LineJoin.Bevel;
			PenStyle scaled = new PenStyle();
			scaled.TransformWidth = true;
			TextStyle text = new TextStyle(Color.Blue, 14);
			text.FaceName = "Arial";
			text.Alignment = StringAlignment.Far;
			text.Bold = true;
			text.LeftPadding = 3;
			text.RenderingHint = TextRenderingHint.AntiAlias;
			TextStyle textured = new TextStyle(new TextureBrushStyle(image, WrapMode.TileFlipX));
			textured.Italic = true;
			RenderStyle render = new RenderStyle(SmoothingMode.AntiAlias);
			render.CompositingQuality = CompositingQuality.GammaCorrected;

			// The cases mix default constructors, each constructor overload, and objects changed
			// through setters afterwards. Those later settings come back equal only if the
			// descriptor or the property pass carries them.
			object[] values =
			{
				new SolidBrushStyle(), new SolidBrushStyle(Color.Red), new SolidBrushStyle(0.5f), new SolidBrushStyle(Color.Red, 0.5f),
				new HatchBrushStyle(), new HatchBrushStyle(HatchStyle.Cross), new HatchBrushStyle(HatchStyle.Cross, Color.Red, Color.Blue), fore, back,
				new LinearGradientBrushStyle(GradientType.TwoColor), new LinearGradientBrushStyle(GradientType.TwoColorBell), colors, blend, faded,
				new TextureBrushStyle(), new TextureBrushStyle(image, WrapMode.TileFlipY, 0.5f), wrapped,
				new PenStyle(), new PenStyle(Color.Red), new PenStyle(Color.Red, 4), dashed, scaled,
				new TextStyle(), new TextStyle(Color.Red), text, textured,
				new RenderStyle(), new RenderStyle(PixelOffsetMode.Half), render,
				new Style("Plain"), new Style("Full", dashed, blend, text, render), new Style("Some", null, new SolidBrushStyle(Color.Red), null, null),
				new GradientColor(0.25f, Color.FromArgb(128, Color.Red)),
				TransformationReference.LeftTop, TransformationReference.CreateAbsolute(3, 4), TransformationReference.CreateRelative(0.5f, 1),
				new FSize(2, 3), new Scaling(2, 0.5f),
			};
			return values.Select(v => new object[] { v });
		}

		[Fact]
		public void AGradientColorShownAsTextIsNotItsInstanceDescriptor()
		{
			// Conversion to string is a separate path from the InstanceDescriptor conversion that
			// Written uses, and it must yield text.
			Assert.IsType<string>(TypeDescriptor.GetConverter(typeof(GradientColor)).ConvertTo(new GradientColor(0.25f, Color.Red), typeof(string)));
		}

		[Theory]
		[MemberData(nameof(Values))]
		public void EachConverterWritesCodeThatRecreatesAnEqualValue(object value)
		{
			// Any failure message carries the type name that Written or Equal puts into it.
			Equal(value, Written(value));
		}
	}
}

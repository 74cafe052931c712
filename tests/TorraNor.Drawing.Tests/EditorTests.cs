/*
 * Drives the property-grid editors and type converters of shapes, styles and pictures the way a
 * PropertyGrid would. Each test wraps a component and a property name in a Grid, hands it one step
 * for each modal dialog it expects, calls Edit, and then checks the resulting values, the identity
 * of style objects and drawn colours. The steps are listed in the order their dialogs open: a step
 * that presses a button which opens a nested dialog is followed by the step for that dialog. Page
 * and Rows build steps for the brush dialog's tab pages and for the list dialogs. Converters are
 * also called directly with the Grid as their context.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Xunit;

using TorraNor.Drawing.Styles;
using TorraNor.Drawing.Styles.Design;
using TorraNor.Drawing.Styles.Design.BrushStyleEditing;

namespace TorraNor.Drawing.Tests
{
	/// <summary>
	/// The property grid's editors and converters, driven as the PropertyGrid drives them. Each
	/// dialog is shown modally; a step plays the user's part in it (sets its controls, presses OK).
	/// </summary>
	[Collection("Windows Forms")]
	public partial class EditorTests
	{
		[Fact]
		public void EditingAPropertyInItsDialogChangesTheElementAndItsDrawing()
		{
			RectangleShape shape = Box(new PenStyle(Color.Black, 1));
			// Both dialogs edit the same shape, so the later checks see the brush and pen edits
			// together.
			new Grid(shape, "BrushStyle", null, f => { Pick(Page(f, "solid"), "colorButton", Color.White); Ok(f); }).Edit();
			new Grid(shape, "PenStyle", null, f => { Pick(f, "colorButton", Color.Blue); Type(f, "widthBox", "9"); Ok(f); }).Edit();
			Assert.Equal(Color.Blue.ToArgb(), shape.PenStyle.Color.ToArgb());
			Assert.Equal(9f, shape.PenStyle.Width);
			Shows(PictureOf(shape), Color.Blue, 70, 22);
			Shows(shape.PictureParent, Color.White);
		}

		[Fact]
		public void EachShapeKeepsTheBrushItsDialogGaveIt()
		{
			RectangleShape a = Box(), b = Box();
			new Grid(a, "BrushStyle", null, f => { Pick(Page(f, "solid"), "colorButton", Color.Red); Ok(f); }).Edit();
			new Grid(b, "BrushStyle", null, f => Press(f, "cancelButton")).Edit();
			// Cancelling B's dialog must leave A's brush exactly as A's own dialog set it.
			Assert.False(a.BrushStyle.IsDefault, "cancelling B's dialog reset A's brush");
			new Grid(b, "BrushStyle", null, f => { Pick(Page(f, "solid"), "colorButton", Color.Blue); Ok(f); }).Edit();
			Is(Color.Red, ((SolidBrushStyle)a.BrushStyle).Color);
			Is(Color.Blue, ((SolidBrushStyle)b.BrushStyle).Color);
			// Each shape must own a distinct brush object, not a shared instance.
			Assert.NotSame(a.BrushStyle, b.BrushStyle);
		}

		[Theory]
		[InlineData("PenStyle")]
		[InlineData("TextStyle")]
		[InlineData("RenderStyle")]
		public void CancelKeepsTheOldStyleAndTheNextDialogStartsFromIt(string property)
		{
			RectangleShape shape = Box(new PenStyle(Color.Green, 2));
			shape.TextStyle = new TextStyle(Color.Green, 14);
			shape.RenderStyle = new RenderStyle(SmoothingMode.AntiAlias);
			object old = TypeDescriptor.GetProperties(shape)[property].GetValue(shape);
			// Resetting and then cancelling must hand back the very same object, so nothing of the
			// reset reaches the shape.
			Assert.Same(old, new Grid(shape, property, null, f => { Press(f, "resetButton"); Press(f, "cancelButton"); }).Edit());
			// OK with no change yields a new object, which must still be equivalent to the old
			// one; that shows the dialog opened with the old values.
			object again = new Grid(shape, property, null, Ok).Edit();
			Assert.NotSame(old, again);
			// Equivalent is looked up by reflection on the runtime type, with a parameter of that
			// same type, because one theory covers three style types.
			Assert.True((bool)old.GetType().GetMethod("Equivalent", new[] { old.GetType() }).Invoke(old, new[] { again }));
		}

		[Fact]
		public void PenDialogEditsTheDashPatternAndCustomCapInTheirOwnDialogs()
		{
			RectangleShape shape = Box(new PenStyle(Color.Black, 3));
			// The steps are, in order: the pen dialog, the dash-pattern list opened by
			// dashPatternButton, and the cap dialog opened by customEndCapButton.
			new Grid(shape, "PenStyle", null,
				f => { Choose(f, "dashStyleBox", DashStyle.Custom); Press(f, "dashPatternButton"); Choose(f, "endCapBox", LineCap.Custom); Press(f, "customEndCapButton"); Ok(f); },
				f =>
				{
					Press(f, "newButton");
					// The panel's controls are taken in reverse so that rows[0] is the first
					// pattern entry.
					Control[] rows = Get<Panel>(f, "panel").Controls.Cast<Control>().Reverse().ToArray();
					Type(rows[0], "dashBox", "3");
					Type(rows[1], "spaceBox", "2");
					Ok(f);
				},
				f => { Get<CheckBox>(f, "filledBox").Checked = false; Type(f, "widthBox", "6"); Ok(f); }).Edit();
			Assert.Equal(DashStyle.Custom, shape.PenStyle.DashStyle);
			// The first entry's dash is set to 3 and the second entry's space to 2, while the
			// untouched values stay 1, giving {3, 1, 1, 2}.
			Assert.Equal(new float[] { 3, 1, 1, 2 }, shape.PenStyle.DashPattern);
			ArrowCap cap = (ArrowCap)shape.PenStyle.CustomEndCap;
			Assert.Equal(6f, cap.Width);
			Assert.False(cap.Filled);
		}

		/// <summary>
		/// This step presses the pen or text dialog's brush button, which opens the brush dialog,
		/// and then presses OK. The following step drives the brush dialog.
		/// </summary>
		static readonly Action<Form> ViaBrushButton = f => { Press(f, "brushStyleEditButton"); Ok(f); };

		/// <summary>The control of the named page of the BrushStyleForm (selecting it), or of the open one.</summary>
		static Control Page(Form brushForm, string name = null)
		{
			TabControl tabs = Get<TabControl>(brushForm, "tabControl");
			// Without a name, the page already open is used, so later calls in the same step reach
			// the page chosen first.
			if (name != null)
				tabs.SelectedTab = Get<TabPage>(brushForm, name + "Page");
			// Each tab page holds its editor control as its first child.
			return tabs.SelectedTab.Controls[0];
		}

		[Fact]
		public void BrushDialogPagesMakeSolidHatchAndTextureBrushesAndClosingByTheWindowChangesNothing()
		{
			RectangleShape solid = Box(new PenStyle());
			new Grid(solid, "PenStyle", null, ViaBrushButton,
				f => { Pick(Page(f, "solid"), "colorButton", Color.Red); Get<OpacityControl>(Page(f), "opacityControl").Opacity = 0.5f; Ok(f); }).Edit();
			// An opacity of 0.5 gives an alpha of 128 (0.5 × 255 = 127.5, rounded up).
			Assert.Equal(Color.FromArgb(128, Color.Red).ToArgb(), solid.PenStyle.Color.ToArgb());

			RectangleShape hatch = Box(new PenStyle());
			new Grid(hatch, "PenStyle", null, ViaBrushButton,
				f => { Choose(Page(f, "hatch"), "hatchStyleBox", HatchStyle.Cross); Pick(Page(f), "foregroundColorButton", Color.Blue); Ok(f); }).Edit();
			HatchBrushStyle cross = (HatchBrushStyle)hatch.PenStyle.BrushStyle;
			Assert.Equal(HatchStyle.Cross, cross.HatchStyle);
			Assert.Equal(Color.Blue.ToArgb(), cross.ForegroundColor.ToArgb());
			// The first shape's pen is checked again to show that the hatch edit on a second shape
			// left it alone.
			Assert.Equal(Color.FromArgb(128, Color.Red).ToArgb(), solid.PenStyle.Color.ToArgb());
			hatch.TextStyle = new TextStyle(new HatchBrushStyle(HatchStyle.Cross));
			// Vertical is chosen but the window is closed rather than OK'd, so the Cross style
			// must survive on both the text and the pen brush.
			Action<Form> close = f => { Choose(Page(f), "hatchStyleBox", HatchStyle.Vertical); f.Close(); };
			new Grid(hatch, "TextStyle", null, ViaBrushButton, close).Edit();
			new Grid(hatch, "PenStyle", null, ViaBrushButton, close).Edit();
			Assert.Equal(HatchStyle.Cross, ((HatchBrushStyle)hatch.TextStyle.BrushStyle).HatchStyle);
			Assert.Equal(HatchStyle.Cross, ((HatchBrushStyle)hatch.PenStyle.BrushStyle).HatchStyle);

			// The texture dialog is opened on an existing 4×4 image; after OK the image must still
			// be set, with only the wrap mode changed.
			RectangleShape texture = Box(new PenStyle(new TextureBrushStyle(new Bitmap(4, 4))));
			new Grid(texture, "PenStyle", null, ViaBrushButton, f => { Choose(Page(f), "wrapModeBox", WrapMode.TileFlipXY); Ok(f); }).Edit();
			TextureBrushStyle tiles = (TextureBrushStyle)texture.PenStyle.BrushStyle;
			Assert.True(tiles.ImageIsSet);
			Assert.Equal(WrapMode.TileFlipXY, tiles.WrapMode);
		}

		/// <summary>A step in a list dialog: adds rows up to the values' count, sets them and presses OK.</summary>
		static Action<Form> Rows<TRow, TValue>(Action<TRow, TValue> set, params TValue[] values) where TRow : Control
		{
			return f =>
			{
				// Rows are added with newButton until there is one for each value; any rows that
				// already exist are reused.
				while (Get<Panel>(f, "panel").Controls.Count < values.Length)
					Press(f, "newButton");
				// Taken in reverse, as in the dash-pattern test, so that rows[i] receives
				// values[i].
				TRow[] rows = Get<Panel>(f, "panel").Controls.Cast<TRow>().Reverse().ToArray();
				for (int i = 0; i < values.Length; i++)
					set(rows[i], values[i]);
				Ok(f);
			};
		}

		[Fact]
		public void GradientPageEditsBlendFactorsAndGradientColorsInTheirListDialogs()
		{
			RectangleShape shape = Box(new PenStyle());
			new Grid(shape, "PenStyle", null, ViaBrushButton,
				f => { Pick(Page(f, "linearGradient"), "startColorButton", Color.Red); Press(Page(f), "blendFactorsButton"); Ok(f); },
				Rows<BlendFactorControl, BlendFactor>((row, b) => row.BlendFactor = b, new BlendFactor(0, 0), new BlendFactor(0.25f, 0.75f), new BlendFactor(1, 1))).Edit();
			LinearGradientBrushStyle gradient = (LinearGradientBrushStyle)shape.PenStyle.BrushStyle;
			Assert.Equal(Color.Red.ToArgb(), gradient.StartColor.ToArgb());
			// Invariant formatting keeps 0.25 written with a dot whatever the current culture is.
			Func<IEnumerable<string>> factors = () => ((LinearGradientBrushStyle)shape.PenStyle.BrushStyle).BlendFactors.Cast<BlendFactor>()
				.Select(b => FormattableString.Invariant($"{b.Position} {b.Value}"));
			Assert.Equal(new[] { "0 0", "0.25 0.75", "1 1" }, factors());
			// Reopening the blend-factor list and pressing OK unchanged must give back the same
			// three factors.
			new Grid(shape, "PenStyle", null, ViaBrushButton, f => { Press(Page(f), "blendFactorsButton"); Ok(f); }, Ok).Edit();
			Assert.Equal(new[] { "0 0", "0.25 0.75", "1 1" }, factors());

			new Grid(shape, "PenStyle", null, ViaBrushButton,
				f => { Choose(Page(f), "gradientTypeBox", GradientType.MultipleColor); Press(Page(f), "gradientColorsButton"); Ok(f); },
				Rows<GradientColorControl, GradientColor>((row, c) => row.GradientColor = c, new GradientColor(0, Color.Red), new GradientColor(1, Color.Lime))).Edit();
			gradient = (LinearGradientBrushStyle)shape.PenStyle.BrushStyle;
			Assert.Equal(GradientType.MultipleColor, gradient.GradientType);
			Assert.Equal(new[] { Color.Red.ToArgb(), Color.Lime.ToArgb() }, gradient.GradientColors.Cast<GradientColor>().Select(c => c.Color.ToArgb()));
		}

		[Fact]
		public void TextAndRenderDialogsSetWhatTheirControlsShow()
		{
			RectangleShape shape = Box();
			string face = null;
			new Grid(shape, "TextStyle", null, f =>
			{
				Get<ComboBox>(f, "faceNameBox").SelectedIndex = 1;
				// The face is read back from the box after selecting index 1, so the test does not
				// depend on which fonts are installed.
				face = Get<ComboBox>(f, "faceNameBox").Text;
				Type(f, "sizeBox", "20");
				Type(f, "leftPaddingBox", "4");
				Get<CheckBox>(f, "boldBox").Checked = true;
				Choose(f, "alignmentBox", StringAlignment.Far);
				Pick(f, "colorButton", Color.Red);
				Ok(f);
			}).Edit();
			TextStyle text = shape.TextStyle;
			Assert.Equal(new object[] { face, 20f, true, StringAlignment.Far, 4f, Color.Red.ToArgb() },
				new object[] { text.FaceName, text.Size, text.Bold, text.Alignment, text.LeftPadding, text.Color.ToArgb() });

			new Grid(shape, "RenderStyle", null, f => { Choose(f, "pixelOffsetModeBox", PixelOffsetMode.Half); Ok(f); }).Edit();
			Assert.Equal(PixelOffsetMode.Half, shape.RenderStyle.PixelOffsetMode);
			// Only the pixel offset mode was chosen, so smoothing and compositing must stay unset
			// rather than pick up values.
			Assert.False(shape.RenderStyle.SmoothingModeIsSet || shape.RenderStyle.CompositingQualityIsSet);
		}

		[Fact]
		public void AnEnumBoxSetToOfferNoDefaultIsWrittenSoByTheDesigner()
		{
			using (EnumComboBox box = new EnumComboBox())
			{
				box.ProvideDefault = false;
				// A true result means the designer writes ProvideDefault = false into the
				// generated code.
				Assert.True(TypeDescriptor.GetProperties(box)["ProvideDefault"].ShouldSerializeValue(box));
			}
		}

		[Fact]
		public void StyleReferenceOffersThePictureStylesAndTheirEditorEditsCopiesKeptOnlyOnOk()
		{
			Style fill = new Style("Fill", null, new SolidBrushStyle(Color.Red), null, null);
			RectangleShape shape = Box();
			Picture picture = PictureOf(shape, fill, new Style("Blue", null, new SolidBrushStyle(Color.Blue), null, null));
			Grid grid = new Grid(shape, "StyleReference", picture);
			TypeConverter names = grid.Property.Converter;
			// The StyleReference converter offers the names of the style definitions of the
			// Picture given to the Grid, in definition order.
			Assert.True(names.GetStandardValuesSupported(grid));
			Assert.Equal(new[] { "Fill", "Blue" }, names.GetStandardValues(grid).Cast<string>());
			// The name "Fill" is converted to a reference and set, after which the picture draws
			// in that style's red.
			grid.Property.SetValue(shape, names.ConvertFrom(grid, CultureInfo.CurrentCulture, "Fill"));
			Shows(picture, Color.Red);

			Action<Form> lime = f => ((Style)Get<PropertyGrid>(f, "itemDisplay").SelectedObject).BrushStyle = new SolidBrushStyle(Color.Lime);
			// doCancel must discard the edit: the same Style object stays under "Fill", still red.
			new Grid(picture, "StyleDefinitions", picture, f => { lime(f); Press(f, "doCancel"); }).Edit();
			Assert.Same(fill, picture.StyleDefinitions["Fill"]);
			Assert.Equal(Color.Red.ToArgb(), ((SolidBrushStyle)fill.BrushStyle).Color.ToArgb());
			// doClose keeps the edit; the picture's definition count stays at 2 and its drawing
			// turns lime.
			new Grid(picture, "StyleDefinitions", picture, f => { lime(f); Press(f, "doClose"); }).Edit();
			Assert.Equal(2, picture.StyleDefinitions.Count);
			Shows(picture, Color.Lime);
		}

		[Fact]
		public void ReferenceElementAndPageUnitConvertersOfferWhatTheGridShows()
		{
			RectangleShape shape = Box();
			Grid grid = new Grid(shape, "TransformationReference", null);
			TypeConverter reference = grid.Property.Converter;
			// The converter's sub-properties depend on the reference type: a relative reference
			// adds Location, while the shape's reference shows only Type.
			Func<TransformationReference, IEnumerable<string>> parts = r => reference.GetProperties(grid, r, null).Cast<PropertyDescriptor>().Select(p => p.Name);
			Assert.Equal(new[] { "Type" }, parts(shape.TransformationReference));
			Assert.Equal(new[] { "Type", "Location" }, parts(TransformationReference.CreateRelative(0.5f, 1)));
			// A null Location in the property table still builds an absolute reference, at the
			// point the expected value gives.
			Assert.Equal(TransformationReference.CreateAbsolute(70, 45),
				reference.CreateInstance(grid, new Hashtable { { "Type", TransformationReferenceType.Absolute }, { "Location", null } }));
			Assert.Equal(TransformationReference.RightBottom, reference.CreateInstance(grid, new Hashtable { { "Type", TransformationReferenceType.RightBottom } }));

			grid.Components.Add(shape, "Box");
			TypeConverter element = TypeDescriptor.GetConverter(shape);
			// Once the shape is registered under the name "Box" in the grid's Components, the
			// element converter maps that name to the shape and back, and lists the shape among
			// its standard values.
			Assert.Equal("Box", element.ConvertToString(grid, shape));
			Assert.Same(shape, element.ConvertFrom(grid, CultureInfo.CurrentCulture, "Box"));
			Assert.Contains(shape, element.GetStandardValues(grid).Cast<object>());

			ICollection units = TypeDescriptor.GetProperties(typeof(Picture))["PageUnit"].Converter.GetStandardValues();
			// World is not offered, matching Picture's refusal of that unit at run time.
			Assert.DoesNotContain(GraphicsUnit.World, units.Cast<object>());
			Assert.Contains(GraphicsUnit.Millimeter, units.Cast<object>());
		}

		[Theory]
		[InlineData(typeof(Scaling), "X", "Y")]
		[InlineData(typeof(FSize), "Width", "Height")]
		[InlineData(typeof(Vector), "X", "Y")]
		public void ScalingFSizeAndVectorReadTheTypedTextAndAreBuiltFromTheirParts(Type type, string first, string second)
		{
			TypeConverter converter = TypeDescriptor.GetConverter(type);
			CultureInfo culture = CultureInfo.InvariantCulture;
			// The parts go in as a Hashtable keyed by property name, with a first part of 2 and a
			// second part of 0.5.
			object value = converter.CreateInstance(null, new Hashtable { { first, 2f }, { second, 0.5f } });
			Assert.Equal(new[] { first, second }, converter.GetProperties(value).Cast<PropertyDescriptor>().Select(p => p.Name).Take(2));
			// Written with ", " between the parts.
			Assert.Equal("2, 0.5", converter.ConvertTo(null, culture, value, typeof(string)));
			// Surrounding spaces, and a missing space after the comma, are accepted when reading.
			Assert.Equal(value, converter.ConvertFrom(null, culture, " 2,0.5 "));
			// The InstanceDescriptor must rebuild an equal value, which is what designer
			// serialisation relies on.
			Assert.Equal(value, ((InstanceDescriptor)converter.ConvertTo(value, typeof(InstanceDescriptor))).Invoke());
			// Text with one part or three parts is rejected with ArgumentException.
			Assert.Throws<ArgumentException>(() => converter.ConvertFrom(null, culture, "2"));
			Assert.Throws<ArgumentException>(() => converter.ConvertFrom(null, culture, "1, 2, 3"));
		}

		[Fact]
		public void PointListEditorReplacesThePointsAndKeepsTheDialogOpenOnABadLine()
		{
			PolylineShape line = new PolylineShape(new[] { new Vector(0, 0), new Vector(10, 0) }, false);
			// Each line is "x<separator> y", using the current culture's list separator.
			string sep = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
			Grid grid = new Grid(line, "Points", null, f =>
			{
				Button ok = f.Controls.OfType<Button>().Single(b => b.Text == "OK");
				f.Controls.OfType<TextBox>().Single().Text = "1" + sep + " 2\r\nthree";
				ok.PerformClick();
				// A bad second line leaves DialogResult at None, so the dialog stays open, and a
				// label names the failing line.
				Assert.Equal(DialogResult.None, f.DialogResult);
				Assert.Contains("Line 2", f.Controls.OfType<Label>().Last().Text);
				// Blank lines, including the trailing one, are skipped, which gives three points.
				f.Controls.OfType<TextBox>().Single().Text = "1" + sep + " 2\r\n3" + sep + " 4\r\n\r\n5" + sep + " 6.5\r\n";
				ok.PerformClick();
			});
			// Edit must return the same Points collection, refilled in place, and count exactly
			// one change.
			Assert.Same(line.Points, grid.Edit());
			Assert.Equal(new[] { new Vector(1, 2), new Vector(3, 4), new Vector(5, 6.5f) }, Enumerable.Range(0, line.Points.Count).Select(i => line.Points[i]));
			Assert.Equal(1, grid.Changes);

			(grid = new Grid(line, "Points", null, f => { f.Controls.OfType<TextBox>().Single().Text = ""; f.CancelButton.PerformClick(); })).Edit();
			Assert.Equal(new[] { 3, 0 }, new[] { line.Points.Count, grid.Changes });
		}

		[Fact]
		public void StyleEditorsPaintASampleOfTheirValue()
		{
			Grid grid = new Grid(Box(), "PenStyle", null);
			Assert.True(new PenStyleEditor().GetPaintValueSupported(grid));
			Func<UITypeEditor, object, Bitmap> paint = (editor, value) =>
			{
				// Each sample is painted into a white 40×20 bitmap and checked at its centre (20,
				// 10).
				Bitmap bitmap = new Bitmap(40, 20);
				Graphics g = Graphics.FromImage(bitmap);
				g.Clear(Color.White);
				editor.PaintValue(new PaintValueEventArgs(grid, value, g, new Rectangle(0, 0, 40, 20)));
				g.Dispose();
				return bitmap;
			};
			Is(Color.Blue, paint(new PenStyleEditor(), new PenStyle(Color.Blue, 4)).GetPixel(20, 10));
			// With a null value the default pen is painted, so the centre must be dark.
			Assert.True(paint(new PenStyleEditor(), null).GetPixel(20, 10).GetBrightness() < 0.5f, "the default pen is black");
			Bitmap text = paint(new TextStyleEditor(), new TextStyle(Color.Red, 14));
			// The 800 indices cover all 40×20 pixels (column i % 40, row i / 40); at least one
			// must be reddish where the text was drawn.
			Assert.Contains(Enumerable.Range(0, 800).Select(i => text.GetPixel(i % 40, i / 40)), c => c.R > 200 && c.G < 80);
			Is(Color.Red, paint(new BrushStyleEditor(), new SolidBrushStyle(Color.Red)).GetPixel(20, 10));
			Is(SolidBrushStyle.DefaultColor, paint(new BrushStyleEditor(), null).GetPixel(20, 10));
			// reset colours paint the default white to black again
			LinearGradientBrushStyle gradient = new LinearGradientBrushStyle(new RectangleF(0, 0, 1, 1), BrushBoundsType.Relative, Color.Red, Color.Red, 0, true);
			gradient.ResetStartColor();
			gradient.ResetEndColor();
			Bitmap sample = paint(new BrushStyleEditor(), gradient);
			// Pixel 1 is near the start colour and pixel 38 near the end colour; the message shows
			// both colours if the check fails.
			Assert.True(sample.GetPixel(1, 10).G > 200 && sample.GetPixel(38, 10).GetBrightness() < 0.2f, "sample " + sample.GetPixel(1, 10) + " to " + sample.GetPixel(38, 10));
		}
	}
}

/*
 * Paints pictures of styled shapes on a Canvas in a real form, copies the screen pixels back, and
 * checks colours at chosen points or counts of matching pixels in areas. Shown owns the form and
 * its latest screenshot; after any change to a style, Grab must run again before pixels are read.
 * NewPicture, Filled, Line, Plain and Gradient build the test content, and Near compares colours
 * channel by channel within a tolerance. Other tests exercise Union, Equivalent, the naming rules
 * of StyleDefinitions, custom cap ownership and change notification without painting anything.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Windows.Forms;
using Xunit;

using TorraNor.Drawing;
using TorraNor.Drawing.Styles;

namespace TorraNor.Drawing.Tests
{
	public class StyleTests
	{
		/// <summary>
		/// The expected colour wherever no brush style reaches a filled shape. It also shows that
		/// setting this colour explicitly is not equivalent to leaving the colour unset.
		/// </summary>
		static readonly Color DefaultFill = SolidBrushStyle.DefaultColor;

		// Shows a Picture on a Canvas in a borderless form near the bottom right of the screen (clear of the
		// other test classes' forms) and reads back what the screen shows (DrawToBitmap misses a Canvas under Mono).
		sealed class Shown : IDisposable
		{
			readonly Form form = new Form();
			Bitmap shot;

			public Shown(Picture picture)
			{
				form.StartPosition = FormStartPosition.Manual;
				form.FormBorderStyle = FormBorderStyle.None;
				// The whole 200 by 200 client area has to lie on the screen, so the screen must
				// reach at least 1240 by 980 pixels; otherwise the copied pixels are not the
				// form's.
				form.Location = new Point(1040, 780);
				// The tests read pixels at picture coordinates, which relies on the 200 by 200
				// picture from NewPicture filling this 200 by 200 canvas at one pixel per unit.
				form.ClientSize = new Size(200, 200);
				Canvas canvas = new Canvas();
				canvas.Dock = DockStyle.Fill;
				canvas.BackColor = Color.White;
				canvas.Picture = picture;
				form.Controls.Add(canvas);
				form.Show();
				Grab();
			}

			// Lets the form paint and the Display timer redraw what changed, then takes a picture of the screen.
			public void Grab()
			{
				// Fifteen rounds of DoEvents with a 15 ms sleep give at least about 225 ms for
				// paint messages and timer ticks to run. With fewer rounds the copy can happen
				// before the redraw has finished.
				for (int i = 0; i < 15; i++)
				{
					Application.DoEvents();
					Thread.Sleep(15);
				}
				// Raising the form keeps other windows from covering the area that is copied from
				// the screen.
				form.BringToFront();
				// The previous screenshot is released before it is replaced, so only one bitmap is
				// held at a time.
				if (shot != null)
					shot.Dispose();
				shot = new Bitmap(200, 200);
				using (Graphics g = Graphics.FromImage(shot))
					g.CopyFromScreen(form.PointToScreen(Point.Empty), Point.Empty, shot.Size);
			}

			public Color this[int x, int y]
			{
				// Coordinates are relative to the client area and must stay within 0 to 199.
				// Bitmap.GetPixel throws for anything outside the bitmap.
				get { return shot.GetPixel(x, y); }
			}

			// Counts the pixels of an area that are near the colour.
			public int Count(Rectangle area, Color color)
			{
				int count = 0;
				// Every pixel of the area is tested with a tolerance of 24 per channel; for
				// example, Rectangle(75, 15, 40, 30) tests 1200 pixels.
				for (int x = area.Left; x < area.Right; x++)
					for (int y = area.Top; y < area.Bottom; y++)
						if (IsNear(color, shot.GetPixel(x, y), 24))
							count++;
				return count;
			}

			public void Dispose()
			{
				form.Dispose();
				form.BringToFront();
				if (shot != null)
					shot.Dispose();
			}
		}

		static bool IsNear(Color expected, Color actual, int tolerance)
		{
			// Only red, green and blue are compared, and alpha is ignored. For example, (133, 0,
			// 122) is near (128, 0, 128) with tolerance 12, since the largest difference is 6.
			return Math.Abs(expected.R - actual.R) <= tolerance && Math.Abs(expected.G - actual.G) <= tolerance
				&& Math.Abs(expected.B - actual.B) <= tolerance;
		}

		static void Near(Color expected, Color actual, int tolerance = 12)
		{
			Assert.True(IsNear(expected, actual, tolerance), "expected " + expected + ", was " + actual);
		}

		static Picture NewPicture(params Element[] elements)
		{
			Picture picture = new Picture();
			// The size matches the form's 200 by 200 client area, so the picture fills the canvas.
			picture.Size = new FSize(200, 200);
			foreach (Element element in elements)
				picture.Elements.Add(element);
			return picture;
		}

		static RectangleShape Filled(float x, float y, float width, float height, BrushStyle brush)
		{
			RectangleShape shape = new RectangleShape(new RectangleF(x, y, width, height), brush);
			// Fill paints only the interior, with no edge. The brush may be null so that a group
			// or a named style supplies it.
			shape.DrawAction = ShapeDrawAction.Fill;
			return shape;
		}

		static PolylineShape Line(PenStyle pen, params Vector[] points)
		{
			PolylineShape line = new PolylineShape(points, false);
			// Edge makes the line draw only its pen, which is then the only thing painted.
			line.DrawAction = ShapeDrawAction.Edge;
			line.PenStyle = pen;
			return line;
		}

		static Bitmap Plain(Color color)
		{
			// A single-colour tile makes a texture fill give that same colour at every pixel,
			// whatever the wrap mode.
			Bitmap bitmap = new Bitmap(4, 4);
			using (Graphics g = Graphics.FromImage(bitmap))
				g.Clear(color);
			return bitmap;
		}

		static LinearGradientBrushStyle Gradient(params GradientColor[] colors)
		{
			// The gradient bounds are relative and cover the whole shape.
			return new LinearGradientBrushStyle(new RectangleF(0, 0, 1, 1), BrushBoundsType.Relative, 0, true, colors);
		}

		[Fact]
		public void PictureFillsWithEachBrushKindAndEdgesWithThePen()
		{
			RectangleShape edged = new RectangleShape(new RectangleF(10, 110, 80, 60), new PenStyle(Color.Navy, 6));
			edged.DrawAction = ShapeDrawAction.Edge;
			RectangleShape text = new RectangleShape(new RectangleF(100, 110, 90, 60));
			text.DrawAction = ShapeDrawAction.Edge;
			text.Text = "MMM";
			text.TextStyle = new TextStyle(Color.Green, 24);
			Picture picture = NewPicture(
				Filled(10, 10, 50, 40, new SolidBrushStyle(Color.Red)),
				Filled(70, 10, 50, 40, new HatchBrushStyle(HatchStyle.LargeGrid, Color.Blue, Color.Yellow)),
				Filled(130, 10, 60, 40, new LinearGradientBrushStyle(new RectangleF(0, 0, 1, 1),
					BrushBoundsType.Relative, Color.Red, Color.Blue, LinearGradientMode.Horizontal)),
				Filled(10, 60, 60, 40, new LinearGradientBrushStyle(new RectangleF(0, 0, 1, 1), BrushBoundsType.Relative,
					Color.Red, Color.Blue, 0, true, new BlendFactor(0, 0), new BlendFactor(0.5f, 0), new BlendFactor(1, 1))),
				Filled(80, 60, 60, 40, Gradient(new GradientColor(0, Color.Red), new GradientColor(0.5f, Color.Lime),
					new GradientColor(1, Color.Blue))),
				Filled(150, 60, 40, 40, new TextureBrushStyle(Plain(Color.Magenta))),
				edged, text);
			using (Shown shown = new Shown(picture))
			{
				// (35,30) is the centre of the red rectangle that spans x 10 to 60 and y 10 to 50.
				Near(Color.Red, shown[35, 30]);
				Assert.True(shown.Count(new Rectangle(75, 15, 40, 30), Color.Blue) > 20);
				// The 40 by 30 area holds 1200 pixels; the yellow background must take over 300 of
				// them and the blue grid lines over 20.
				Assert.True(shown.Count(new Rectangle(75, 15, 40, 30), Color.Yellow) > 300);
				// x 132 lies near the start of the horizontal gradient across 130 to 190, and x
				// 187 near its end. The tolerance of 30 allows for the colour already having moved
				// a little at those points.
				Near(Color.Red, shown[132, 30], 30);
				Near(Color.Blue, shown[187, 30], 30);
				// the blend keeps the start colour up to the middle
				Near(Color.Red, shown[33, 80], 20);
				// x 110 is the middle of the shape spanning 80 to 140, where the middle stop is
				// Lime.
				Near(Color.Lime, shown[110, 80], 20);
				Near(Color.Magenta, shown[170, 80]);
				// The 6-wide edge is centred on x 10, covering about 7 to 13, so x 11 is navy. x
				// 50 is inside an edge-only shape, so it stays white.
				Near(Color.Navy, shown[11, 140]);
				Near(Color.White, shown[50, 140]);
				Assert.True(shown.Count(new Rectangle(100, 110, 90, 60), Color.Green) > 20);
			}
		}

		[Fact]
		public void GroupStylesReachChildrenThatSetNoneAndTheChildsOwnStyleWins()
		{
			Group group = new Group();
			group.BrushStyle = new SolidBrushStyle(Color.Green);
			group.RenderStyle = new RenderStyle(SmoothingMode.None);
			group.Elements.Add(Filled(10, 10, 40, 40, null));
			group.Elements.Add(Filled(60, 10, 40, 40, new SolidBrushStyle(Color.Blue)));
			// a child that sets only an opacity keeps the group's colour
			group.Elements.Add(Filled(110, 10, 40, 40, new SolidBrushStyle(0.5f)));
			EllipseShape crisp = new EllipseShape(new RectangleF(10, 60, 80, 80));
			crisp.DrawAction = ShapeDrawAction.Fill;
			group.Elements.Add(crisp);
			EllipseShape smooth = new EllipseShape(new RectangleF(110, 60, 80, 80), new SolidBrushStyle(Color.Green));
			smooth.DrawAction = ShapeDrawAction.Fill;
			using (Shown shown = new Shown(NewPicture(group, smooth)))
			{
				// The child with a null brush takes the group's green.
				Near(Color.Green, shown[30, 30]);
				Near(Color.Blue, shown[80, 30]);
				// Half-opaque green (0,128,0) over white gives (128,192,128): 0.5 × 0 + 0.5 × 255
				// ≈ 128 for red, and 0.5 × 128 + 0.5 × 255 ≈ 192 for green.
				Near(Color.FromArgb(128, 192, 128), shown[130, 30]);
				// the group's RenderStyle turns anti-aliasing off for its child: no blended edge pixels
				Rectangle crispArea = new Rectangle(10, 60, 80, 80), smoothArea = new Rectangle(110, 60, 80, 80);
				// Without anti-aliasing, every one of the 6400 pixels is either green or white.
				// The ellipse outside the group keeps blended edge pixels, so its sum falls short
				// of 6400.
				Assert.Equal(80 * 80, shown.Count(crispArea, Color.Green) + shown.Count(crispArea, Color.White));
				Assert.NotEqual(80 * 80, shown.Count(smoothArea, Color.Green) + shown.Count(smoothArea, Color.White));
			}
		}

		[Fact]
		public void NamedStylePaintsItsUsersAndFollowsRenameAndRemoval()
		{
			// user has no brush and takes Warm's. own keeps its blue brush over the referenced
			// one. missing names no definition and falls back to the default fill.
			RectangleShape user = Filled(10, 10, 40, 40, null);
			user.StyleReference = "Warm";
			RectangleShape own = Filled(60, 10, 40, 40, new SolidBrushStyle(Color.Blue));
			own.StyleReference = "Warm";
			RectangleShape missing = Filled(110, 10, 40, 40, null);
			missing.StyleReference = "Nowhere";
			Picture picture = NewPicture(user, own, missing);
			Style warm = new Style("Warm", null, new SolidBrushStyle(Color.Orange), null, null);
			picture.StyleDefinitions.Add(warm);
			// names stay unique; a Style added without one is given the next free "StyleN"
			Assert.Throws<ArgumentException>(() => picture.StyleDefinitions.Add(new Style("Warm")));
			Style other = new Style("Cold");
			picture.StyleDefinitions.Add(other);
			// Adding a duplicate name throws ArgumentException, while renaming into a name already
			// taken throws InvalidOperationException.
			Assert.Throws<InvalidOperationException>(() => other.Name = "Warm");
			picture.StyleDefinitions.Add(new Style("Style7"));
			Style unnamed = new Style();
			picture.StyleDefinitions.Add(unnamed);
			// With Style7 present, the unnamed style is expected to get Style8, not Style1.
			Assert.Equal("Style8", unnamed.Name);
			using (Shown shown = new Shown(picture))
			{
				Near(Color.Orange, shown[30, 30]);
				Near(Color.Blue, shown[80, 30]);
				Near(DefaultFill, shown[130, 30]);

				// The rename is followed by the referencing shape and by the collection's name
				// index.
				warm.Name = "Hot";
				Assert.Equal("Hot", user.StyleReference);
				Assert.Same(warm, picture.StyleDefinitions["Hot"]);
				warm.BrushStyle = new SolidBrushStyle(Color.Purple);
				// The brush change shows on screen only once Grab has let the canvas redraw.
				shown.Grab();
				Near(Color.Purple, shown[30, 30]);

				picture.StyleDefinitions.Remove(warm);
				shown.Grab();
				Near(DefaultFill, shown[30, 30]);
				// a Style of that name added later is found again
				picture.StyleDefinitions.Add(new Style("Hot", null, new SolidBrushStyle(Color.Lime), null, null));
				shown.Grab();
				Near(Color.Lime, shown[30, 30]);
			}
		}

		[Fact]
		public void BrushStyleUnionLetsTheChildWinAndMultipliesOpacity()
		{
			// The receiver is the child: its blue wins, and the opacities multiply, 0.5 × 0.5 =
			// 0.25.
			BrushStyle union = new SolidBrushStyle(Color.Blue, 0.5f).Union(new SolidBrushStyle(Color.Red, 0.5f));
			Assert.True(union.Equivalent(new SolidBrushStyle(Color.Blue, 0.25f)));
			// A child that sets only an opacity takes the parent's red.
			union = new SolidBrushStyle(0.5f).Union(new SolidBrushStyle(Color.Red));
			Assert.True(union.Equivalent(new SolidBrushStyle(Color.Red, 0.5f)));

			HatchBrushStyle hatch = new HatchBrushStyle(HatchStyle.Cross, Color.Blue, Color.Yellow);
			// An empty SolidBrushStyle child takes the parent hatch whole, even though it is of
			// another kind.
			Assert.True(new SolidBrushStyle().Union(hatch).Equivalent(hatch));
			HatchBrushStyle child = new HatchBrushStyle();
			child.ForegroundColor = Color.Red;
			// The child sets only its foreground, and the hatch style and background come from the
			// parent.
			Assert.True(child.Union(hatch).Equivalent(new HatchBrushStyle(HatchStyle.Cross, Color.Red, Color.Yellow)));
			// a child brush of another kind replaces the parent's
			Assert.True(hatch.Union(new SolidBrushStyle(Color.Red)).Equivalent(hatch));

			LinearGradientBrushStyle gradient = new LinearGradientBrushStyle(new RectangleF(0, 0, 1, 1),
				BrushBoundsType.Relative, Color.Red, Color.Blue, LinearGradientMode.Vertical);
			LinearGradientBrushStyle faded = (LinearGradientBrushStyle)new LinearGradientBrushStyle(0.5f, 0.5f).Union(gradient);
			// The mask drops the alpha byte, so only the start colour taken from the parent is
			// compared; opacity is checked on its own line.
			Assert.Equal(Color.Red.ToArgb() & 0xFFFFFF, faded.StartColor.ToArgb() & 0xFFFFFF);
			// The child's 0.5 opacity survives the union; the comparison is to two decimal places.
			Assert.Equal(0.5f, faded.Opacity, 2);
			Assert.Equal(gradient.Bounds, faded.Bounds);

			PenStyle pen = new PenStyle(Color.Red, 3);
			PenStyle thin = new PenStyle();
			thin.Width = 1;
			PenStyle both = thin.Union(pen);
			// The child's width of 1 wins over the parent's 3, while the colour comes from the
			// parent.
			Assert.Equal(1, both.Width);
			Assert.Equal(Color.Red.ToArgb(), both.Color.ToArgb());
		}

		[Fact]
		public void EquivalentComparesTheValuesThatAreSet()
		{
			// Color.Red and FromArgb(255,0,0) are unequal under Color.Equals, since one is a named
			// colour, yet they are equivalent.
			Assert.True(new SolidBrushStyle(Color.Red).Equivalent(new SolidBrushStyle(Color.FromArgb(255, 0, 0))));
			Assert.False(new SolidBrushStyle(Color.Red).Equivalent(new SolidBrushStyle(Color.Red, 0.5f)));
			// A colour left unset is not equivalent to the same default colour set explicitly.
			Assert.False(new SolidBrushStyle().Equivalent(new SolidBrushStyle(DefaultFill)));
			Assert.False(new SolidBrushStyle(Color.Red).Equivalent(new HatchBrushStyle(HatchStyle.Cross, Color.Red)));
			GradientColor[] stops = { new GradientColor(0, Color.Red), new GradientColor(1, Color.Blue) };
			Assert.True(Gradient(stops).Equivalent(Gradient(stops)));
			// Only the position of the second stop differs, 1 against 0.8.
			Assert.False(Gradient(stops).Equivalent(Gradient(stops[0], new GradientColor(0.8f, Color.Blue))));
		}

		[Fact]
		public void HalfOpaqueStylesBlendWithWhatIsBelow()
		{
			PenStyle pen = new PenStyle(Color.Black, 10);
			pen.Opacity = 0.5f;
			Picture picture = NewPicture(
				Filled(10, 10, 180, 40, new SolidBrushStyle(Color.Blue)),
				Filled(10, 10, 40, 40, new SolidBrushStyle(Color.Red, 0.5f)),
				Filled(60, 10, 40, 40, new TextureBrushStyle(Plain(Color.Red), 0.5f)),
				Filled(110, 10, 40, 40, new HatchBrushStyle(HatchStyle.Cross, Color.Red, Color.Red) { Opacity = 0.5f }),
				Filled(10, 60, 40, 40, new LinearGradientBrushStyle(new RectangleF(0, 0, 1, 1),
					BrushBoundsType.Relative, Color.Red, Color.Red, LinearGradientMode.Horizontal) { Opacity = 0.5f }),
				Line(pen, new Vector(60, 80), new Vector(150, 80)));
			using (Shown shown = new Shown(picture))
			{
				Color purple = Color.FromArgb(128, 0, 128);
				// Half-opaque red over blue gives (128,0,128) at both points.
				Near(purple, shown[30, 30]);
				Near(purple, shown[80, 30]);
				// (libgdiplus paints the hatch lines over the background, so count the background)
				Assert.True(shown.Count(new Rectangle(115, 15, 30, 30), purple) > 450);
				// Half-opaque red over white gives (255,128,128), and the half-opaque black pen
				// over white gives (128,128,128).
				Near(Color.FromArgb(255, 128, 128), shown[30, 80]);
				Near(Color.FromArgb(128, 128, 128), shown[100, 80]);
			}
		}

		[Fact]
		public void PenWidthDashCapsJoinsAndTransformWidthChangeTheStroke()
		{
			PenStyle dashed = new PenStyle(Color.Black, 4);
			dashed.DashStyle = DashStyle.Custom;
			dashed.DashPattern = new float[] { 3, 3 };
			PenStyle square = new PenStyle(Color.Black, 10);
			square.StartCap = LineCap.Square;
			PenStyle arrow = new PenStyle(Color.Black, 2);
			arrow.EndCap = LineCap.Custom;
			arrow.CustomEndCap = new ArrowCap(4, 4);
			PenStyle miter = new PenStyle(Color.Black, 10);
			miter.LineJoin = LineJoin.Miter;
			PenStyle bevel = new PenStyle(Color.Black, 10);
			bevel.LineJoin = LineJoin.Bevel;
			// a pen of TransformWidth grows with the shape's Scaling, others keep their width on the screen
			RectangleShape kept = new RectangleShape(new RectangleF(30, 105, 40, 10), new PenStyle(Color.Black, 2));
			RectangleShape scaled = new RectangleShape(new RectangleF(120, 105, 40, 10), new PenStyle(Color.Black, 2));
			scaled.PenStyle.TransformWidth = true;
			foreach (RectangleShape shape in new RectangleShape[] { kept, scaled })
			{
				shape.DrawAction = ShapeDrawAction.Edge;
				shape.Scaling = new Scaling(2f);
			}
			Picture picture = NewPicture(kept, scaled,
				Line(new PenStyle(Color.Black, 1), new Vector(20, 10), new Vector(180, 10)),
				Line(new PenStyle(Color.Black, 10), new Vector(20, 28), new Vector(180, 28)),
				Line(dashed, new Vector(20, 46), new Vector(180, 46)),
				Line(square, new Vector(40, 64), new Vector(180, 64)),
				Line(arrow, new Vector(20, 82), new Vector(160, 82)),
				Line(miter, new Vector(20, 190), new Vector(60, 150), new Vector(100, 190)),
				Line(bevel, new Vector(100, 190), new Vector(140, 150), new Vector(180, 190)));
			using (Shown shown = new Shown(picture))
			{
				Near(Color.White, shown[100, 13]);
				// The 10-wide line on y 28 covers about 23 to 33, so y 31 is black. The 1-wide
				// line on y 10 leaves y 13 white.
				Near(Color.Black, shown[100, 31]);
				// x 17 lies 3 pixels left of where the 10-wide line starts, with no start cap set.
				Near(Color.White, shown[17, 28]);
				// GDI+ scales dash lengths by the pen width, so the 3,3 pattern of a 4-wide pen is
				// 12 on and 12 off. About half of the 140 pixels are white, hence the range 40 to
				// 100.
				Assert.InRange(shown.Count(new Rectangle(30, 46, 140, 1), Color.White), 40, 100);
				// A square cap extends half the width, 5, before the start at x 40, so x 37 is
				// black.
				Near(Color.Black, shown[37, 64]);
				// The arrowhead is scaled by the pen width 2, so it reaches y 84 near the end at x
				// 160. Along the plain 2-wide line at x 100, y 84 stays white.
				Near(Color.Black, shown[155, 84]);
				Near(Color.White, shown[100, 84]);
				// Points just above the two rectangles tell the 2-pixel stroke of kept apart from
				// the stroke of scaled, which has grown with its Scaling of 2.
				Near(Color.White, shown[50, 102]);
				Near(Color.Black, shown[140, 101]);
				// The miter join reaches past the apex at (60,150) to y 144, while the bevel join
				// cuts its corner short of y 144.
				Near(Color.Black, shown[60, 144]);
				Near(Color.White, shown[140, 144]);
			}
		}

		[Fact]
		public void ACapThatBelongsToAnotherPenIsCopied()
		{
			ArrowCap cap = new ArrowCap(4, 4);
			PenStyle first = new PenStyle(Color.Black, 2);
			first.EndCap = LineCap.Custom;
			first.CustomEndCap = cap;
			PenStyle second = new PenStyle(Color.Black, 2);
			second.EndCap = LineCap.Custom;
			second.CustomEndCap = cap;
			Assert.Same(cap, first.CustomEndCap);
			Assert.Same(first, cap.Parent);
			// cap already belongs to first, so second receives a copy parented to second. Widening
			// that copy leaves the original at 4 and makes the two pens differ.
			Assert.NotSame(cap, second.CustomEndCap);
			Assert.Same(second, second.CustomEndCap.Parent);
			((ArrowCap)second.CustomEndCap).Width = 9;
			Assert.Equal(4, cap.Width);
			Assert.True(first.CustomEndCapIsSet && !first.Equivalent(second));
		}

		[Fact]
		public void ChangingAStyleAfterItIsShownRedrawsTheShape()
		{
			SolidBrushStyle solid = new SolidBrushStyle(Color.Red);
			PenStyle pen = new PenStyle(Color.Black, 2);
			RectangleShape edged = new RectangleShape(new RectangleF(60, 10, 40, 40), pen);
			edged.DrawAction = ShapeDrawAction.Edge;
			HatchBrushStyle hatch = new HatchBrushStyle(HatchStyle.Cross, Color.Blue, Color.Blue);
			LinearGradientBrushStyle gradient = Gradient(new GradientColor(0, Color.Red), new GradientColor(1, Color.Red));
			TextureBrushStyle texture = new TextureBrushStyle(Plain(Color.Red));
			Group group = new Group();
			group.BrushStyle = new SolidBrushStyle(Color.Red);
			group.Elements.Add(Filled(110, 110, 40, 40, null));
			ArrowCap cap = new ArrowCap(2, 4);
			PenStyle arrow = new PenStyle(Color.Black, 3);
			arrow.EndCap = LineCap.Custom;
			arrow.CustomEndCap = cap;
			Picture picture = NewPicture(Filled(10, 10, 40, 40, solid), edged, Filled(110, 10, 40, 40, hatch),
				Filled(10, 60, 40, 40, gradient), Filled(60, 60, 40, 40, texture), group,
				Line(arrow, new Vector(10, 180), new Vector(90, 180)));
			using (Shown shown = new Shown(picture))
			{
				// Before the changes, the 2-wide edge at x 60 leaves x 66 white, and the small
				// arrowhead leaves (81,184) white; after the pen widens to 16 and the cap to 6,
				// both points turn black.
				Near(Color.White, shown[66, 30]);
				Near(Color.White, shown[81, 184]);
				solid.Color = Color.Blue;
				pen.Width = 16;
				hatch.BackgroundColor = Color.Yellow;
				gradient.GradientColors.Clear();
				gradient.GradientColors.AddRange(new GradientColor[] { new GradientColor(0, Color.Lime), new GradientColor(1, Color.Lime) });
				texture.Opacity = 0.5f;
				((SolidBrushStyle)group.BrushStyle).Color = Color.Blue;
				cap.Width = 6;
				shown.Grab();
				Near(Color.Blue, shown[30, 30]);
				Near(Color.Black, shown[66, 30]);
				Assert.True(shown.Count(new Rectangle(115, 15, 30, 30), Color.Yellow) > 300);
				Near(Color.Lime, shown[30, 80]);
				// Half-opaque red texture over white gives (255,128,128).
				Near(Color.FromArgb(255, 128, 128), shown[80, 80]);
				// Changing the group's brush in place reaches the child that has no brush of its
				// own.
				Near(Color.Blue, shown[130, 130]);
				Near(Color.Black, shown[81, 184]);
			}

			// a face name reset tells the owner, so the text is drawn again
			TextStyle text = new TextStyle() { FaceName = "Serif" };
			Owner owner = new Owner();
			text.Parent = owner;
			text.ResetFaceName();
			// A single reset reports exactly one change to the owner.
			Assert.Equal(1, owner.Changes);
		}

		/// <summary>
		/// Counts ChildChanged calls so a test can see whether a sub-style reported a change;
		/// ReleaseChild does nothing.
		/// </summary>
		sealed class Owner : ISubStyleParent
		{
			public int Changes;
			public void ChildChanged(SubStyle child, ChangeType type) { Changes++; }
			public void ReleaseChild(SubStyle child) { }
		}
	}
}

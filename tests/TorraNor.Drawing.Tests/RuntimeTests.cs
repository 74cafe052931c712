/*
 * Exercises the drawing runtime end to end. Each test adds Elements to a Picture and shows it
 * through Host, a Form holding a TestCanvas at a fixed screen position. It then lets the message
 * loop run and checks pixels copied from the screen, coordinate conversions, hit tests or raised
 * events. Host.Shot must run before Is, Count or IsAsDrawnAfresh, because those read the bitmap it
 * captured. Update tests change a shown element and compare what the partial repaint left against
 * expected colours, or against a fresh Host drawing a copy of the picture. Mouse input comes from
 * calling the Canvas's protected handlers, and idle processing is triggered with
 * Application.RaiseIdle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Xunit;

using TorraNor.Drawing;
using TorraNor.Drawing.Styles;

// Display's update timer is one for the process and ticks on the thread that started it (as in a program,
// where one thread runs all the forms), so test classes that show Pictures must not run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorraNor.Drawing.Tests
{
	/// <summary>
	/// The runtime driven as a program drives it: a Picture on a Canvas in a shown Form (Xvfb),
	/// checked by the pixels on the screen and by the events raised.
	/// </summary>
	public class RuntimeTests
	{
		// A Canvas fed with mouse input (Mono under Xvfb has no real mouse).
		sealed class TestCanvas : Canvas
		{
			/// <summary>
			/// These methods call the protected handlers directly, so the Canvas reacts as if the
			/// input had come through the message loop.
			/// </summary>
			public void MoveTo(int x, int y) { OnMouseMove(Args(x, y)); }
			public void Down(int x, int y) { OnMouseDown(Args(x, y)); }
			public void Up(int x, int y) { OnMouseUp(Args(x, y)); }
			public void ClickHere() { OnClick(EventArgs.Empty); }
			/// <summary>
			/// Every event uses the left button with one click and no wheel delta.
			/// </summary>
			static MouseEventArgs Args(int x, int y) { return new MouseEventArgs(MouseButtons.Left, 1, x, y, 0); }
		}

		// A Form at a fixed place of the screen showing a Picture on a TestCanvas; checks what the screen shows.
		sealed class Host : IDisposable
		{
			public readonly Form Form = new Form();
			public readonly TestCanvas Canvas = new TestCanvas();
			/// <summary>
			/// Begins as a 1×1 bitmap so that Shot can always dispose the previous bitmap before
			/// capturing a new one.
			/// </summary>
			private Bitmap shot = new Bitmap(1, 1);

			public Host(Picture picture, int width = 300, int height = 150)
			{
				// A manual, fixed screen position lets Shot copy a known area of the screen.
				Form.StartPosition = FormStartPosition.Manual;
				Form.Location = new Point(640, 480);
				Form.ClientSize = new Size(width, height);
				Canvas.Dock = DockStyle.Fill;
				Canvas.Picture = picture;
				Form.Controls.Add(Canvas);
				Form.Show();
				Pump();
			}

			// Lets the Form paint and the Display's timer tick.
			public void Pump()
			{
				// Eight rounds of DoEvents with a 15 ms sleep give roughly 120 ms for painting and
				// timer ticks.
				for (int i = 0; i < 8; i++)
				{
					Application.DoEvents();
					Thread.Sleep(15);
				}
			}

			// Takes what the screen shows of the Canvas, once pending updates are done.
			public void Shot()
			{
				Pump();
				// IsAsDrawnAfresh opens a second Host at the same screen spot, so each Shot brings
				// its own form to the front before copying.
				Form.BringToFront();
				shot.Dispose();
				// The bitmap is the size of the canvas client area; coordinates passed to Is and
				// Count are canvas coordinates.
				shot = new Bitmap(Canvas.ClientSize.Width, Canvas.ClientSize.Height);
				using (Graphics g = Graphics.FromImage(shot))
					g.CopyFromScreen(Canvas.PointToScreen(Point.Empty), Point.Empty, Canvas.ClientSize);
			}

			// Checks the colour of the last shot at each (x, y) pair.
			public void Is(Color expected, params int[] xy)
			{
				for (int i = 0; i < xy.Length; i += 2)
				{
					// The arguments are read in x, y pairs, so an odd count would index past the
					// end.
					Color actual = shot.GetPixel(xy[i], xy[i + 1]);
					Assert.True(expected.ToArgb() == actual.ToArgb(), "at " + xy[i] + "," + xy[i + 1] + " expected " + expected + ", was " + actual);
				}
			}

			// Checks that the last shot is what a fresh Canvas shows of a copy of the picture.
			public void IsAsDrawnAfresh()
			{
				// The copy is drawn by a new Canvas of the same client size, so any pixel left
				// over from an incremental update shows up as a difference.
				using (Host fresh = new Host(new Picture(Canvas.Picture), Form.ClientSize.Width, Form.ClientSize.Height))
				{
					fresh.Shot();
					for (int x = 0; x < shot.Width; x++)
						for (int y = 0; y < shot.Height; y++)
							Assert.True(shot.GetPixel(x, y) == fresh.shot.GetPixel(x, y), "at " + x + "," + y + " the update left " + shot.GetPixel(x, y));
				}
			}

			public int Count(Color color, Rectangle r)
			{
				// Counts the pixels in r whose ARGB exactly matches color.
				int count = 0;
				for (int x = r.Left; x < r.Right; x++)
					for (int y = r.Top; y < r.Bottom; y++)
						count += (shot.GetPixel(x, y).ToArgb() == color.ToArgb()) ? 1 : 0;
				return count;
			}

			public void Dispose()
			{
				Form.Dispose();
				shot.Dispose();
			}
		}

		static void Near(RectangleF expected, RectangleF actual)
		{
			// Near passes when the summed absolute differences of the four fields are under 0.01.
			Assert.True(Math.Abs(expected.X - actual.X) + Math.Abs(expected.Y - actual.Y) + Math.Abs(expected.Width - actual.Width) +
				Math.Abs(expected.Height - actual.Height) < 0.01, "expected " + expected + ", was " + actual);
		}

		static void Near(Vector expected, Vector actual)
		{
			Assert.True((expected - actual).Length < 0.01, "expected " + expected + ", was " + actual);
		}

		static RectangleShape Filled(float x, float y, float w, float h, Color color)
		{
			return new RectangleShape(new RectangleF(x, y, w, h), new SolidBrushStyle(color));
		}

		static Vector[] Points(params float[] xy)
		{
			// Integer division drops an odd trailing value.
			Vector[] points = new Vector[xy.Length / 2];
			for (int i = 0; i < points.Length; i++)
				points[i] = new Vector(xy[2 * i], xy[2 * i + 1]);
			return points;
		}

		static Picture PictureOf(params Element[] elements)
		{
			Picture picture = new Picture();
			foreach (Element e in elements)
				picture.Elements.Add(e);
			return picture;
		}

		// Draw

		[Fact]
		public void EachShapeKindIsDrawnWhereItsGeometryIs()
		{
			// The shapes sit in 50-pixel columns across two rows, with the labelled rectangle
			// below them, so each probe point belongs to only one shape.
			RectangleShape plain = Filled(10, 10, 40, 30, Color.Red);
			// DrawAction: plain is filled only, rounded edged and filled, ellipse edged only
			RectangleShape rounded = new RectangleShape(new RectangleF(60, 10, 40, 30), new PenStyle(Color.Navy, 6), new SolidBrushStyle(Color.Green))
				{ Rounded = true, CornerRadius = 15 };
			EllipseShape ellipse = new EllipseShape(new RectangleF(110, 10, 40, 30), new PenStyle(Color.Blue, 6), new SolidBrushStyle(Color.Yellow))
				{ DrawAction = ShapeDrawAction.Edge };
			PieShape pie = new PieShape(new RectangleF(160, 10, 40, 40), 0, 90) { BrushStyle = new SolidBrushStyle(Color.Orange) };
			ArcShape arc = new ArcShape(new RectangleF(210, 10, 40, 40), 180, 180) { PenStyle = new PenStyle(Color.Purple, 6) };
			PolylineShape polygon = new PolylineShape(Points(10, 60, 50, 60, 10, 100), true) { BrushStyle = new SolidBrushStyle(Color.Khaki) };
			PolylineShape polyline = new PolylineShape(Points(60, 60, 100, 60, 100, 100), false)
				{ PenStyle = new PenStyle(Color.Navy, 6), DrawAction = ShapeDrawAction.Edge };
			SplineShape closedSpline = new SplineShape(Points(110, 60, 150, 60, 150, 100, 110, 100), true)
				{ BrushStyle = new SolidBrushStyle(Color.Pink) };
			SplineShape spline = new SplineShape(Points(160, 80, 200, 80), false)
				{ PenStyle = new PenStyle(Color.Maroon, 6), DrawAction = ShapeDrawAction.Edge };
			Group group = new Group() { BrushStyle = new SolidBrushStyle(Color.SeaGreen) };
			group.Elements.Add(new EllipseShape(new RectangleF(210, 60, 20, 20)));
			group.Elements.Add(new RectangleShape(new RectangleF(230, 80, 20, 20)));
			RectangleShape labelled = new RectangleShape(new RectangleF(10, 110, 100, 35))
				{ DrawAction = ShapeDrawAction.Edge, Text = "HHHH", TextStyle = new TextStyle(Color.Blue, 20) };

			using (Host host = new Host(PictureOf(plain, rounded, ellipse, pie, arc, polygon, polyline,
				closedSpline, spline, group, labelled)))
			{
				host.Shot();
				// outside each shape, or where its kind leaves a gap (rounded corner, pie's missing part, open arc...)
				host.Is(Color.White, 5, 5, 59, 9, 130, 25, 112, 12, 170, 20, 230, 30, 40, 90, 70, 90, 180, 70, 240, 65);
				host.Is(Color.Red, 30, 25, 11, 11, 10, 25);
				host.Is(Color.Navy, 80, 10);
				host.Is(Color.Green, 80, 25);
				host.Is(Color.Blue, 130, 10);
				host.Is(Color.Orange, 190, 40);
				host.Is(Color.Purple, 230, 10);
				host.Is(Color.Khaki, 20, 70);
				host.Is(Color.Navy, 80, 60);
				host.Is(Color.Pink, 130, 80);
				host.Is(Color.Maroon, 180, 80);
				host.Is(Color.SeaGreen, 220, 70, 240, 90);
				// Blue text pixels are counted inside the labelled box; more than 40 shows that
				// the text was drawn.
				int text = host.Count(Color.Blue, new Rectangle(15, 115, 90, 25));
				Assert.True(text > 40, "text pixels: " + text);
			}
			// A value outside the enum is rejected when set.
			Assert.Throws<System.ComponentModel.InvalidEnumArgumentException>(() => plain.DrawAction = (ShapeDrawAction)99);
		}

		[Fact]
		public void ElementListsKeepTheirOwnItemsAndReportWhatTheyRemove()
		{
			RectangleShape a = Filled(0, 0, 10, 10, Color.Red);
			EllipseShape b = new EllipseShape(new RectangleF(0, 0, 10, 10));
			RectangleShape[] added = { a };
			Group group = new Group();
			group.Elements.AddRange(added);
			Assert.True(group.Elements.Remove(a));
			// Removing the element from the group must not alter the array it was added from.
			Assert.Same(a, added[0]);
			group.Elements.Add(b);
			Assert.Same(b, Assert.Single(group.Elements));

			// a collection of no Composite holds elements of no parent
			ElementCollection loose = new ElementCollection();
			loose.Add(a);
			loose.AddRange(new Element[] { b });
			Assert.Equal(new Element[] { a, b }, loose.Cast<Element>());
			Assert.True(loose.Remove(a));
			// A second Remove of the same element returns false.
			Assert.False(loose.Remove(a));
		}

		// Geometry and transformations

		[Fact]
		public void RotatedShapeIsDrawnWhereItsTransformedBoundsSay()
		{
			RectangleShape bar = Filled(40, 60, 100, 20, Color.Blue);
			// The rotation turns the bar about its centre (90, 70), standing it upright.
			bar.Rotation = 90;
			using (Host host = new Host(PictureOf(bar)))
			{
				host.Shot();
				host.Is(Color.Blue, 90, 30);
				host.Is(Color.White, 50, 70);
				// The 100×20 bar becomes 20×100 around the same centre: (80, 20, 20, 100).
				Near(new RectangleF(80, 20, 20, 100), bar.TransformedBounds);
				// The left-top corner is (−50, −10) from the centre; turned clockwise it is (10,
				// −50), which puts it at (100, 20).
				Near(new Vector(100, 20), bar.PointElementToDevice(new Vector(40, 60)));
				Near(new Vector(40, 60), bar.PointDeviceToElement(new Vector(100, 20)));
			}
		}

		[Fact]
		public void TransformationsHoldTheReferencePoint()
		{
			RectangleShape r = new RectangleShape(new RectangleF(10, 10, 10, 10));
			PictureOf(r);
			r.TransformationReference = TransformationReference.LeftTop;
			r.Scaling = new Scaling(2, 3);
			// Scaling by (2, 3) about the left-top corner (10, 10) stretches the 10×10 square to
			// 20×30.
			Near(new RectangleF(10, 10, 20, 30), r.TransformedBounds);
			r.Offset = new Vector(5, -5);
			Near(new RectangleF(15, 5, 20, 30), r.TransformedBounds);

			r.ResetTransformation();
			r.TransformationReference = TransformationReference.Center;
			r.Shearing = 1;
			// With the centre (15, 15) as reference, a shear of 1 moves the top row by −5 and the
			// bottom row by +5, so x spans 5 to 25.
			Near(new RectangleF(5, 10, 20, 10), r.TransformedBounds);

			r.ResetTransformation();
			r.Rotate(90, new Vector(10, 10));
			// Turning 90 degrees about (10, 10) swings the square to x 0 to 10, y 10 to 20.
			Near(new RectangleF(0, 10, 10, 10), r.TransformedBounds);
			r.Scale(new Scaling(2), new Vector(0, 10));
			// Scaling by 2 about (0, 10) doubles it away from that point, to 20×20.
			Near(new RectangleF(0, 10, 20, 20), r.TransformedBounds);
			r.TransformBy(new FMatrix(1, 0, 0, 1, 7, 0));
			Near(new RectangleF(7, 10, 20, 20), r.TransformedBounds);

			// Location and Size keep meaning the untransformed Bounds
			r.ResetTransformation();
			r.Location = new Vector(30, 40);
			r.Size = new FSize(6, 8);
			Near(new RectangleF(30, 40, 6, 8), r.Bounds);
			Near(new RectangleF(30, 40, 6, 8), r.DeviceBounds);
		}

		[Fact]
		public void ConversionsChainElementParentPageAndDevice()
		{
			RectangleShape child = new RectangleShape(new RectangleF(0, 0, 10, 10));
			Group group = new Group();
			group.Elements.Add(child);
			Picture picture = new Picture() { PageUnit = GraphicsUnit.Inch };
			picture.Elements.Add(group);
			group.TransformationReference = TransformationReference.LeftTop;
			group.Scaling = new Scaling(2);
			group.Offset = new Vector(5, 5);

			// The group scales its content by 2 about its left-top corner (0, 0) and then moves it
			// by (5, 5), so (3, 4) lands on (11, 13).
			Vector p = new Vector(3, 4);
			Vector inParent = child.PointElementToPage(p);
			Near(new Vector(11, 13), inParent);
			Near(picture.PointPageToDevice(inParent), child.PointElementToDevice(p));
			Near(p, child.PointPageToElement(inParent));
			Near(p, child.PointDeviceToElement(child.PointElementToDevice(p)));
			// At the 96 dots per inch these numbers assume, 2 inches are 192 device pixels.
			Near(new Vector(2 * 96, 0), child.VectorPageToDevice(new Vector(2, 0)));
			// 192 pixels are 2 inches of page, which the group's scale of 2 makes 1 unit of the
			// child.
			Near(new Vector(1, 0), child.VectorDeviceToElement(new Vector(2 * 96, 0)));
			// The child's 10×10 becomes (5, 5, 20, 20) in inches, times 96 in pixels.
			Near(new RectangleF(5 * 96, 5 * 96, 20 * 96, 20 * 96), child.DeviceBounds);
			Near(child.Bounds, child.RectangleDeviceToElement(child.DeviceBounds));
		}

		[Fact]
		public void PageUnitKeepsTheDrawingAndScalesNewCoordinates()
		{
			RectangleShape r = Filled(0, 0, 96, 48, Color.Red);
			Picture picture = PictureOf(r);
			r.PenStyle = new PenStyle(Color.Red);
			Style named = new Style("named") { PenStyle = new PenStyle(Color.Red, 2) };
			named.PenStyle.ResetWidth();
			picture.StyleDefinitions.Add(named);
			using (Host host = new Host(picture))
			{
				// Changing the unit rescales the existing coordinates, so the 96×48-pixel
				// rectangle becomes 1×0.5 inch and is drawn the same.
				picture.PageUnit = GraphicsUnit.Inch;
				Near(new RectangleF(0, 0, 1, 0.5f), r.Bounds);
				Assert.False(r.PenStyle.WidthIsSet || named.PenStyle.WidthIsSet, "an unset pen width was scaled");
				// The new rectangle is given in inches: (1, 0.5) is at pixel (96, 48), 48 pixels
				// square.
				RectangleShape added = Filled(1, 0.5f, 0.5f, 0.5f, Color.Blue);
				picture.Elements.Add(added);
				host.Shot();
				host.Is(Color.Red, 90, 40);
				host.Is(Color.Blue, 110, 80);
				// (90, 60) is just below the red rectangle and (150, 80) just right of the blue
				// one.
				host.Is(Color.White, 90, 60, 150, 80);

				// PageScale is checked by coordinates only: libgdiplus ignores Graphics.PageScale
				picture.PageScale = 0.5f;
				// A scale of 0.5 makes each unit half an inch, so coordinates double in order to
				// keep the device bounds unchanged.
				Near(new RectangleF(0, 0, 2, 1), r.Bounds);
				Near(new RectangleF(96, 48, 48, 48), added.DeviceBounds);
				Near(new Vector(48, 0), added.VectorPageToDevice(new Vector(1, 0)));
			}
			Assert.Throws<ArgumentException>(() => picture.PageUnit = GraphicsUnit.World);
		}

		[Fact]
		public void CanvasAutoSizesAndAlignsThePicture()
		{
			Picture picture = PictureOf(Filled(0, 0, 100, 50, Color.Red));
			using (Host host = new Host(picture, 200, 150))
			{
				host.Canvas.AutoSizePicture = true;
				// The 100×50 picture fills the 200-pixel width at scale 2, giving a height of 100
				// in the 150-pixel canvas.
				Near(new RectangleF(0, 0, 200, 100), picture.DeviceBounds);
				host.Canvas.PictureVerticalAlignment = VerticalAlignment.Center;
				// The free 50 pixels are split evenly: 25 above the picture.
				Near(new RectangleF(0, 25, 200, 100), picture.DeviceBounds);
				host.Canvas.PictureVerticalAlignment = VerticalAlignment.Bottom;
				Near(new RectangleF(0, 50, 200, 100), picture.DeviceBounds);
				host.Shot();
				// With bottom alignment, (100, 45) lies above the picture and (190, 140) inside
				// it.
				host.Is(Color.White, 100, 45);
				host.Is(Color.Red, 190, 140);
			}
		}

		[Fact]
		public void CanvasScrollsALargePicture()
		{
			Picture picture = PictureOf(Filled(0, 0, 400, 300, Color.White), Filled(120, 70, 20, 20, Color.Red));
			using (Host host = new Host(picture))
			{
				host.Canvas.AutoScroll = true;
				host.Pump();
				// The scroll area becomes the picture's 400×300 device size.
				Assert.Equal(new Size(400, 300), host.Canvas.AutoScrollMinSize);
				host.Canvas.AutoScrollPosition = new Point(100, 50);
				host.Shot();
				// Scrolled by (100, 50), the red square at (120, 70) shows at (20, 20) to (40,
				// 40).
				host.Is(Color.Red, 30, 30);
				host.Is(Color.White, 130, 80);
			}
		}

		// Live update and animation

		[Fact]
		public void ChangingAShownElementRedrawsOnlyTheAreaItTouched()
		{
			RectangleShape r = Filled(10, 10, 50, 40, Color.Red);
			Picture picture = PictureOf(r);
			bool marked = false;
			// a mark painted by the first update only: it stays as long as no update repaints its area
			picture.DrawOverlay += delegate(object sender, DrawEventArgs e)
				{ if (!marked) e.Graphics.FillRectangle(Brushes.Magenta, 150, 100, 20, 20); marked = true; };
			using (Host host = new Host(picture))
			{
				r.BrushStyle = new SolidBrushStyle(Color.Blue);
				host.Shot();
				host.Is(Color.Blue, 30, 30);
				// The mark outside the changed rectangle survives, so the update repainted only
				// the rectangle's area.
				host.Is(Color.Magenta, 160, 110);

				// a moved element's old area is repainted
				r.Location = new Vector(100, 10);
				host.Shot();
				host.Is(Color.White, 30, 30);
				host.Is(Color.Blue, 120, 30);
				host.Is(Color.Magenta, 160, 110);
			}
		}

		[Fact]
		public void AnUpdateAfterAFilledPolygonLeavesNothingOfTheOldDrawing()
		{
			PolylineShape polygon = new PolylineShape(Points(150, 20, 250, 20, 200, 120), true);
			polygon.BrushStyle = new SolidBrushStyle(Color.Blue);
			RectangleShape r = Filled(10, 10, 60, 40, Color.Red);
			using (Host host = new Host(PictureOf(polygon, r)))
			{
				r.Location = new Vector(35, 25);
				host.Shot();
				// The moved rectangle's old and new areas must be repainted exactly as a full
				// drawing would paint them, next to the filled polygon.
				host.IsAsDrawnAfresh();
			}
		}

		[Fact]
		public void ADrawPassCutShortLeavesTheNextPassRight()
		{
			RectangleShape r = Filled(20, 20, 60, 30, Color.Red);
			Picture inner = PictureOf(r);
			inner.ClipRectangle = new RectangleF(0, 0, 200, 150);
			inner.Rotation = 30;
			Picture picture = PictureOf(inner);
			using (Host host = new Host(picture))
			{
				// a pass given up inside the inner picture, with its clip and transformation pushed
				DrawContext context = DrawContext.DefaultContext;
				TorraNor.Drawing.Properties.TopBufferProperty buffer =
					(TorraNor.Drawing.Properties.TopBufferProperty)picture.GetProperty(TorraNor.Drawing.Properties.TopBufferProperty.Key);
				// A display pass is started and the inner picture's drawing begun, then the
				// context is reset without ending either.
				buffer.BeginDisplayPass(context, host.Canvas.ClientSize, false);
				inner.BeginDraw(context);
				context.ResetState();

				// The next update after the interrupted pass must still match a fresh drawing.
				r.Location = new Vector(100, 60);
				host.Shot();
				host.IsAsDrawnAfresh();
			}
		}

		[Fact]
		public void DisplayAnimationTimerDrivesUpdates()
		{
			RectangleShape r = Filled(10, 10, 50, 40, Color.Red);
			int ticks = 0;
			EventHandler counter = delegate { ticks++; };
			int interval = Display.AnimationInterval;
			using (Host host = new Host(PictureOf(r)))
			{
				try
				{
					Display.Updating += counter;
					// The animation interval and the Updating event belong to the process-wide
					// timer, so they are restored in finally.
					Display.AnimationInterval = 5;
					Assert.Equal(5, Display.AnimationInterval);
					Display.StopAnimation();
					ticks = 0;
					r.BrushStyle = new SolidBrushStyle(Color.Blue);
					host.Shot();
					host.Is(Color.Red, 30, 30);
					// With animation stopped, a change neither ticks the timer nor reaches the
					// screen.
					Assert.Equal(0, ticks);

					Display.StartAnimation();
					host.Shot();
					host.Is(Color.Blue, 30, 30);
					Assert.True(ticks > 0);
				}
				finally
				{
					Display.Updating -= counter;
					Display.AnimationInterval = interval;
					Display.StartAnimation();
				}
			}
		}

		[Fact]
		public void PictureEventsPaintBackgroundOverlayAndExtraClip()
		{
			RectangleShape r = Filled(10, 10, 50, 40, Color.Red);
			Picture picture = PictureOf(r);
			Color background = Color.Yellow;
			Rectangle extra = Rectangle.Empty;
			picture.DrawBackground += delegate(object sender, DrawEventArgs e) { e.Graphics.Clear(background); };
			picture.DrawOverlay += delegate(object sender, DrawEventArgs e) { e.Graphics.FillRectangle(Brushes.Green, 20, 20, 10, 10); };
			picture.ComputeClipRegion += delegate(object sender, DrawEventArgs e) { e.UnionClipRegion(extra); };
			using (Host host = new Host(picture))
			{
				host.Shot();
				host.Is(Color.Yellow, 100, 100);
				host.Is(Color.Green, 25, 25);
				host.Is(Color.Red, 50, 40);

				// the next update repaints the changed element and the extra area, nothing else
				background = Color.Cyan;
				extra = new Rectangle(150, 100, 30, 30);
				r.BrushStyle = new SolidBrushStyle(Color.Blue);
				host.Shot();
				// Only the changed element and the extra clip area are repainted, so the cyan
				// background appears in the extra area while (100, 100) keeps the first pass's
				// yellow.
				host.Is(Color.Cyan, 160, 110);
				host.Is(Color.Yellow, 100, 100);
				host.Is(Color.Blue, 50, 40);
			}
		}

		// Interaction

		[Fact]
		public void HitTestFindsTheTopElementAndEnclosedTestTheContainedOnes()
		{
			RectangleShape below = Filled(10, 10, 60, 60, Color.Red);
			EllipseShape above = new EllipseShape(new RectangleF(40, 40, 60, 60), new SolidBrushStyle(Color.Blue));
			Group group = new Group();
			RectangleShape nested = Filled(120, 10, 30, 30, Color.Green);
			group.Elements.Add(nested);
			Picture picture = PictureOf(below, above, group);
			using (Host host = new Host(picture))
			{
				// The later-added element is on top where the two overlap.
				Assert.Same(above, picture.ElementHitTest(new Point(60, 60)).Element);
				Assert.Same(below, picture.ElementHitTest(new Point(20, 20)).Element);
				// (95, 15) is right of the red square and above the ellipse's bounds, so nothing
				// is hit.
				Assert.Null(picture.ElementHitTest(new Point(95, 15)).Element);
				Assert.Same(group, picture.ElementHitTest(new Point(130, 20)).Element);
				Element hit;
				// Picture-level hit testing stops at the group; the group's own test with true
				// reaches the nested shape.
				Assert.True(group.HitTest(new Point(130, 20), true, out hit));
				Assert.Same(nested, hit);

				Picture.EnclosedTestResult result = null;
				picture.EnclosedTest(new RectangleF(0, 0, 160, 75), ref result);
				// Only elements lying wholly inside the rectangle are returned: the ellipse
				// reaches y 100, so it is left out.
				Assert.Equal(new Element[] { below, group }, result.Cast<Element>());
			}
		}

		[Fact]
		public void MouseInputOnTheCanvasRaisesElementEvents()
		{
			RectangleShape r = Filled(10, 10, 60, 60, Color.Red);
			List<string> seen = new List<string>();
			r.MouseEnter += delegate { seen.Add("enter"); };
			r.MouseLeave += delegate { seen.Add("leave"); };
			r.MouseMove += delegate(object s, MouseEventArgs e) { seen.Add("move " + e.X); };
			r.MouseDown += delegate { seen.Add("down"); };
			r.MouseUp += delegate { seen.Add("up"); };
			r.Click += delegate { seen.Add("click"); };
			using (Host host = new Host(PictureOf(r)))
			{
				// moves are reported once the application is idle, only the last one; a button press drops a pending move
				host.Canvas.IdleMouseMove += delegate(object s, MouseEventArgs e) { seen.Add("idle " + e.X); };
				host.Canvas.MoveTo(20, 20);
				host.Canvas.MoveTo(30, 30);
				Application.RaiseIdle(EventArgs.Empty);
				Application.RaiseIdle(EventArgs.Empty);
				host.Canvas.MoveTo(40, 40);
				host.Canvas.Down(30, 30);
				host.Canvas.Up(30, 30);
				host.Canvas.ClickHere();
				Application.RaiseIdle(EventArgs.Empty);
				host.Canvas.MoveTo(150, 100);
				Application.RaiseIdle(EventArgs.Empty);
			}
			// The two moves yield a single enter, move and idle at x 30 on the first idle, and the
			// second idle adds nothing. The press drops the pending move to 40. The move to 150
			// leaves the shape, reported on the last idle.
			Assert.Equal(new string[] { "enter", "move 30", "idle 30", "down", "up", "click", "leave", "idle 150" }, seen);
		}

		[Fact]
		public void HiddenElementsAreNeitherDrawnNorHitAndDisabledOnesLetTheMouseThrough()
		{
			RectangleShape below = Filled(10, 10, 60, 60, Color.Red);
			RectangleShape disabled = Filled(20, 20, 20, 20, Color.Blue);
			RectangleShape hidden = Filled(100, 10, 40, 40, Color.Green);
			Group hiddenGroup = new Group();
			hiddenGroup.Elements.Add(Filled(150, 10, 40, 40, Color.Green));
			disabled.Enabled = false;
			hidden.Visible = false;
			hiddenGroup.Visible = false;
			Picture picture = PictureOf(below, disabled, hidden, hiddenGroup);
			int downs = 0, disabledDowns = 0;
			below.MouseDown += delegate { downs++; };
			disabled.MouseDown += delegate { disabledDowns++; };
			using (Host host = new Host(picture))
			{
				host.Shot();
				host.Is(Color.White, 120, 30, 170, 30);
				host.Is(Color.Blue, 30, 30);
				Assert.Null(picture.ElementHitTest(new Point(120, 30)).Element);
				Assert.Null(picture.ElementHitTest(new Point(170, 30)).Element);
				// A disabled element is still found by hit testing, but its mouse-down goes to the
				// element below it.
				Assert.Same(disabled, picture.ElementHitTest(new Point(30, 30)).Element);
				host.Canvas.Down(30, 30);
				Assert.Equal(1, downs);
				Assert.Equal(0, disabledDowns);

				hidden.Visible = true;
				// The message loop runs before testing, so the shown element is hit and drawn.
				host.Pump();
				Assert.Same(hidden, picture.ElementHitTest(new Point(120, 30)).Element);
				host.Shot();
				host.Is(Color.Green, 120, 30);
			}
		}

		// Copy and dispose

		[Fact]
		public void ClonesAreDeepAndIndependent()
		{
			RectangleShape rounded = Filled(10, 10, 40, 30, Color.Red);
			rounded.Rounded = true;
			rounded.Text = "label";
			rounded.Rotation = 30;
			SplineShape spline = new SplineShape(Points(0, 0, 10, 5, 20, 0), true);
			Group group = new Group();
			group.Elements.Add(rounded);
			group.Elements.Add(new PieShape(new RectangleF(0, 0, 20, 20), 45, 90));
			group.Elements.Add(spline);
			Picture picture = new Picture() { PageUnit = GraphicsUnit.Millimeter };
			picture.Elements.Add(group);
			picture.StyleDefinitions.Add(new Style("named"));
			picture.ClipRectangle = new RectangleF(0, 0, 30, 20);

			Picture copy = new Picture(picture);
			Assert.Equal(GraphicsUnit.Millimeter, copy.PageUnit);
			Assert.Equal(picture.ClipRectangle, copy.ClipRectangle);
			Assert.Equal("named", copy.StyleDefinitions[0].Name);
			Assert.NotSame(picture.StyleDefinitions[0], copy.StyleDefinitions[0]);
			Group groupCopy = (Group)copy.Elements[0];
			RectangleShape roundedCopy = (RectangleShape)groupCopy.Elements[0];
			SplineShape splineCopy = (SplineShape)groupCopy.Elements[2];
			Assert.Same(groupCopy, roundedCopy.Parent);
			Assert.True(roundedCopy.Rounded && splineCopy.Closed);
			Assert.Equal("label", roundedCopy.Text);
			Assert.Equal(30, roundedCopy.Rotation);
			// Each kind of shape keeps its own settings in the copy.
			Assert.Equal(45, ((PieShape)groupCopy.Elements[1]).StartAngle);
			Assert.Equal(new Vector(10, 5), splineCopy.Points[1]);

			roundedCopy.Bounds = new RectangleF(0, 0, 5, 5);
			((SolidBrushStyle)roundedCopy.BrushStyle).Color = Color.Blue;
			roundedCopy.Rotation = 0;
			splineCopy.Points[1] = new Vector(7, 7);
			Assert.Equal(new RectangleF(10, 10, 40, 30), rounded.Bounds);
			Assert.Equal(Color.Red, ((SolidBrushStyle)rounded.BrushStyle).Color);
			Assert.Equal(30, rounded.Rotation);
			// Changing the copy's bounds, brush, rotation and points leaves the original alone, so
			// the clone shares none of them.
			Assert.Equal(new Vector(10, 5), spline.Points[1]);

			ArcShape arc = (ArcShape)new ArcShape(new RectangleF(1, 2, 3, 4), 10, 20).Clone();
			Assert.Equal(new RectangleF(1, 2, 3, 4), arc.Bounds);
			// An arc keeps Edge as its draw action through Clone.
			Assert.Equal(ShapeDrawAction.Edge, arc.DrawAction);
		}

		[Fact]
		public void CopyStylesToReplacesTheDestinationStyles()
		{
			Picture source = new Picture();
			source.BrushStyle = new SolidBrushStyle(Color.Red);
			source.StyleDefinitions.Add(new Style("kept"));
			Picture destination = new Picture();
			destination.PenStyle = new PenStyle(Color.Blue, 3);
			destination.StyleDefinitions.Add(new Style("dropped"));

			source.CopyStylesTo(destination);
			Assert.Equal(Color.Red, ((SolidBrushStyle)destination.BrushStyle).Color);
			Assert.NotSame(source.BrushStyle, destination.BrushStyle);
			// The destination's pen is replaced by the source's unset pen rather than kept.
			Assert.True(destination.PenStyle == null || destination.PenStyle.IsDefault);
			// The style definitions are replaced, not merged: only "kept" remains.
			Assert.Equal("kept", ((Style)Assert.Single(destination.StyleDefinitions)).Name);
		}

		[Fact]
		public void DisposingAShownElementRemovesItAndRepaintsItsArea()
		{
			RectangleShape r = Filled(10, 10, 50, 40, Color.Red);
			Group group = new Group();
			RectangleShape nested = Filled(100, 10, 30, 30, Color.Blue);
			group.Elements.Add(nested);
			Picture picture = PictureOf(r, group);
			int disposed = 0;
			r.Disposed += delegate { disposed++; };
			nested.Disposed += delegate { disposed++; };
			using (Host host = new Host(picture))
			{
				r.Dispose();
				// Disposing an element detaches it from its parent and removes it from the shown
				// picture.
				Assert.Null(r.Parent);
				Assert.Single(picture.Elements);
				host.Shot();
				host.Is(Color.White, 30, 30);
				host.Is(Color.Blue, 110, 20);
				group.Dispose();
				Assert.Empty(picture.Elements);
				// Disposing the group also disposes its nested shape, so both Disposed handlers
				// have run.
				Assert.Equal(2, disposed);
			}
			// Once the Host's form is disposed, the picture is no longer tied to a control.
			Assert.Null(picture.Control);
		}
	}
}

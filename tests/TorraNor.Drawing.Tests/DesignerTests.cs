/*
 * Drives the example's design host through its own designer view as a user would, and checks zoom,
 * grid, scroll bars, cursors, creating elements from the toolbox, selection, moving, resizing,
 * rotation, point editing, grouping, z-order and clipboard commands. Designer wraps one shown
 * host. Each input helper turns Picture coordinates into device points through the root designer,
 * lets the host idle and paint, then calls the view's protected event method by reflection, so the
 * designer's hit tests see laid-out adornments. Designer records every ComponentChanged event so
 * tests can check which member an edit touched. Each test owns one Designer in a using block,
 * which disposes the host.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EnvDTE;
using Xunit;

using TorraNor.Drawing.CommandBarAddIn;
using TorraNor.Drawing.Design;
using TorraNor.Drawing.Design.States;
using TorraNor.Drawing.Example;

namespace TorraNor.Drawing.Tests
{
	/// <summary>
	/// The example's designer host (the stand-in for Visual Studio) shown on the screen, driven as the
	/// user drives it: tools picked in its toolbox, mouse and key events sent to the designer view at
	/// Picture coordinates, menu commands and the add-in's commands through Connect.
	/// </summary>
	sealed class Designer : IDisposable
	{
		/// <summary>
		/// The host form; the constructor shows it and Dispose disposes it, so each Designer must
		/// be disposed.
		/// </summary>
		public readonly DesignHost Host = new DesignHost();

		/// <summary>The ComponentChanged events the host raised.</summary>
		public readonly List<ComponentChangedEventArgs> Changes = new List<ComponentChangedEventArgs>();

		public Designer()
		{
			// Placed at the screen's top-left and shown so the view gets a handle and a size;
			// DoEvents lets the first layout and paint finish. The change handler is attached only
			// after this, so changes raised while the host loads are not recorded.
			Host.StartPosition = FormStartPosition.Manual;
			Host.Location = new Point(0, 0);
			Host.Show();
			Application.DoEvents();
			((IComponentChangeService)Host.Surface.GetService(typeof(IComponentChangeService))).ComponentChanged +=
				delegate(object sender, ComponentChangedEventArgs e) { Changes.Add(e); };
		}

		/// <summary>Whether a ComponentChanged event named the member of the component.</summary>
		public bool Changed(object component, string member)
		{
			// Matches the component by reference and the member by name; an event without a member
			// never matches.
			return Changes.Any(e => e.Component == component && e.Member != null && e.Member.Name == member);
		}

		public RootDesigner Root
		{
			get { return Host.RootDesigner; }
		}

		public Picture Picture
		{
			get { return Host.Picture; }
		}

		public RootDesignerView View
		{
			get { return (RootDesignerView)Host.View; }
		}

		/// <summary>The components the host holds besides the Picture.</summary>
		public Element[] Components
		{
			// Keeps only Element instances and drops the root Picture, in the container's order,
			// which several tests compare with the Picture's Elements order.
			get { return Host.DesignerHost.Container.Components.OfType<Element>().Where(e => e != Picture).ToArray(); }
		}

		public object[] Selection
		{
			// A new array each time, so later selection changes do not alter a value a test
			// already holds.
			get { return Host.Selection.GetSelectedComponents().Cast<object>().ToArray(); }
		}

		/// <summary>Picks a toolbox item by its name (null: the pointer).</summary>
		public void Tool(string name)
		{
			Host.SelectTool(name);
		}

		/// <summary>The device point of a Picture point.</summary>
		public Point Device(float x, float y)
		{
			// Maps through the root designer's current zoom and scroll, so the same Picture point
			// gives another device point after zooming or scrolling; each coordinate is rounded
			// with CoordMath.Round. At 125%, Picture x 0 and 100 map 125 device pixels apart.
			Vector p = Root.PointPictureToDevice(new Vector(x, y));
			return new Point(CoordMath.Round(p.X), CoordMath.Round(p.Y));
		}

		public void Down(float x, float y, MouseButtons button = MouseButtons.Left)
		{
			// Presses and releases carry a click count of 1; moves carry 0.
			Send("OnMouseDown", Mouse(button, x, y, 1));
		}

		/// <summary>Moves the mouse; the view passes moves on when the application is idle.</summary>
		public void Move(float x, float y, MouseButtons button = MouseButtons.Left)
		{
			// Idle is raised right after the move so the view passes it on before the next event
			// arrives.
			Send("OnMouseMove", Mouse(button, x, y, 0));
			Application.RaiseIdle(EventArgs.Empty);
		}

		public void Up(float x, float y, MouseButtons button = MouseButtons.Left)
		{
			Send("OnMouseUp", Mouse(button, x, y, 1));
		}

		public void Click(float x, float y)
		{
			// No move is sent between press and release, so the designer sees both at the same
			// point.
			Down(x, y);
			Up(x, y);
		}

		/// <summary>Presses at one point, moves in steps to another and releases there.</summary>
		public void Drag(float x1, float y1, float x2, float y2)
		{
			Down(x1, y1);
			// Four equal steps, the last on the end point; from (30,30) to (68,88) the moves go to
			// (39.5,44.5), (49,59), (58.5,73.5) and (68,88).
			for (int i = 1; i <= 4; i++)
				Move(x1 + (x2 - x1) * i / 4, y1 + (y2 - y1) * i / 4);
			Up(x2, y2);
		}

		/// <summary>Presses a key in the view; as in the message loop, the form may take it as a command first.</summary>
		public void Key(Keys key)
		{
			// Lets the host paint and update its commands before the key arrives.
			Idle();
			// A key-down message for the view's own handle; when PreProcessMessage reports it
			// handled, no key events are sent, as the message loop would not dispatch it either.
			Message message = Message.Create(View.Handle, 0x100, (IntPtr)key, IntPtr.Zero);
			if (View.PreProcessMessage(ref message))
				return;
			Send("OnKeyDown", new KeyEventArgs(key));
			Send("OnKeyUp", new KeyEventArgs(key));
		}

		/// <summary>
		/// Drags the selection (a move, or with Ctrl a copy) as Windows' drag and drop runs the view's
		/// DoDragDrop: the drag enters, moves over and drops on the view before DoDragDrop returns.
		/// Mono's own drag loop, idle without a real mouse, does it.
		/// </summary>
		public void DragDrop(float x1, float y1, float x2, float y2, bool ctrl = false)
		{
			// dropped makes the handler act once, and the final assertion reads it to see that the
			// drag began.
			bool dropped = false;
			EventHandler drop = null;
			drop = delegate
			{
				// Idle passes before the designer is in MoveState are ignored; that state shows
				// the press and move have started the drag.
				if (dropped || !(Root.CurrentState is MoveState))
					return;
				dropped = true;
				// Detached before the events are sent, so idle raised during them cannot run the
				// drop again.
				Application.Idle -= drop;
				DataObject data = new DataObject(Root);
				DragDropEffects effect = DragDropEffects.None;
				// Six events: i = 0 enters at the start, i = 1 to 4 move over in quarter steps,
				// and i = 5 drops; Math.Min caps i at 4, so the drop lands on the end point again.
				for (int i = 0; i <= 5; i++)
				{
					Point p = View.PointToScreen(Device(x1 + (x2 - x1) * Math.Min(i, 4) / 4, y1 + (y2 - y1) * Math.Min(i, 4) / 4));
					// Ctrl in the key state asks for a copy; each event starts with the effect the
					// view set on the previous one.
					DragEventArgs e = new DragEventArgs(data, ctrl ? KeyState.LeftMouse | KeyState.Control : KeyState.LeftMouse, p.X, p.Y, DragDropEffects.Copy | DragDropEffects.Move, effect);
					Send(i == 0 ? "OnDragEnter" : i < 5 ? "OnDragOver" : "OnDragDrop", e);
					effect = e.Effect;
				}
				// Mono's drag loop waits for the real mouse button to come up; end it as that would.
				object dnd = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUIX11")
					.GetField("Dnd", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
				dnd.GetType().GetField("tracking", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(dnd, false);
				// An empty call posted to the view gives the waiting loop a message to wake for,
				// so it sees tracking has ended.
				View.BeginInvoke(new MethodInvoker(delegate { }));
			};
			// Press, then a move five device pixels right of and below the press with the left
			// button down; Send idles before it, and no idle follows it until the handler is
			// attached.
			Down(x1, y1);
			Point start = Device(x1, y1);
			Send("OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, start.X + 5, start.Y + 5, 0));
			// The handler is attached only around this idle raise; the drag begun by the move runs
			// its loop inside it, where the handler sends the drop. It is detached again in case
			// it never ran.
			Application.Idle += drop;
			Application.RaiseIdle(EventArgs.Empty);
			Application.Idle -= drop;
			Assert.True(dropped, "the drag started");
		}

		/// <summary>Invokes a standard menu command as the host's menu does.</summary>
		public bool Invoke(CommandID command)
		{
			// GlobalInvoke finds the command in the host's menu command service and returns
			// whether one was found and run.
			return Host.MenuCommands.GlobalInvoke(command);
		}

		/// <summary>Lets the host paint (the Display's timer tick) and update its command bar.</summary>
		public void Idle()
		{
			// Two DoEvents passes 12 ms apart give the Display's timer time to tick and paint; a
			// last pass and an Idle raise let the command bar update.
			for (int i = 0; i < 2; i++)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(12);
			}
			Application.DoEvents();
			Application.RaiseIdle(EventArgs.Empty);
		}

		public Cursor Cursor
		{
			get { return View.Cursor; }
		}

		MouseEventArgs Mouse(MouseButtons button, float x, float y, int clicks)
		{
			// The device point is rounded by Device; wheel delta is always 0.
			Point p = Device(x, y);
			return new MouseEventArgs(button, clicks, p.X, p.Y, 0);
		}

		// Lets the view paint first (its adornments, which the designer hit-tests, are laid out as
		// it paints), as it does between the user's moves.
		void Send(string method, EventArgs e)
		{
			// Idles before each event, then calls the view's non-public On* method directly,
			// bypassing the message queue.
			Idle();
			typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(View, new object[] { e });
		}

		public void Dispose()
		{
			Host.Dispose();
		}
	}

	/// <summary>
	/// Design time: the designer view, creating elements from the toolbox, the command bar.
	/// </summary>
	[Collection("Windows Forms")]
	public class DesignerTests
	{
		// Visual Studio's Show Grid command.
		static readonly CommandID ShowGrid = new CommandID(new Guid("{1496A755-94DE-11D0-8C3F-00C04FC2AAE2}"), 277);

		/// <summary>
		/// Each of X, Y, Width and Height may differ by under 0.01, which absorbs float rounding in
		/// the coordinate round trips.
		/// </summary>
		static void Near(RectangleF expected, RectangleF actual)
		{
			Assert.True(Math.Abs(expected.X - actual.X) < 0.01 && Math.Abs(expected.Y - actual.Y) < 0.01
				&& Math.Abs(expected.Width - actual.Width) < 0.01 && Math.Abs(expected.Height - actual.Height) < 0.01,
				"expected " + expected + ", was " + actual);
		}

		[Fact]
		public void DesignerViewShowsThePictureWithGridAndZoom()
		{
			using (Designer d = new Designer())
			{
				Assert.Same(d.View, d.Host.Surface.View);
				Assert.Same(d.Picture, d.View.Picture);
				// Zoom starts at 100%; ZoomIn gives 125%. From 200%, ZoomOut gives 160%, which is
				// 200 divided by 1.25.
				Assert.Equal("100.00%", d.Host.ZoomLevel);

				Assert.True(d.Host.Exec(ControlID.ZoomIn, null));
				Assert.Equal("125.00%", d.Host.ZoomLevel);
				Assert.Equal(125, d.Device(100, 0).X - d.Device(0, 0).X);
				d.Host.Exec(ControlID.ZoomBox, "200%");
				d.Host.Exec(ControlID.ZoomOut, null);
				Assert.Equal("160.00%", d.Host.ZoomLevel);

				Assert.True(d.Root.GridVisible);
				// ShowGrid toggles the grid off, and its menu command is no longer checked.
				Assert.True(d.Invoke(ShowGrid));
				Assert.False(d.Root.GridVisible);
				Assert.False(d.Host.MenuCommands.FindCommand(ShowGrid).Checked);
				// The grid is hidden but still snaps: with 25-unit spacing the drag from (30,30)
				// to (68,88) becomes (25,25) to (75,100), a 50 by 75 ellipse.
				d.Root.GridSpacing = new FSize(25, 25);
				d.Tool("Ellipse");
				d.Drag(30, 30, 68, 88);
				Near(new RectangleF(25, 25, 50, 75), d.Components[0].Bounds);
			}
		}

		[Fact]
		public void ZoomOutUndoesZoomInAndZoomToFitShowsTheWholePicture()
		{
			using (Designer d = new Designer())
			{
				d.Tool("Rectangle");
				d.Drag(100, 100, 300, 200);
				Point origin = d.Device(0, 0);
				d.Host.Exec(ControlID.ZoomIn, null);
				d.Host.Exec(ControlID.ZoomOut, null);
				// ZoomIn then ZoomOut brings the Picture origin back to the same device point.
				Assert.Equal(origin, d.Device(0, 0));
				d.Idle();

				// Zoom to Fit must put the whole picture inside the client area and make it more
				// than half the view's width.
				d.Host.Exec(ControlID.ZoomBox, "Zoom to Fit");
				d.Idle();
				Rectangle shown = d.Picture.PixelBounds;
				Control view = d.View;
				Assert.True(view.ClientRectangle.Contains(shown), shown + " is not inside " + view.ClientRectangle);
				Assert.True(shown.Width > view.ClientSize.Width / 2, "the picture fills the view");

				// Text that is no zoom level leaves the picture where it was.
				d.Host.Exec(ControlID.ZoomBox, "abc");
				d.Idle();
				Assert.Equal(shown, d.Picture.PixelBounds);
			}
		}

		[Fact]
		public void ScrollBarsPanAPictureThatOutgrowsTheView()
		{
			using (Designer d = new Designer())
			{
				HScrollBar bar = d.View.Controls.OfType<HScrollBar>().Single();
				d.Tool("Rectangle");
				d.Drag(100, 100, 300, 200);
				// At 800% the picture outgrows the view, so the horizontal bar is shown.
				d.Host.Exec(ControlID.ZoomBox, "800%");
				d.Idle();
				Assert.True(bar.Visible);
				Point before = d.Device(0, 0);
				// One large step right, capped at Maximum minus LargeChange, the highest value a
				// user can scroll to.
				bar.Value = Math.Min(bar.Maximum - bar.LargeChange, bar.Value + bar.LargeChange);
				Assert.True(d.Device(0, 0).X < before.X, "scrolling right moves the picture left");
			}
		}

		[Fact]
		public void CursorShowsWhatTheMouseIsOver()
		{
			using (Designer d = new Designer())
			{
				// Box (100,100)-(200,200): its top edge away from handles gives SizeAll, the
				// bottom-right corner SizeNWSE, the top-middle handle SizeNS, the interior the
				// default cursor, and the centre the rotate cursor.
				d.Tool("Rectangle");
				d.Drag(100, 100, 200, 200);
				d.Move(125, 100, MouseButtons.None);
				Assert.Equal(Cursors.SizeAll, d.Cursor);
				d.Move(200, 200, MouseButtons.None);
				Assert.Equal(Cursors.SizeNWSE, d.Cursor);
				d.Move(150, 100, MouseButtons.None);
				Assert.Equal(Cursors.SizeNS, d.Cursor);
				d.Move(130, 170, MouseButtons.None);
				Assert.Same(RootDesignerView.DefaultCursor, d.Cursor);
				d.Move(150, 150, MouseButtons.None);
				Assert.Same(RootDesignerView.RotateCursor, d.Cursor);
				// With a creation tool picked, empty space shows a cross.
				d.Tool("Ellipse");
				d.Move(400, 400, MouseButtons.None);
				Assert.Equal(Cursors.Cross, d.Cursor);
			}
		}

		[Fact]
		public void EachToolboxItemCreatesItsElement()
		{
			using (Designer d = new Designer())
			{
				// Each box drag from (20,20) to (61,69) comes out as 40 by 50, as checked for the
				// first element.
				string[] boxes = { "Rectangle", "Rounded Rectangle", "Ellipse", "Pie", "Arc" };
				for (int i = 0; i < boxes.Length; i++)
				{
					d.Tool(boxes[i]);
					d.Drag(20 + i * 60, 20, 61 + i * 60, 69);
				}
				// Three clicks and Escape make each multi-point shape; Polygon and Closed Spline
				// are closed, Polyline and Spline open.
				string[] multi = { "Polygon", "Polyline", "Closed Spline", "Spline" };
				for (int i = 0; i < multi.Length; i++)
				{
					d.Tool(multi[i]);
					d.Click(20 + i * 60, 120);
					d.Click(70 + i * 60, 120);
					d.Click(50 + i * 60, 170);
					d.Key(Keys.Escape);
				}

				Element[] made = d.Components;
				Assert.Equal(new[] { typeof(RectangleShape), typeof(RectangleShape), typeof(EllipseShape),
					typeof(PieShape), typeof(ArcShape), typeof(PolylineShape), typeof(PolylineShape),
					typeof(SplineShape), typeof(SplineShape) }, made.Select(e => e.GetType()).ToArray());
				Assert.Equal(made, d.Picture.Elements.Cast<Element>().ToArray());
				Near(new RectangleF(20, 20, 40, 50), made[0].Bounds);
				Assert.True(((RectangleShape)made[1]).Rounded);
				Assert.Equal(ShapeDrawAction.Edge, ((Shape)made[4]).DrawAction);
				Assert.Equal(new[] { true, false, true, false }, made.Skip(5).Select(e => ((MultiPointShape)e).Closed).ToArray());
				Assert.Equal(new[] { new Vector(20, 120), new Vector(70, 120), new Vector(50, 170) },
					((MultiPointShape)made[5]).Points.Cast<Vector>().ToArray());
				// The toolbox goes back to the pointer after each element is made.
				Assert.Null(d.Host.Toolbox.GetSelectedToolboxItem());
			}
		}

		[Fact]
		public void AClickWithABoxToolOrAPickedToolMakesADefaultSizeElement()
		{
			using (Designer d = new Designer())
			{
				d.Tool("Rectangle");
				// A click with no drag makes a 100 by 100 box; the click at (42,58) puts its
				// corner at (40,60).
				d.Click(42, 58);
				Near(new RectangleF(40, 60, 100, 100), d.Components[0].Bounds);

				// ToolPicked is what IToolboxUser gets when a tool is picked in the toolbox; the
				// element lands at (100,100), is selected, and the tool is cleared.
				d.Host.SelectTool("Ellipse");
				((IToolboxUser)d.Root).ToolPicked(d.Host.Toolbox.GetSelectedToolboxItem());
				Element picked = d.Components[1];
				Assert.IsType<EllipseShape>(picked);
				Near(new RectangleF(100, 100, 100, 100), picked.Bounds);
				Assert.Equal(new object[] { picked }, d.Selection);
				Assert.Null(d.Host.Toolbox.GetSelectedToolboxItem());
			}
		}

		[Fact]
		public void GridSettingsArePropertiesOfThePictureInTheDesigner()
		{
			using (Designer d = new Designer())
			{
				// The grid settings show as properties of the Picture and write through to the
				// root designer; Location and Rotation are not offered for it.
				PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(d.Picture);
				properties["GridColor"].SetValue(d.Picture, Color.Red);
				properties["GridSpacing"].SetValue(d.Picture, new FSize(20, 5));
				properties["GridVisible"].SetValue(d.Picture, false);
				Assert.Equal(Color.Red, d.Root.GridColor);
				Assert.Equal(new FSize(20, 5), d.Root.GridSpacing);
				Assert.False(d.Root.GridVisible);
				Assert.Null(properties["Location"]);
				Assert.Null(properties["Rotation"]);
			}
		}

		[Fact]
		public void CommandBarReachesTheActiveDesignerThroughConnect()
		{
			using (Designer d = new Designer())
			{
				vsCommandStatus off = vsCommandStatus.vsCommandStatusSupported;
				vsCommandStatus on = off | vsCommandStatus.vsCommandStatusEnabled;
				// CreateGroup is supported but disabled with nothing selected; zoom is always
				// enabled.
				Assert.Equal(off, d.Host.QueryStatus(ControlID.CreateGroup));
				Assert.Equal(on, d.Host.QueryStatus(ControlID.ZoomIn));
				d.Tool("Rectangle");
				d.Drag(10, 10, 50, 50);
				d.Tool("Ellipse");
				d.Drag(60, 10, 100, 50);
				// With both elements selected, CreateGroup is enabled and UnGroup is not.
				d.Invoke(StandardCommands.SelectAll);
				Assert.Equal(on, d.Host.QueryStatus(ControlID.CreateGroup));
				Assert.Equal(off, d.Host.QueryStatus(ControlID.UnGroup));

				// The group replaces both elements in the Picture and becomes the selection;
				// UnGroup puts the two back and removes the group from the container.
				Assert.True(d.Host.Exec(ControlID.CreateGroup, null));
				Group group = Assert.IsType<Group>(Assert.Single(d.Picture.Elements.Cast<Element>()));
				Assert.Equal(2, group.Elements.Count);
				Assert.Equal(new object[] { group }, d.Selection);
				Assert.Equal(on, d.Host.QueryStatus(ControlID.UnGroup));
				d.Host.Exec(ControlID.UnGroup, null);
				Assert.Equal(2, d.Picture.Elements.Count);
				Assert.DoesNotContain(group, d.Components);
			}
		}

		[Fact]
		public void AddNewPointsIsLatchedUntilDrawingModeEndsIt()
		{
			using (Designer d = new Designer())
			{
				d.Tool("Polyline");
				d.Click(10, 10);
				d.Click(50, 10);
				// Escape ends drawing, and the move off the line leaves the mouse at rest before
				// the command is queried.
				d.Key(Keys.Escape);
				d.Move(200, 200, MouseButtons.None);
				PolylineShape line = (PolylineShape)d.Components.Single();
				Assert.Equal(vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled,
					d.Host.QueryStatus(ControlID.AddNewPoints));

				// AddNewPoints stays latched and a click adds a point; RootMode releases it, after
				// which a click adds none.
				d.Host.Exec(ControlID.AddNewPoints, null);
				Assert.NotEqual((vsCommandStatus)0, d.Host.QueryStatus(ControlID.AddNewPoints) & vsCommandStatus.vsCommandStatusLatched);
				Assert.NotEqual((vsCommandStatus)0, d.Host.QueryStatus(ControlID.RootMode) & vsCommandStatus.vsCommandStatusEnabled);
				d.Click(90, 40);
				Assert.Equal(3, line.Points.Count);
				d.Host.Exec(ControlID.RootMode, null);
				Assert.Equal((vsCommandStatus)0, d.Host.QueryStatus(ControlID.AddNewPoints) & vsCommandStatus.vsCommandStatusLatched);
				d.Click(90, 90);
				Assert.Equal(3, line.Points.Count);
			}
		}

		[Fact]
		public void ConnectIgnoresOtherCommandsAndAnswersTheZoomLevel()
		{
			// Connect runs with no designer: another add-in's command stays unsupported, a
			// ShowHelp exec is not handled, and ZoomBox answers the level last passed to
			// CommandBarUtility.UpdateZoomLevel.
			Connect connect = new Connect();
			vsCommandStatus status = vsCommandStatus.vsCommandStatusUnsupported;
			object text = null;
			connect.QueryStatus("Other.AddIn.ZoomIn", vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
			Assert.Equal(vsCommandStatus.vsCommandStatusUnsupported, status);

			object varIn = null, varOut = null;
			bool handled = true;
			connect.Exec(Connect.ProgID + ".ZoomIn", vsCommandExecOption.vsCommandExecOptionShowHelp, ref varIn, ref varOut, ref handled);
			Assert.False(handled);
			CommandBarUtility.UpdateZoomLevel("42.00%");
			connect.Exec(Connect.ProgID + ".ZoomBox", vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled);
			Assert.True(handled);
			Assert.Equal("42.00%", varOut);
		}

		// Select and edit

		static Element[] Boxes(Designer d, string tool, params RectangleF[] boxes)
		{
			// Each box is drawn with a freshly picked tool, then the mouse moves 30 units past its
			// bottom-right with no button held, off the new box.
			foreach (RectangleF r in boxes)
			{
				d.Tool(tool);
				d.Drag(r.Left, r.Top, r.Right, r.Bottom);
				d.Move(r.Right + 30, r.Bottom + 30, MouseButtons.None);
			}
			return d.Components;
		}

		[Fact]
		public void SelectMoveResizeAndDeleteAnElement()
		{
			using (Designer d = new Designer())
			{
				// First box (20,20,80,40) and second box (150,20,50,50).
				Element[] made = Boxes(d, "Rectangle", new RectangleF(20, 20, 80, 40), new RectangleF(150, 20, 50, 50));
				d.Click(35, 30);
				Assert.Equal(new object[] { made[0] }, d.Selection);

				// Dragging the selected box by (41,58) puts its corner at (60,80), an offset of
				// (40,60), and reports a Location change.
				d.DragDrop(35, 30, 76, 88);
				Near(new RectangleF(60, 80, 80, 40), made[0].Bounds);
				Assert.True(d.Changed(made[0], "Location"));

				// The bottom-right handle, now at (140,120), dragged to (161,139) gives a 100 by
				// 60 box at the same corner.
				d.Drag(140, 120, 161, 139);
				Near(new RectangleF(60, 80, 100, 60), made[0].Bounds);

				// Delete removes the element from both the container and the Picture, and the
				// selection falls back to the Picture.
				d.Key(Keys.Delete);
				Assert.Equal(new[] { made[1] }, d.Components);
				Assert.Equal(new[] { made[1] }, d.Picture.Elements.Cast<Element>().ToArray());
				Assert.Equal(new object[] { d.Picture }, d.Selection);
			}
		}

		[Fact]
		public void ClickSelectsOneElementAndALassoOnlyTheEnclosedOnes()
		{
			using (Designer d = new Designer())
			{
				// Three 40 by 40 ellipses starting at x 20, 80 and 140.
				Element[] made = Boxes(d, "Ellipse", new RectangleF(20, 20, 40, 40),
					new RectangleF(80, 20, 40, 40), new RectangleF(140, 20, 40, 40));
				d.Click(30, 30);
				d.Click(90, 30);
				Assert.Equal(new object[] { made[1] }, d.Selection);

				// A lasso selects only elements it fully encloses: (10,10)-(130,70) takes the
				// first two, (10,10)-(100,70) only the first, and one over empty space selects the
				// Picture.
				d.Drag(10, 10, 130, 70);
				Assert.Equal(new object[] { made[0], made[1] }, d.Selection.OrderBy(e => ((Element)e).Location.X).ToArray());
				d.Drag(10, 10, 100, 70);
				Assert.Equal(new object[] { made[0] }, d.Selection);
				d.Drag(300, 300, 320, 320);
				Assert.Equal(new object[] { d.Picture }, d.Selection);
			}
		}

		[Fact]
		public void CtrlDragAddsACopyAndLeavesTheOriginal()
		{
			using (Designer d = new Designer())
			{
				Element original = Boxes(d, "Ellipse", new RectangleF(20, 20, 40, 40))[0];
				// Ctrl-dragging by (101,-1) puts the copy at (120,20) while the original stays
				// put; the copy is appended last and selected.
				d.DragDrop(30, 30, 131, 29, true);
				Element copy = Assert.Single(d.Components, e => e != original);
				Assert.IsType<EllipseShape>(copy);
				Near(new RectangleF(20, 20, 40, 40), original.Bounds);
				Near(new RectangleF(120, 20, 40, 40), copy.Bounds);
				Assert.Equal(new object[] { copy }, d.Selection);
				Assert.Equal(new[] { original, copy }, d.Picture.Elements.Cast<Element>().ToArray());
			}
		}

		[Fact]
		public void AGrabHandleResizesAgainstTheOppositeCornerAndEscapeRestores()
		{
			using (Designer d = new Designer())
			{
				Element box = Boxes(d, "Rectangle", new RectangleF(20, 20, 80, 40))[0];
				// The top-left handle dragged from (20,20) to (1,9) moves the corner to (0,10)
				// while the bottom-right stays at (100,60).
				d.Drag(20, 20, 1, 9);
				Near(new RectangleF(0, 10, 100, 50), box.Bounds);
				Assert.True(d.Changed(box, "Size"));

				// A second resize from the bottom-right handle is undone by Escape before the
				// release.
				d.Down(100, 60);
				d.Move(150, 90);
				Near(new RectangleF(0, 10, 150, 80), box.Bounds);
				d.Key(Keys.Escape);
				d.Up(150, 90);
				Near(new RectangleF(0, 10, 100, 50), box.Bounds);
			}
		}

		[Fact]
		public void TheSpinAdornmentRotatesAndShears()
		{
			using (Designer d = new Designer())
			{
				// Two 80 by 40 boxes with centres at (80,160) and (280,160).
				Element[] made = Boxes(d, "Rectangle", new RectangleF(40, 140, 80, 40), new RectangleF(240, 140, 80, 40));
				// the rotation arrow runs right from the centre, the shear arrow up
				d.Click(50, 150);
				// From the rotation arrow right of the first centre to a point straight below it
				// turns the box 90 degrees.
				d.Drag(150, 160, 80, 250);
				Assert.Equal(90f, made[0].Rotation, 3);
				Assert.True(d.Changed(made[0], "Rotation"));

				d.Click(250, 150);
				// a click on the rotation arrow, without a move, does not rotate
				d.Click(350, 160);
				Assert.Equal(0f, made[1].Rotation);
				// Dragging sideways from the shear arrow above the second centre shears it and
				// leaves Rotation at 0.
				d.Drag(280, 90, 300, 90);
				Assert.NotEqual(0f, made[1].Shearing);
				Assert.True(d.Changed(made[1], "Shearing"));
				Assert.Equal(0f, made[1].Rotation);
			}
		}

		[Fact]
		public void PointsOfAPolylineMoveAddAndSnapToTheGrid()
		{
			using (Designer d = new Designer())
			{
				d.Tool("Polyline");
				d.Click(20, 20);
				d.Click(100, 20);
				d.Click(100, 80);
				d.Key(Keys.Escape);
				d.Move(300, 300, MouseButtons.None);
				PolylineShape line = (PolylineShape)d.Components.Single();
				d.Host.Exec(ControlID.AddNewPoints, null);
				// In add mode, dragging the point at (100,20) moves it to (140,30), and the click
				// at (60,100) inserts a point between the second and third.
				d.Drag(100, 20, 140, 30);
				d.Click(60, 100);
				Assert.Equal(new[] { new Vector(20, 20), new Vector(140, 30), new Vector(60, 100), new Vector(100, 80) },
					line.Points.Cast<Vector>().ToArray());
				Assert.True(d.Changed(line, "Points"));

				d.Host.Exec(ControlID.RootMode, null);
				// With 25-unit spacing each point goes to its nearest grid point: (140,30) to
				// (150,25), (60,100) to (50,100), (100,80) to (100,75).
				d.Root.GridSpacing = new FSize(25, 25);
				d.Host.Exec(ControlID.SnapPointsToGrid, null);
				Assert.Equal(new[] { new Vector(25, 25), new Vector(150, 25), new Vector(50, 100), new Vector(100, 75) },
					line.Points.Cast<Vector>().ToArray());

				// Escape during a drag on a transformed shape, then another click, keeps its reference
				line.Rotation = 30;
				d.Host.Exec(ControlID.AddNewPoints, null);
				d.Down(200, 200);
				d.Key(Keys.Escape);
				d.Up(200, 200);
				d.Click(220, 200);
				Assert.Equal(TransformationReferenceType.Center, line.TransformationReference.Type);
			}
		}

		[Fact]
		public void AlignAndSizeToGridSnapTheBounds()
		{
			using (Designer d = new Designer())
			{
				Element box = Boxes(d, "Rectangle", new RectangleF(20, 20, 80, 40))[0];
				// AlignToGrid moves the corner from (20,20) to (25,25) and keeps the size;
				// SizeToGrid then takes 80 to 75 and 40 to 50.
				d.Root.GridSpacing = new FSize(25, 25);
				d.Invoke(StandardCommands.AlignToGrid);
				Near(new RectangleF(25, 25, 80, 40), box.Bounds);
				d.Invoke(StandardCommands.SizeToGrid);
				Near(new RectangleF(25, 25, 75, 50), box.Bounds);
				Assert.True(d.Changed(box, "Size"));
			}
		}

		[Fact]
		public void ZOrderCommandsReorderTheElements()
		{
			using (Designer d = new Designer())
			{
				Element[] made = Boxes(d, "Rectangle", new RectangleF(20, 20, 40, 40),
					new RectangleF(80, 20, 40, 40), new RectangleF(140, 20, 40, 40));
				// After Boxes the newest element is at the front, so BringToFront is not
				// available.
				MenuCommand front = d.Host.MenuCommands.FindCommand(StandardCommands.BringToFront);
				Assert.True(front.OleStatus == 0 || !front.Enabled, "the last element is at the front");
				// The first box goes to the front, back to the start, one step forward, then one
				// step forward and one back to where it was.
				d.Click(25, 25);
				d.Invoke(StandardCommands.BringToFront);
				Assert.Equal(new[] { made[1], made[2], made[0] }, d.Picture.Elements.Cast<Element>().ToArray());
				Assert.True(d.Changed(d.Picture, "Elements"));
				d.Invoke(StandardCommands.SendToBack);
				Assert.Equal(made, d.Picture.Elements.Cast<Element>().ToArray());
				d.Invoke(StandardCommands.BringForward);
				Assert.Equal(new[] { made[1], made[0], made[2] }, d.Picture.Elements.Cast<Element>().ToArray());
				d.Invoke(StandardCommands.BringForward);
				d.Invoke(StandardCommands.SendBackward);
				Assert.Equal(new[] { made[1], made[0], made[2] }, d.Picture.Elements.Cast<Element>().ToArray());

				// SelectAll selects the three elements; sorting by x gives them in the order they
				// were made.
				d.Invoke(StandardCommands.SelectAll);
				Assert.Equal(made, d.Selection.Cast<Element>().OrderBy(e => e.Location.X).ToArray());
			}
		}

		[Fact]
		public void CutThenPasteRestoresAnEqualElement()
		{
			using (Designer d = new Designer())
			{
				RectangleShape cut = (RectangleShape)Boxes(d, "Rounded Rectangle", new RectangleF(20, 20, 80, 40))[0];
				// Cut removes the element from the container and the Picture.
				d.Invoke(StandardCommands.Cut);
				Assert.Empty(d.Components);
				Assert.Equal(0, d.Picture.Elements.Count);

				// Each Paste adds an equal, distinct rounded rectangle with its own site name; the
				// last one is selected, and both sit in the Picture in paste order.
				d.Invoke(StandardCommands.Paste);
				d.Invoke(StandardCommands.Paste);
				Element[] pasted = d.Components;
				Assert.Equal(2, pasted.Length);
				foreach (RectangleShape e in pasted)
				{
					Assert.NotSame(cut, e);
					Assert.True(e.Rounded);
					Near(cut.Bounds, e.Bounds);
				}
				Assert.NotEqual(pasted[0].Site.Name, pasted[1].Site.Name);
				Assert.Equal(new object[] { pasted[1] }, d.Selection);
				Assert.Equal(pasted, d.Picture.Elements.Cast<Element>().ToArray());
			}
		}

		[Fact]
		public void AGroupIsCopiedWithItsChildrenAndUngroupRestoresThem()
		{
			using (Designer d = new Designer())
			{
				Element[] made = Boxes(d, "Ellipse", new RectangleF(20, 20, 40, 40), new RectangleF(80, 20, 40, 40));
				d.Invoke(StandardCommands.SelectAll);
				d.Host.Exec(ControlID.CreateGroup, null);
				Group group = (Group)d.Selection.Single();
				// The group spans both ellipses, (20,20) to (120,60), measured relative to the
				// Picture.
				Near(new RectangleF(20, 20, 100, 40), group.GetRelativeBounds(d.Picture));
				Assert.True(d.Changed(d.Picture, "Elements"));

				// Pasting a copied group puts the new group's children in the container;
				// ungrouping the copy yields elements with the original bounds.
				d.Invoke(StandardCommands.Copy);
				d.Invoke(StandardCommands.Paste);
				Group copy = (Group)d.Selection.Single(e => e is Group);
				Assert.NotSame(group, copy);
				Assert.Subset(new HashSet<Element>(d.Components), new HashSet<Element>(copy.Elements.Cast<Element>()));
				d.Host.Selection.SetSelectedComponents(new object[] { copy });
				d.Host.Exec(ControlID.UnGroup, null);
				Assert.Equal(made.Select(e => e.Bounds), d.Selection.Cast<Element>().Select(e => e.Bounds).OrderBy(r => r.X));
				Assert.DoesNotContain(copy, d.Components);

				// Ungrouping the original restores its children at their first bounds, leaving
				// four elements in the Picture.
				d.Host.Selection.SetSelectedComponents(new object[] { group });
				d.Host.Exec(ControlID.UnGroup, null);
				Assert.Equal(made, d.Selection.Cast<Element>().OrderBy(e => e.Location.X).ToArray());
				Assert.Equal(new RectangleF(20, 20, 40, 40), made[0].GetRelativeBounds(d.Picture));
				Assert.Equal(4, d.Picture.Elements.Count);
			}
		}

		[Fact]
		public void ZoomKeepsThePictureInTheMiddleOfTheViewPortInPlace()
		{
			using (Designer d = new Designer())
			{
				Control view = d.View;
				int ruler = d.Root.Grid.RulerThickness;
				// The middle of the viewport, leaving out the rulers on the top and left and the
				// scroll bars on the right and bottom.
				Vector middle = new Vector(ruler + (view.ClientSize.Width - ruler - view.Controls.OfType<VScrollBar>().Single().Width) / 2f,
					ruler + (view.ClientSize.Height - ruler - view.Controls.OfType<HScrollBar>().Single().Height) / 2f);
				Vector p = d.Root.PointDeviceToPicture(middle);
				d.Host.Exec(ControlID.ZoomIn, null);
				// The Picture point under that middle must stay under it after ZoomIn.
				Assert.True((d.Root.PointPictureToDevice(p) - middle).Length < 0.01, "moved to " + d.Root.PointPictureToDevice(p));
			}
		}
	}
}

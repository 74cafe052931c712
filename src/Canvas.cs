/*
 * A Windows Forms control that shows a Picture, can fit that picture into its client area, and
 * keeps the autoscroll size in step with the picture's transformed bounds. Each mouse move is
 * stored, and only the latest one is raised as IdleMouseMove once the application goes idle.
 * Drag-over events are converted to client coordinates and passed on at once through
 * ClientDragOver. After the drag point moves, ClientIdleDragOver also fires once on the next
 * Display.Updating. A drop clears the drag state and unhooks that updating handler before
 * ClientDragDrop is raised.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace TorraNor.Drawing
{
	public class Canvas : UserControl, IDisplaySurface
	{
		/// <summary>
		/// Fills the control with BackColor, or tiles BackgroundImage over DisplayRectangle with
		/// the tiles anchored at that rectangle's corner rather than at the graphics origin.
		/// </summary>
		internal static void DrawControlBackground(Control c, Graphics g)
		{
			if (c.BackgroundImage == null)
			{
				g.Clear(c.BackColor);
			}
			else
			{
				using (TextureBrush brush = new TextureBrush(c.BackgroundImage))
				{
					// Brush.Transform returns a copy, so the translated matrix has to be assigned
					// back for the offset to take effect.
					System.Drawing.Drawing2D.Matrix transform = brush.Transform;
					Rectangle r = c.DisplayRectangle;
					transform.Translate(r.X, r.Y);
					brush.Transform = transform;
					g.FillRectangle(brush, r);
				}
			}
		}
		private Picture picture;
		private bool autoSize;
		private VerticalAlignment verticalAlignment;
		private bool dragging;
		private bool idleSet;
		private bool updatingSet;
		private MouseEventArgs savedMouseMove;
		private DragEventArgs savedDragOver;
		private EventHandler idleHandler;
		private EventHandler updatingHandler;
		[Category("Mouse"), Description("A mouse move event provider that filters out redundant and excessive mouse events, improving performance.")]
		public event MouseEventHandler IdleMouseMove;
		internal event DragEventHandler ClientDragOver;
		internal event DragEventHandler ClientIdleDragOver;
		internal event DragEventHandler ClientDragDrop;
		public Canvas()
		{
			AllowDrop = true;
			BackColor = Color.FromKnownColor(KnownColor.Window);
			// Because of Opaque and AllPaintingInWmPaint, no background is erased for this
			// control; OnPaint has to cover the whole area.
			SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.StandardDoubleClick | ControlStyles.AllPaintingInWmPaint, true);
			idleHandler = new EventHandler(ApplicationIdle);
			updatingHandler = new EventHandler(DisplayUpdating);
			verticalAlignment = VerticalAlignment.Top;
			updatingScrollSize = false;
		}
		[DefaultValue(null)]
		[Category("Picture"), Description("The Picture displayed by this Canvas.")]
		public Picture Picture
		{
			get
			{	
				return picture;
			}
			set
			{
				if (picture == value)
					{ return; }
				// An old picture is detached only if it still points at this canvas; the field is
				// cleared first, so code run by its Control setter already sees this canvas
				// without a picture.
				if (picture != null && picture.Control == this)
				{
					Picture oldPicture = picture;
					picture = null;
					oldPicture.Control = null;
				}
				picture = value;
				if (picture != null)
				{
					picture.Control = this;
				}
				Invalidate();
			}
		}
		private bool updatingScrollSize;
		internal void UpdateScrollSize()
		{
			// Setting AutoScrollMinSize can start a layout, and OnLayout calls back here; the
			// updatingScrollSize flag stops that recursion.
			if (picture == null || (! AutoScroll) || updatingScrollSize)
			{
				return;
			}
			updatingScrollSize = true;
			try
			{
				System.Drawing.Size pictureSize = Size.Ceiling(picture.TransformedBounds.Size);
				// A margin is added on both sides, e.g. a picture of 100.3 by 50 becomes 101 by
				// 50, and with a 5 by 5 margin the minimum size is 111 by 60.
				AutoScrollMinSize = new Size(
					pictureSize.Width + (AutoScrollMargin.Width * 2),
					pictureSize.Height + (AutoScrollMargin.Height * 2));
				picture.UpdateScrollOffset(this);
			}
			finally
			{
				updatingScrollSize = false;
			}
		}

		[DefaultValue(false)]
		[Category("Picture"), Description("Specifies whether the Picture is automatically scaled and moved to fit within this Canvas.")]
		public bool AutoSizePicture
		{
			get
			{
				return autoSize;
			}
			set
			{
				if (value == autoSize)
					{ return; }
				autoSize = value;
				SizePicture();
			}
		}

		[DefaultValue(VerticalAlignment.Top)]
		[Category("Picture"), Description("Specifies the vertical alignment of the Picture when AutoSizePicture is true.")]
		public VerticalAlignment PictureVerticalAlignment
		{
			get
			{
				return verticalAlignment;
			}
			set
			{
				if (value == verticalAlignment)
					{ return; }
				verticalAlignment = value;
				SizePicture();
			}
		}

		private void SizePicture()
		{
			if (this.Picture == null || (! autoSize))
				{ return; }
			// Very small picture bounds or a very small client area leave the picture unchanged,
			// even though autoSize is on.
			RectangleF originalBounds = this.Picture.DeviceBounds;
			// If the picture's source is too small, then this would result in infinite scaling.
			if (originalBounds.Width < 10 || originalBounds.Height < 10)
				{ return; }
			float viewWidth = this.ClientSize.Width;
			float viewHeight = this.ClientSize.Height;
			// If the canvas is too small, then this would result in infinite scaling.
			if (viewWidth < 10 || viewHeight < 10)
				{ return; }
			this.Picture.ResetTransformation();
			float pictureRatio = originalBounds.Width / originalBounds.Height;
			float viewRatio = viewWidth / viewHeight;
			float left, top;
			// Example: a 200 by 100 picture (ratio 2) in a 300 by 300 view gets height 150, and
			// with Center alignment its bounds are (0, 75, 300, 150).
			if (pictureRatio > viewRatio)
			{
				// The picture is wider than the view.
				float height = viewWidth / pictureRatio;
				float vertical = viewHeight - height;
				left = 0;
				top = 0;
				switch (verticalAlignment)
				{
					case VerticalAlignment.Top:
						top = 0;
						break;
					case VerticalAlignment.Center:
						top = vertical / 2;
						break;
					case VerticalAlignment.Bottom:
						top = vertical;
						break;
				}
				this.Picture.DeviceBounds = new RectangleF(left, top, viewWidth, height);
			}
			else if (viewRatio > pictureRatio)
			{
				// The view is wider than the picture.
				float width = viewHeight * pictureRatio;
				float horizontal = viewWidth - width;
				this.Picture.DeviceBounds = new RectangleF(horizontal / 2, 0, width, viewHeight);
			}
			else
			{
				// When the ratios are equal, only a uniform scale is applied after the reset.
				this.Picture.Scaling = new Scaling(viewWidth / originalBounds.Width);
			}
		}
		/// <summary>
		/// The canvas owns its current picture and disposes it along with itself.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && picture != null)
				{ picture.Dispose(); }
			base.Dispose(disposing);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			SizePicture();
		}
		protected override void OnLayout(LayoutEventArgs levent)
		{
			// The scroll size is set before base layout runs, so the base layout uses the new
			// AutoScrollMinSize.
			UpdateScrollSize();
			base.OnLayout(levent);
		}
		protected override void OnMouseDown(MouseEventArgs e)
		{
			// A press or release drops any pending move, so an older position is not raised
			// afterwards as an idle move.
			savedMouseMove = null;
			base.OnMouseDown(e);
		}
		protected override void OnMouseMove(MouseEventArgs e)
		{
			// Each move overwrites the saved one, and the idle handler is attached at most once
			// per idle cycle.
			savedMouseMove = e;
			if (! idleSet)
			{
				idleSet = true;
				Application.Idle += idleHandler;
			}
			base.OnMouseMove(e);
		}
		protected override void OnMouseUp(MouseEventArgs e)
		{
			savedMouseMove = null;
			base.OnMouseUp(e);
		}
		/// <summary>
		/// The handler detaches itself, so each registration delivers at most one IdleMouseMove,
		/// carrying the newest saved position.
		/// </summary>
		private void ApplicationIdle(object sender, EventArgs e)
		{
			idleSet = false;
			Application.Idle -= idleHandler;
			if (savedMouseMove != null)
			{
				this.OnIdleMouseMove(savedMouseMove);
				savedMouseMove = null;
			}
		}
		protected virtual void OnIdleMouseMove(MouseEventArgs e)
		{
			MouseEventHandler handler = IdleMouseMove;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		[Browsable(false)]
		public bool Dragging
		{
			get { return dragging; }
		}
		protected override void OnDragEnter(DragEventArgs drgevent)
		{
			dragging = true;
			savedDragOver = null;
			base.OnDragEnter(drgevent);
		}
		protected override void OnDragOver(DragEventArgs drgevent)
		{
			// Handlers set the effect on the client copy, which is then written back to the real
			// event.
			DragEventArgs clientEvent = CreateClientDragEvent(drgevent);
			this.OnClientDragOver(clientEvent);
			drgevent.Effect = clientEvent.Effect;
			if (! updatingSet)
			{
				// An idle notice is scheduled only if none is pending and the client point differs
				// from the last one seen, so repeated drag-overs at the same point schedule
				// nothing.
				if (savedDragOver == null || savedDragOver.X != clientEvent.X || savedDragOver.Y != clientEvent.Y)
				{
					updatingSet = true;
					Display.Updating += updatingHandler;
				}
			}
			savedDragOver = clientEvent;
			base.OnDragOver(drgevent);
		}
		private void DisplayUpdating(object sender, EventArgs e)
		{
			// This fires with the latest saved drag event and then unhooks itself until the point
			// moves again.
			if (savedDragOver != null)
			{
				OnClientIdleDragOver(savedDragOver);
			}
			updatingSet = false;
			Display.Updating -= updatingHandler;
		}
		protected virtual void OnClientDragOver(DragEventArgs drgevent)
		{
			DragEventHandler handler = ClientDragOver;
			if (handler != null)
			{
				handler(this, drgevent);
			}
		}
		protected virtual void OnClientIdleDragOver(DragEventArgs drgevent)
		{
			DragEventHandler handler = ClientIdleDragOver;
			if (handler != null)
			{
				handler(this, drgevent);
			}
		}
		protected override void OnDragLeave(EventArgs e)
		{
			dragging = false;
			// The updating handler may still be attached here; with savedDragOver cleared, it only
			// detaches itself when it runs.
			savedDragOver = null;
			base.OnDragLeave(e);
		}
		protected override void OnDragDrop(DragEventArgs drgevent)
		{
			dragging = false;
			savedDragOver = null;
			// The pending updating callback is dropped before the drop is forwarded, so no idle
			// drag-over arrives after the drop.
			updatingSet = false;
			Display.Updating -= updatingHandler;
			base.OnDragDrop(drgevent);
			DragEventArgs clientEvent = CreateClientDragEvent(drgevent);
			OnClientDragDrop(clientEvent);
			drgevent.Effect = clientEvent.Effect;
		}
		protected virtual void OnClientDragDrop(DragEventArgs drgevent)
		{
			DragEventHandler handler = ClientDragDrop;
			if (handler != null)
			{
				handler(this, drgevent);
			}
		}
		private DragEventArgs CreateClientDragEvent(DragEventArgs drgevent)
		{
			// Drag events give screen coordinates, while client handlers expect coordinates
			// relative to this control.
			Point mousePoint = this.PointToClient(new Point(drgevent.X, drgevent.Y));
			// Mono's drag and drop gives no key state: take the Ctrl key (8) from the keyboard.
			int keyState = drgevent.KeyState | ((ModifierKeys & Keys.Control) != 0 ? KeyState.Control : 0);
			return new DragEventArgs(drgevent.Data, keyState, mousePoint.X, mousePoint.Y, drgevent.AllowedEffect, drgevent.Effect);
		}
		protected override void OnPaint(PaintEventArgs e)
		{
			if (this.picture == null)
			{
				// With a picture set, nothing here paints the background; everything is left to
				// base.OnPaint and its Paint handlers.
				DrawControlBackground(this, e.Graphics);
			}
			base.OnPaint(e);
		}
	}
}

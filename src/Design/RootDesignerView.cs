/*
 * Hosts the design surface: a Picture named "View" holds the edited picture plus a duplicates
 * picture, draws the grid as its background and selection adornments as its overlay, and maps
 * zoom, pan and scroll bars onto the view's transformation. Setters and view changes call
 * InvalidateOverlay, which sets overlayChanged and updateWindow. On the next overlay draw,
 * ComputeClipRegion adds the bounds of the previous adornments, and DrawOverlay rebuilds the
 * adornment list, updates the scroll bars and paints. HitTest then works on that rebuilt list, so
 * hits reflect the last drawn overlay. Initialize must run before the view shows the picture or
 * Duplicates returns a value.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using TorraNor.Drawing.CommandBarAddIn;

namespace TorraNor.Drawing.Design
{
	internal class RootDesignerView : RootDesignerViewBase
	{
		/// <summary>
		/// Both scroll bars use the fixed range 0..scrollValueMax, and positions are scaled
		/// proportionally into and out of the window rectangle.
		/// </summary>
		private const int scrollValueMax = 0x3FFFFFFF;
		/// <summary>
		/// Padding in device pixels. UpdateWindow converts it to child units and adds it around the
		/// picture bounds.
		/// </summary>
		private const float boundsPad = 20f;

		#region Cursors
		/// <summary>
		/// Loaded once, when the type is first used, from the cursor resources embedded in this
		/// assembly.
		/// </summary>
		public static Cursor SelectCursor = LoadCursor("Select");
		public static Cursor DefaultCursor = LoadCursor("Default");
		public static Cursor RotateCursor = LoadCursor("Rotate");
		public static Cursor ShearCursor = LoadCursor("Shear");
		public static Cursor MovePointCursor = LoadCursor("MovePoint");

		/// <summary>
		/// Reads the embedded resource "TorraNor.Drawing.Design.&lt;name&gt;.cur" and closes the
		/// stream in the finally block after the Cursor is built.
		/// </summary>
		private static Cursor LoadCursor(string name)
		{
			// This version doesn't leave the cursor image file locked.
			//
			string path = "TorraNor.Drawing.Design." + name + ".cur";
			System.IO.Stream s = null;
			Cursor cursor = null;
			try {
				s = typeof(RootDesignerView).Assembly.GetManifestResourceStream(path);
				cursor = new Cursor(s);
			}
			finally {
				if (s != null) {
					s.Close();
				}
			}
			return cursor;
		}
		#endregion
		#region Designer
		private RootDesigner designer;
		#endregion
		#region Adornments
		/// <summary>
		/// Rebuilt by AddAdornments on each overlay change and drawn in list order. The hit tests
		/// scan it backwards, so later additions win.
		/// </summary>
		private ArrayList adornments;
		#endregion
		#region Grid
		private Grid grid;
		#endregion
		#region View
		private Picture view;
		/// <summary>
		/// Second child of view, recreated by each Initialize call.
		/// </summary>
		private Picture duplicates;
		#endregion
		#region Adornment Display
		private bool spinAdornmentVisible;
		private bool selectionAdornmentVisible;
		private bool lassoAdornmentVisible;
		private bool pointAdornmentVisible;
		private bool pointAdornmentHighlightTwo;
		/// <summary>
		/// When true, a single PointAdornment covers designer.GrabPoints. Otherwise each selected
		/// MultiPointShape gets its own.
		/// </summary>
		private bool pointAdornmentUseDesignerPoints;
		private int pointAdornmentSelection;
		/// <summary>
		/// Dirty flag for the overlay. It is set by InvalidateOverlay and WindowOffset and cleared
		/// at the end of AddAdornments, so the adornments are rebuilt once per invalidation.
		/// </summary>
		private bool overlayChanged;
		#endregion
		#region Spin
		private SpinAdornment spinAdornment;
		#endregion
		#region ScrollBar
		private HScrollBar hScrollBar;
		private VScrollBar vScrollBar;
		/// <summary>
		/// Scroll extent in picture coordinates: the union of the padded picture bounds, the origin
		/// and the visible area.
		/// </summary>
		private RectangleF window;
		/// <summary>
		/// Requests a scroll bar recompute on the next overlay draw.
		/// </summary>
		private bool updateWindow;
		/// <summary>
		/// Set while UpdateScrollBar writes Value, so the ValueChanged handlers don't pan back in
		/// response.
		/// </summary>
		private bool updatingScrollBars;
		private bool scrolling;
		#endregion
		#region Status Bar
		/// <summary>
		/// Union of the multi-selection bounds in Picture coordinates, cached by AddAdornments and
		/// SelectionBounds and reused by ZoomToSelected.
		/// </summary>
		private RectangleF enclosingBounds;
		#endregion
		#region Misc
		/// <summary>
		/// OnResize sets no clip rectangle until InitLayout has run.
		/// </summary>
		private bool laidOut;
		#endregion

		public RootDesignerView(RootDesigner designer)
		{
			hScrollBar = new HScrollBar();
			vScrollBar = new VScrollBar();
			this.SuspendLayout();

			// The horizontal bar stops short by the vertical bar's width so the two bars don't
			// overlap in the corner.
			hScrollBar.Top = this.Bottom - hScrollBar.Height;
			hScrollBar.Width = this.Width - vScrollBar.Width;
			hScrollBar.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
			hScrollBar.Minimum = 0;
			hScrollBar.Maximum = scrollValueMax;
			hScrollBar.ValueChanged += new EventHandler(hScrollBar_ValueChanged);
			hScrollBar.Scroll += new ScrollEventHandler(scrollBar_Scroll);

			vScrollBar.Left = this.Right - vScrollBar.Width;
			vScrollBar.Height = this.Height - hScrollBar.Height;
			vScrollBar.Anchor = AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
			vScrollBar.Minimum = 0;
			vScrollBar.Maximum = scrollValueMax;
			vScrollBar.ValueChanged += new EventHandler(vScrollBar_ValueChanged);
			vScrollBar.Scroll += new ScrollEventHandler(scrollBar_Scroll);
			this.Controls.Add(vScrollBar);
			this.Controls.Add(hScrollBar);
			this.ResumeLayout(false);
			updateWindow = false;

			this.AllowDrop = true;

			this.designer = designer;
			adornments = new ArrayList();
			grid = new Grid(this);

			// initialize view
			view = new Picture();
			view.Name = "View";
			view.Control = this;
			// Absolute reference at the origin, so the Zoom and Pan math works from an
			// untransformed page.
			view.TransformationReference = TransformationReference.CreateAbsolute(Vector.Empty);
			view.ComputeClipRegion += new DrawEventHandler(ComputeClipRegion);
			view.DrawBackground += new DrawEventHandler(DrawBackground);
			view.DrawOverlay += new DrawEventHandler(DrawOverlay);
			overlayChanged = false;

			// initialize adornments
			selectionAdornmentVisible = true;
			spinAdornmentVisible = true;
			lassoAdornmentVisible = true;
			pointAdornmentVisible = false;
			spinAdornment = new SpinAdornment(this);
		}

		/// <summary>
		/// Replaces all of view's children with the picture followed by a fresh duplicates picture.
		/// The offset puts the page origin at the viewport's top-left, past the rulers.
		/// </summary>
		public void Initialize(Picture picture)
		{
			view.Elements.Clear();
			view.Elements.Add(picture);

			duplicates = new Picture();
			view.Elements.Add(duplicates);

			view.Offset = view.VectorDeviceToPage((Vector) ViewPort.Location);
		}

		/// <summary>
		/// The base is disposed first. The null checks let repeated calls skip the grid and view
		/// once they are released.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			if (grid != null) {
				grid.Dispose();
				grid = null;
			}
			if (view != null) {
				view.Dispose();
				view = null;
			}
		}

		public Picture Picture
		{
			get
			{
				return designer.Picture;
			}
		}

		public Grid Grid
		{
			get
			{
				return grid;
			}
		}

		/// <summary>
		/// Changing the unit resets zoom and pan, because both are expressed in page units.
		/// </summary>
		public GraphicsUnit PageUnit
		{
			get
			{
				return view.PageUnit;
			}
			set
			{
				if (view.PageUnit == value)
					return;

				view.PageUnit = value;
				Zoom = Scaling.Identity;
				Pan = Vector.Empty;
				InvalidateAll();
			}
		}

		public float PageScale
		{
			get
			{
				return view.PageScale;
			}
			set
			{
				if (view.PageScale == value)
					return;

				view.PageScale = value;
				Zoom = Scaling.Identity;
				Pan = Vector.Empty;
				InvalidateAll();
			}
		}

		/// <summary>
		/// Finds the page point at the viewport centre and keeps only the offset that the old
		/// scaling about that centre didn't produce. It then applies the new scaling about the same
		/// centre, so the zoom pivots there and any extra pan survives.
		/// </summary>
		public Scaling Zoom
		{
			get
			{
				return view.Scaling;
			}
			set
			{
				if (view.Scaling == value)
					return;

				RectangleF viewPort = ViewPort;
				Vector viewCenter = view.VectorDeviceToPage((Vector) viewPort.Location + new Vector(viewPort.Width, viewPort.Height) / 2);
				ScalingTranslation oldZoom =
					ScalingTranslation.FromScalingReference(view.Scaling, viewCenter);
				Vector deltaOffset = view.Offset / view.Scaling - oldZoom.Offset / oldZoom.Scaling;
				view.ResetTransformation();
				view.Offset = deltaOffset;
				view.TransformBy(ScalingTranslation.FromScalingReference(value, viewCenter));
				InvalidateAll();

				UpdateZoomDisplay();
			}
		}

		/// <summary>
		/// Fits r into the viewport using the smaller of the two axis scales, so all of r shows.
		/// For example, scales of 2 and 6 both become 2, and the 0.95 factor gives 1.9. The offset
		/// is chosen so that center * scaling + offset equals the viewport centre.
		/// </summary>
		public void ZoomTo(RectangleF r)
		{
			RectangleF viewPort = view.RectangleDeviceToPage(ViewPort);
			ScalingTranslation st = new ScalingTranslation(r, viewPort);
			if (st.ScaleX < st.ScaleY) {
				st.ScaleY = st.ScaleX;
			} else {
				st.ScaleX = st.ScaleY;
			}

			Vector center = (Vector) r.Location + new Vector(r.Size) / 2;

			view.ResetTransformation();
			view.Scaling = st.Scaling * 0.95;
			view.Offset = -(center * view.Scaling - new Vector(viewPort.Size) / 2)
				+ (Vector) viewPort.Location;

			InvalidateAll();

			UpdateZoomDisplay();
		}

		/// <summary>
		/// With one selection, the element's pixel bounds are mapped back to Picture coordinates
		/// through the inverse matrix. With several, the enclosingBounds cached by the last overlay
		/// rebuild is used. The Picture itself and empty bounds are ignored.
		/// </summary>
		public void ZoomToSelected()
		{
			ISelectionService selSvc = designer.SelectionService;
			if (selSvc.SelectionCount == 1) {
				Element el = selSvc.PrimarySelection as Element;
				if (el == null || el == this.Picture)
					return;
				ZoomTo(this.Picture.GetChildToDeviceMatrix().Inverse *
					(RectangleF) el.PixelBounds);
				return;
			}
			if (enclosingBounds.Width > 0f && enclosingBounds.Height > 0f) {
				ZoomTo(enclosingBounds);
				return;
			}

			// nothing selected
		}

		/// <summary>
		/// Uses only the X scale. For example, 1.5 shows as "150.00%".
		/// </summary>
		internal void UpdateZoomDisplay()
		{
			CommandBarUtility.UpdateZoomLevel(string.Format("{0:F2}%", view.Scaling.X * 100f));
		}

		/// <summary>
		/// The usable drawing area in device pixels. Scroll bar sizes are subtracted whether or not
		/// the bars are visible. For example, an 800x600 client area with 17-pixel bars and
		/// 20-pixel rulers gives location (20,20) and size 763x563.
		/// </summary>
		private RectangleF ViewPort
		{
			get
			{
				Vector offset = Vector.Empty;
				FSize size = (FSize) ClientSize;
				size.Width -= vScrollBar.Width;
				size.Height -= hScrollBar.Height;
				if (grid.RulersVisible) {
					int t = grid.RulerThickness;
					size.Width -= t;
					size.Height -= t;
					offset = new Vector(t, t);
				}
				return new RectangleF(offset, size);
			}
		}

		private RectangleF VisibleArea
		{
			get
			{
				return view.RectangleDeviceToChild(ViewPort);
			}
		}

		public Vector Pan
		{
			get
			{
				return (Vector) VisibleArea.Location;
			}
			set
			{
				if (SetPan(value)) {
					InvalidateOverlay();
				}
			}
		}

		/// <summary>
		/// Places the child-space point value at the viewport's top-left: the offset is the
		/// viewport origin in page units minus scaling times value. It returns false when nothing
		/// changes, so callers skip invalidation.
		/// </summary>
		private bool SetPan(Vector value)
		{
			Vector p = view.VectorDeviceToPage((Vector) ViewPort.Location);
			Vector newOffset = p - view.Scaling * value;
			if (view.Offset == newOffset)
				return false;
			view.Offset = newOffset;
			InvalidateGrid();
			return true;
		}

		/// <summary>
		/// Pan measured from window's top-left, the same origin the scroll bar values use.
		/// </summary>
		private Vector WindowOffset
		{
			get
			{
				return Pan - (Vector) window.Location;
			}
			set
			{
				if (!scrolling) {
					scrolling = true;
				}
				if (SetPan(value + (Vector) window.Location)) {
					if (!overlayChanged) {
						// If we can compute the clip region here, the following
						// line can be deleted.
						view.Invalidate();

						overlayChanged = true;
					}
				}
			}
		}

		public Picture Duplicates
		{
			get
			{
				return duplicates;
			}
		}

		public bool SelectionAdornmentVisible
		{
			get
			{
				return selectionAdornmentVisible;
			}
			set
			{
				if (selectionAdornmentVisible == value)
					return;

				selectionAdornmentVisible = value;
				InvalidateOverlay();
			}
		}

		public bool SpinAdornmentVisible
		{
			get
			{
				return spinAdornmentVisible;
			}
			set
			{
				if (spinAdornmentVisible == value)
					return;

				spinAdornmentVisible = value;
				InvalidateOverlay();
			}
		}

		public bool LassoAdornmentVisible
		{
			get
			{
				return lassoAdornmentVisible;
			}
			set
			{
				if (lassoAdornmentVisible == value)
					return;

				lassoAdornmentVisible = value;
				InvalidateOverlay();
			}
		}

		/// <summary>
		/// Turning point editing on hides the other three adornments. Turning it off makes all
		/// three visible again, whatever they were before.
		/// </summary>
		public bool PointAdornmentVisible
		{
			get
			{
				return pointAdornmentVisible;
			}
			set
			{
				if (pointAdornmentVisible == value)
					return;

				pointAdornmentVisible = value;
				if (value) {
					selectionAdornmentVisible = false;
					spinAdornmentVisible = false;
					lassoAdornmentVisible = false;
				} else {
					selectionAdornmentVisible = true;
					spinAdornmentVisible = true;
					lassoAdornmentVisible = true;
				}

				InvalidateOverlay();
			}
		}

		/// <summary>
		/// This and the next two setters don't invalidate, so a change shows only after the next
		/// InvalidateOverlay.
		/// </summary>
		public bool PointAdornmentHighlightTwo
		{
			get
			{
				return pointAdornmentHighlightTwo;
			}
			set
			{
				pointAdornmentHighlightTwo = value;
			}
		}

		public bool PointAdornmentUseDesignerPoints
		{
			get
			{
				return pointAdornmentUseDesignerPoints;
			}
			set
			{
				pointAdornmentUseDesignerPoints = value;
			}
		}

		public int PointAdornmentSelection
		{
			get
			{
				return pointAdornmentSelection;
			}
			set
			{
				pointAdornmentSelection = value;
			}
		}

		public void AllAdornmentsInvisible()
		{
			selectionAdornmentVisible = false;
			spinAdornmentVisible = false;
			lassoAdornmentVisible = false;
			pointAdornmentVisible = false;
			InvalidateOverlay();
		}

		public void DefaultAdornmentsVisible()
		{
			selectionAdornmentVisible = true;
			spinAdornmentVisible = true;
			lassoAdornmentVisible = true;
			pointAdornmentVisible = false;
			InvalidateOverlay();
		}

		/// <summary>
		/// Reading this overwrites the enclosingBounds cache that ZoomToSelected relies on.
		/// </summary>
		public RectangleF SelectionBounds
		{
			get
			{
				enclosingBounds = RectangleF.Empty;
				foreach (Element el in designer.SelectedElements) {
					enclosingBounds = UnionEnclosingBounds(enclosingBounds, el);
				}
				return enclosingBounds;
			}
		}

		protected override bool IsInputKey(Keys keyData)
		{
			return designer.IsInputKey(keyData);
		}

		/// <summary>
		/// The clip rectangle leaves out only the rulers, not the scroll bars as ViewPort does. A
		/// zero or negative size keeps the previous clip.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);

			InvalidateOverlay();

			if (!laidOut)
				return;

			FSize size = (FSize) ClientSize;
			Vector offset = Vector.Empty;
			if (grid.RulersVisible) {
				int t = grid.RulerThickness;
				size.Width -= t;
				size.Height -= t;
				offset = new Vector(t, t);
			}
			RectangleF bounds = new RectangleF(offset, size);
			if (bounds.Width > 0f && bounds.Height > 0f) {
				view.ClipRectangle = view.RectangleDeviceToPage(bounds);
			}
		}

		protected override void InitLayout()
		{
			base.InitLayout();
			laidOut = true;
		}

		internal override void ClearLasso()
		{
			base.ClearLasso();
		}

		#region View Notifications
		private void InvalidateAll()
		{
			InvalidateOverlay();
			InvalidateGrid();
		}

		/// <summary>
		/// Only the first call per draw cycle invalidates the view. It also schedules a scroll bar
		/// recompute.
		/// </summary>
		public void InvalidateOverlay()
		{
			if (!overlayChanged) {
				view.Invalidate();
				overlayChanged = true;
				updateWindow = true;
			}
		}

		public void InvalidateGrid()
		{
			view.Invalidate(new Rectangle(0, 0, ClientSize.Width, ClientSize.Height));
		}
		#endregion
		#region View Drawing
		/// <summary>
		/// Runs only while the overlay is dirty, so the list still holds the previous adornments
		/// and their old pixels get repainted.
		/// </summary>
		private void ComputeClipRegion(object sender, DrawEventArgs e)
		{
			if (!overlayChanged)
				return;

			foreach (Adornment a in adornments) {
				e.UnionClipRegion(a.PixelBounds);
			}
		}

		private void DrawBackground(object sender, DrawEventArgs e)
		{
			grid.Draw(e);
		}

		/// <summary>
		/// Adornments are rebuilt first, which also widens the clip with their new bounds. The
		/// scroll bars are updated next. Painting is skipped if the clip is empty or every
		/// adornment kind is hidden.
		/// </summary>
		private void DrawOverlay(object sender, DrawEventArgs e)
		{
			AddAdornments(e);

			if (updateWindow) {
				UpdateWindow();
			}

			if (e.ClipRectangle.IsEmpty)
				return;
			if (!selectionAdornmentVisible &&
				!spinAdornmentVisible &&
				!lassoAdornmentVisible &&
				!pointAdornmentVisible)
				return;

			Graphics g = e.Graphics;
			g.SmoothingMode = SmoothingMode.None;
			g.PixelOffsetMode = PixelOffsetMode.Default;

			g.PageUnit = GraphicsUnit.Display;
			g.PageScale = 1.0f;

			// the compositing quality makes a huge difference in the drawing performance
			// since a lot of transparent stuff is being drawn on the screen
			//
			if (!this.Lassoing && !this.Dragging)
				g.CompositingQuality = CompositingQuality.GammaCorrected;
			else
				g.CompositingQuality = CompositingQuality.HighSpeed;

			// view.ClipRectangle is in page units, so it is scaled to device pixels to match the
			// display-unit Graphics set above.
			g.SetClip(view.ClipRectangle * view.GetPageToDeviceScaling());
			try {
				foreach (Adornment a in adornments) {
                    // An exception from one adornment's Draw is swallowed, so the rest of the list
                    // still draws.
                    try
                    {
                        a.Draw(g);
                    }
                    catch
                    {
                    }
				}
			} finally {
				g.ResetClip();
			}
		}
		#endregion
		#region Adornments
		/// <summary>
		/// While lassoing, the enclosed result is used and there is no primary selection. With more
		/// than one element, each gets an enclosed adornment and the group gets one sizable frame
		/// and spin. A single element gets its own spin and sizable adornment. allowed is the
		/// intersection of every element's operations, except the Picture's.
		/// </summary>
		private void AddAdornments(DrawEventArgs e)
		{
			if (!overlayChanged)
				return;

			adornments.Clear();

			IComponent primarySelection;
			ICollection elements;
			if (!this.Lassoing) {
				primarySelection = (IComponent) designer.SelectionService.PrimarySelection;
				elements = designer.SelectedElements;
			} else {
				primarySelection = null;
				elements = designer.EnclosedResult;
			}

			bool willEnclose = elements.Count > 1;
			enclosingBounds = RectangleF.Empty;
			float rotationAngle = 0f;
			float shearAngle = 0f;
			DesignerOperations allowed = DesignerOperations.All;
			foreach (Element element in elements) {
				if (element == this.Picture)
					continue;

				allowed &= ElementDesigner.AllowedOperations(element);

				if (willEnclose) {
					enclosingBounds = UnionEnclosingBounds(enclosingBounds, element);
					if (!this.Lassoing && element == primarySelection) {
						FMatrix m = element.GetElementToAncestorMatrix(this.Picture);
						rotationAngle = (float) m.RotationAngle;
						shearAngle = (float) m.ShearAngle;
					}
				} else {
					if (spinAdornmentVisible
						&& !this.Lassoing
						&& (allowed & DesignerOperations.Rotate) != 0) {
						spinAdornment.Initialize(element);
						designer.ReferencePoint = spinAdornment.ReferencePoint;
						designer.ReferenceAngle = spinAdornment.RotationAngle;
						designer.ShearAngle = spinAdornment.ShearAngle;
						AddAdornment(spinAdornment, e);
					}
				}

				if (selectionAdornmentVisible) {
					AddAdornment(CreateAdornment(element, primarySelection, willEnclose), e);
				}

				if (pointAdornmentVisible && !pointAdornmentUseDesignerPoints && element is MultiPointShape) {
					AddAdornment(
						new PointAdornment(
							(MultiPointShape) element,
							pointAdornmentHighlightTwo,
							pointAdornmentSelection),
							e
						);
				}
			}

			// For a group, the spin centre comes from designer.ReferenceType. Rotation and shear
			// are taken from the primary selection's matrix relative to the Picture, or stay 0 if
			// none matched.
			if (willEnclose) {
				if (!this.Lassoing && spinAdornmentVisible && (allowed & DesignerOperations.Rotate) != 0) {
					switch (designer.ReferenceType) {
						case ReferenceType.PrimarySelection:
							spinAdornment.Initialize(primarySelection as Element);
							designer.ReferencePoint = spinAdornment.ReferencePoint;
							break;
						case ReferenceType.Center:
							spinAdornment.Initialize(enclosingBounds, rotationAngle, shearAngle);
							designer.ReferencePoint = spinAdornment.ReferencePoint;
							break;
						case ReferenceType.Absolute:
							if (designer.ConstantSpinLength) {
								spinAdornment.Initialize(designer.ReferencePoint, rotationAngle, shearAngle);
							} else {
								spinAdornment.Initialize(enclosingBounds, designer.ReferencePoint, rotationAngle, shearAngle);
							}
							break;
					}
					designer.ReferenceAngle = spinAdornment.RotationAngle;
					designer.ShearAngle = spinAdornment.ShearAngle;
					AddAdornment(spinAdornment, e);
				}

				if (selectionAdornmentVisible) {
					AddAdornment(new SizableAdornment(
						this.Picture.GetChildToDeviceMatrix() * enclosingBounds, enclosingBounds, allowed), e);
				}
			}

			if (pointAdornmentVisible && pointAdornmentUseDesignerPoints) {
				AddAdornment(
					new PointAdornment(designer.GrabPoints, this.Picture.GetChildToDeviceMatrix()), e);
			}

			if (Lassoing) {
				if (lassoAdornmentVisible) {
					AddAdornment(new Lasso(LassoRectangle), e);
				}
			} else {
				if (willEnclose) {
					UpdateStatusBar(enclosingBounds);
				} else {
					UpdateStatusBar(primarySelection);
				}
			}

			overlayChanged = false;
		}

		/// <summary>
		/// A zero-sized accumulator is treated as empty. Otherwise RectangleF.Union with (0,0,0,0)
		/// would pull in the origin: Empty plus (10,10,5,5) would give (0,0,15,15) instead of
		/// (10,10,5,5).
		/// </summary>
		private RectangleF UnionEnclosingBounds(RectangleF enclosingBounds, Element element)
		{
			RectangleF r = element.GetRelativeBounds(this.Picture);
			if (enclosingBounds.Width == 0f && enclosingBounds.Height == 0f)
				return r;

			return RectangleF.Union(enclosingBounds, r);
		}

		private Adornment CreateAdornment(
			Element element, IComponent primarySelection, bool willEnclose)
		{
			if (willEnclose) {
				return new EnclosedAdornment(element, element == primarySelection);
			} else {
				return new SizableAdornment(element, element.GetRelativeBounds(this.Picture));
			}
		}

		/// <summary>
		/// Non-elements and the Picture itself leave the status bar unchanged.
		/// </summary>
		internal void UpdateStatusBar(IComponent c)
		{
			Element element = c as Element;
			if (element == null || element == this.Picture)
				return;
			UpdateStatusBar(element.GetRelativeBounds(this.Picture));
		}

		/// <summary>
		/// Rounds each edge with CoordMath.Round and writes nothing when designer.DTE is null.
		/// </summary>
		private void UpdateStatusBar(RectangleF r)
		{
			int left = CoordMath.Round(r.X);
			int top = CoordMath.Round(r.Y);
			int width = CoordMath.Round(r.Width);
			int height = CoordMath.Round(r.Height);
			if (designer.DTE != null)
				designer.DTE.StatusBar.SetXYWidthHeight(left, top, width, height);
		}

		/// <summary>
		/// The new adornment's pixel bounds join the current draw's clip region, so its new
		/// position is painted.
		/// </summary>
		private void AddAdornment(Adornment a, DrawEventArgs e)
		{
			adornments.Add(a);
			e.UnionClipRegion(a.PixelBounds);
		}
		#endregion
		#region Scrolling
		/// <summary>
		/// If the visible area or the picture bounds are empty, it returns with updateWindow still
		/// set, so the next overlay draw retries.
		/// </summary>
		private void UpdateWindow()
		{
			if (!updateWindow)
				return;

			updatingScrollBars = true;

			// visible area
			RectangleF visible = VisibleArea;
			// extant
			RectangleF extant = view.Bounds;
			if (visible.Width <= 0 || visible.Height <= 0 || extant.IsEmpty) {
				updatingScrollBars = false;
				return;
			}

			float pad = (float) view.VectorDeviceToChild(new Vector(boundsPad, 0)).Length;
			extant = RectangleF.Inflate(extant, pad, pad);
			// The union with Empty pulls the origin into window. For example, extant
			// (100,100,50,50) with a pad of 20 becomes (80,80,90,90), and then (0,0,170,170).
			window = RectangleF.Union(extant, RectangleF.Empty);
			window = RectangleF.Union(window, visible);

			UpdateScrollBar(hScrollBar, window.Left, window.Right, visible.Width, visible.Left);
			UpdateScrollBar(vScrollBar, window.Top, window.Bottom, visible.Height, visible.Top);

			// A lone visible bar stretches the full edge. When both show, they leave the corner
			// free.
			if (vScrollBar.Visible && hScrollBar.Visible) {
				// overlap obscured area
				hScrollBar.Width = this.Width - vScrollBar.Width;
				vScrollBar.Height = this.Height - hScrollBar.Height;
			}
			else if (vScrollBar.Visible && !hScrollBar.Visible) {
				vScrollBar.Height = this.Height;
			}
			else if (!vScrollBar.Visible && hScrollBar.Visible) {
				hScrollBar.Width = this.Width;
			}
			updatingScrollBars = false;
			updateWindow = false;
		}

		/// <summary>
		/// Hides the bar when the window fits in the visible span. For example, with window
		/// 0..1000, visible 250 and current 500, LargeChange is a quarter of scrollValueMax and
		/// Value is half of it. SmallChange is 1% of LargeChange, and negative positions clamp to
		/// 0.
		/// </summary>
		private void UpdateScrollBar(ScrollBar bar, float min, float max, float visible, float current)
		{
			float d = max - min;
			if (d == 0 || d <= visible) {
				bar.Visible = false;
				return;
			}

			bar.Visible = true;
			bar.LargeChange = (int) Math.Ceiling(visible / d * scrollValueMax);
			bar.SmallChange = bar.LargeChange / 100;

			float cPrime = (current - min) / d * scrollValueMax;
			bar.Value = (int) (cPrime < 0 ? 0 : cPrime);
		}
		#endregion
		#region HitTest
		/// <summary>
		/// Newest adornments are tested first. hitAdornment is set only for grab handle, frame,
		/// rotation and shear hits. If no adornment hits, the picture's own element hit test
		/// decides.
		/// </summary>
		public HitResult HitTest(Point p, out Element hitElement, out Adornment hitAdornment)
		{
			hitElement = null;
			hitAdornment = null;

			int i = adornments.Count;
			while (i-- > 0) {
				ElementAdornment a = adornments[i] as ElementAdornment;
				if (a != null) {
					HitResult hitResult = a.GetHitTest(p);
					if (hitResult != HitResult.None) {
						hitElement = a.Element;
						if (hitResult.Type == HitType.GrabHandle ||
							hitResult.Type == HitType.SelectionFrame ||
							hitResult.Type == HitType.RotationAdornment ||
							hitResult.Type == HitType.ShearAdornment)
							hitAdornment = a;
						return hitResult;
					}
				}
			}

			Picture.HitTestResult result = this.Picture.ElementHitTest(p);
			if (result.Element != null) {
				hitElement = result.Element;
				return HitResult.Element;
			}

			return HitResult.None;
		}

		/// <summary>
		/// hitIndex stays -1 unless some PointAdornment reports a hit.
		/// </summary>
		public HitResult HitTestPointAdornment(Point p, out int hitIndex)
		{
			hitIndex = -1;

			int i = adornments.Count;
			while (i-- > 0) {
				PointAdornment a = adornments[i] as PointAdornment;
				if (a != null) {
					HitResult hitResult = a.GetHitTest(p, out hitIndex);
					if (hitResult != HitResult.None) {
						return hitResult;
					}
				}
			}

			return HitResult.None;
		}
		#endregion
		#region Scrolling
		/// <summary>
		/// Inverts the UpdateScrollBar mapping (Value / scrollValueMax times window width) and
		/// keeps the current vertical window offset.
		/// </summary>
		private void hScrollBar_ValueChanged(object sender, EventArgs e)
		{
			if (updatingScrollBars)
				return;
			float x = hScrollBar.Value * window.Width / scrollValueMax;
			WindowOffset = new Vector(x, WindowOffset.Y);
		}

		private void scrollBar_Scroll(object sender, ScrollEventArgs e)
		{
			if (e.Type == ScrollEventType.EndScroll) {
				scrolling = false;
			}
		}

		private void vScrollBar_ValueChanged(object sender, EventArgs e)
		{
			if (updatingScrollBars)
				return;
			float y = vScrollBar.Value * window.Height / scrollValueMax;
			WindowOffset = new Vector(WindowOffset.X, y);
		}
		#endregion
	}
}

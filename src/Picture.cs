using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using TorraNor.Drawing.Design;
using TorraNor.Drawing.Styles;
using TorraNor.Drawing.Properties;

namespace TorraNor.Drawing
{
	/// <summary>
	/// Top-level composite for elements in a interactive vector graphics drawing.  Should be added to a
	/// DisplaySurface component for interactive display.
	/// </summary>
	/// <remarks>Picture is meant for interactive, tool oriented applications.  For applications needing simple
	/// drawing capabilities, consider the command-oriented Figure in the TorraNor.Drawing.Command namespace.</remarks>
	[ToolboxItemFilter("System.Windows.Forms", ToolboxItemFilterType.Allow)]
	[Designer(typeof(PictureDesigner))]
	[Designer(typeof(RootDesigner), typeof(IRootDesigner))]
	public class Picture : Composite, ISupportInitialize
	{
		internal const string ToolboxFilter = "TorraNor.Drawing.Picture";

#region Events

		private static readonly int ComputeClipRegionEvent = ElementEventHelper.Register(EventTypes.Draw, "ComputeClipRegion", typeof(Picture));
		private static readonly int DrawBackgroundEvent = ElementEventHelper.Register(EventTypes.Draw, "DrawBackground", typeof(Picture));
		private static readonly int DrawOverlayEvent = ElementEventHelper.Register(EventTypes.Draw, "DrawOverlay", typeof(Picture));
		private static readonly DrawEventArgs StaticDrawEventArgs = new DrawEventArgs();

#endregion

		/// <summary>
		/// The appSettings key of the .config file that overrides <see cref="DefaultDotsPerInch"/>.
		/// </summary>
		public const string Key_Appearance_DefaultDotsPerInch = "TorraNor.Drawing.Appearance.DefaultDotsPerInch";

		/// <summary>
		/// The default scaling for dots per inch.
		/// </summary>
		/// <remarks>Can be overridden in a .config file.  See <see cref="Key_Appearance_DefaultDotsPerInch"/>.</remarks>
		internal static readonly Scaling DefaultDotsPerInch = Scaling.FromFactor(AppConfig.GetLength(Key_Appearance_DefaultDotsPerInch, AppConfig.StandardScreenDpi));

		private StyleCollection styleDefinitions;
		private byte pageUnit = (byte)GraphicsUnit.Display;
		private float pageScale = 1.0f;

		/// <summary>
		/// Creates a default instance.
		/// </summary>
		public Picture()
		{
		}

		/// <summary>
		/// Creates a deep copy of another instance.
		/// </summary>
		/// <param name="original">The Picture to copy.</param>
		public Picture(Picture original)
			: base(original)
		{
			// The fields are copied directly instead of through SetPageUnitScale, so the children
			// already copied by the base constructor are not rescaled.
			this.pageUnit = (byte)original.PageUnit;
			this.pageScale = original.PageScale;
			original.CopyStyleDefinitions(this);
		}

		/// <summary>
		/// Dispose and release all resources.
		/// </summary>
		public override void Dispose()
		{
			if (styleDefinitions != null)
			{
				styleDefinitions.Dispose();
				// The field is nulled so a later read of StyleDefinitions creates a fresh
				// collection instead of returning a disposed one.
				styleDefinitions = null;
			}

			base.Dispose();
		}

		/// <summary>
		/// Copies the styles and style definitions to another composite.
		/// </summary>
		/// <param name="destination">The composite which will receive the style and style
		/// information.</param>
		public override void CopyStylesTo(Composite destination)
		{
			base.CopyStylesTo(destination);

			Picture destinationPicture = destination as Picture;
			if (destinationPicture == null)
				return;

			CopyStyleDefinitions(destinationPicture);
		}

		private void CopyStyleDefinitions(Picture destination)
		{
			// clear out any existing StyleDefinitions in the destination
			if (destination.styleDefinitions != null)
				destination.styleDefinitions.Clear();

			// if there are no StyleDefinitions to copy, we're done
			if (this.styleDefinitions == null)
				return;

			// copy all the StyleDefinitions to the destination
			foreach (Style style in styleDefinitions)
				destination.StyleDefinitions.Add(style.Clone());
		}

		protected internal override void AttachParent(Composite attaching)
		{
			// The base call runs first so PictureParent already refers to the new parent when the
			// page settings are synchronized.
			base.AttachParent(attaching);

			// page unit/scale may need to be resynchronized with the new parent.
			if (!flags.PictureInitializing)
				SynchronizePageUnitScale();
		}

		/// <summary>
		/// The list of Styles that can be referenced by any Element in the drawing surface.
		/// </summary>
		[Description("A collection of Style objects, any of which can be referenced by any Element within this Picture.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Category("Appearance")]
		public StyleCollection StyleDefinitions
		{
			get
			{
				if (styleDefinitions == null)
				{
					// Created lazily on first read; the parent is assigned so the collection knows
					// its owning Picture.
					styleDefinitions = new StyleCollection();
					StyleDefinitions.Parent = this;
				}

				return styleDefinitions;
			}
		}

		/// <summary>
		/// Indicates the unit of measure of the drawing canvas.
		/// </summary>
		[DefaultValue(GraphicsUnit.Display)]
		[Category("Page")]
		[Description("The unit of measure used for coordinates.")]
		[TypeConverter(typeof(GraphicsUnitConverter))]
		public GraphicsUnit PageUnit
		{
			get { return (GraphicsUnit)pageUnit; }
			set
			{
				// Only top-level Pictures take a unit directly. Nested Pictures copy their unit
				// and scale from the parent Picture.
				Check.Operation(parent == null, "PageUnit cannot be set on a Picture which has a parent. It can only be set on top-level Pictures.");
				// World is rejected because the page unit feeds the page-to-device scaling.
				Check.Argument(value != GraphicsUnit.World, "GraphicsUnit.World is not a valid unit.");

				SetPageUnitScale(value, pageScale);
			}
		}

		/// <summary>
		/// Scaling between world units and page units.
		/// </summary>
		[DefaultValue(1.0f)]
		[Category("Page")]
		[Description("The scaling between world units and page units. Has no effect if PageUnit is set to Display.")]
		public float PageScale
		{
			get { return pageScale; }
			set
			{
				Check.Operation(parent == null, "PageScale cannot be set on a Picture which has a parent. It can only be set on top-level Pictures.");

				SetPageUnitScale(this.PageUnit, value);
			}
		}

		private void SetPageUnitScale(GraphicsUnit unit, float scale)
		{
			// ignore if no change
			bool changed = false;
			// The old unit and scale are captured before they are overwritten, because the
			// conversion ratio needs both the old and the new settings.
			GraphicsUnit oldUnit = this.PageUnit;
			float oldScale = this.pageScale;
			if (PageUnit != unit)
			{
				this.pageUnit = (byte)unit;
				changed = true;
			}

			if (pageScale != scale)
			{
				pageScale = scale;
				changed = true;
			}

			// During BeginInit/EndInit the new values are stored but children are not converted
			// unless AlwaysScaleOnPageChange is set. A later call with the same values sees no
			// change and does not convert them either.
			if (!changed || (flags.PictureInitializing && !AlwaysScaleOnPageChange))
				return;

			Changed(ChangeType.Shape);
				
			// determine scaling between old page scale and new
			Scaling dpi = this.GetDotsPerInch();
			// This is the ratio of the old page-to-device factor to the new one. If the old
			// settings give 2 device pixels per unit and the new give 1, the ratio is 2, so a
			// coordinate of 5 becomes 10.
			Scaling oldToNewScaling = CoordMath.GetPageToDeviceScaling(oldUnit, oldScale, dpi) / CoordMath.GetPageToDeviceScaling(unit, scale, dpi);

			// This calls base.ConvertPage, not this.ConvertPage. This class's override calls back
			// into SetPageUnitScale, so calling it here would recurse.
			base.ConvertPage(unit, scale, oldToNewScaling);

			if (styleDefinitions != null && !oldToNewScaling.IsIdentity)
			{
				// convert any page-specific style info
				foreach (Style style in styleDefinitions)
					style.ScaleCoordinates(oldToNewScaling);
			}
		}

		public Scaling GetDotsPerInch()
		{
			Picture topPicture = GetTopPictureParent();
			if (topPicture == null)
				return Picture.DefaultDotsPerInch;

			// DPI comes from the control attached to the top Picture. Without a top Picture or a
			// control, the configured default is used.
			ControlProperty cp = (ControlProperty)topPicture.GetProperty(ControlProperty.Key);
			if (cp == null)
				return Picture.DefaultDotsPerInch;

			return cp.Dpi;
		}

		private Picture GetTopPictureParent()
		{
			// With no parent this is the top. Otherwise the walk follows Picture parents only, and
			// returns null if that chain ends before a parentless Picture is reached.
			if (parent == null)
				return this;

			for (Picture picture = PictureParent; picture != null; picture = picture.PictureParent)
			{
				if (picture.parent == null)
					return picture;
			}

			return null;
		}

		/// <summary>
		/// Gets the matrix which converts page coordinates to device coordinates.
		/// </summary>
		/// <returns>The matrix which converts page coordinates to device coordinates.</returns>
		public sealed override Scaling GetPageToDeviceScaling()
		{
			return CoordMath.GetPageToDeviceScaling(PageUnit, pageScale, GetDotsPerInch());
		}

		/// <summary>
		/// A parent's page change arrives here and is handled through SetPageUnitScale. This
		/// Picture computes its own ratio from its stored settings and ignores the passed
		/// conversion.
		/// </summary>
		protected internal override void ConvertPage(GraphicsUnit unit, float scale, Scaling conversion)
		{
			SetPageUnitScale(unit, scale);
		}

		/// <summary>
		/// Marks the beginning of the Picture component's initialization.
		/// </summary>
		public void BeginInit()
		{
			flags.PictureInitializing = true;
		}

		/// <summary>
		/// Marks the completion of the Picture component's initialization.
		/// </summary>
		public void EndInit()
		{
			flags.PictureInitializing = false;

			SynchronizePageUnitScale();
		}

		private void SynchronizePageUnitScale()
		{
			Picture parentPicture = this.PictureParent;
			if (parentPicture == null)
				return;

			if (PageScale != parentPicture.PageScale ||
				PageUnit != parentPicture.PageUnit)
			{
				SetPageUnitScale(parentPicture.PageUnit, parentPicture.PageScale);
			}
		}

		internal bool AlwaysScaleOnPageChange
		{
			get { return flags.AlwaysScaleOnPageChange; }
			set { flags.AlwaysScaleOnPageChange = value; }
		}

		public override Vector Location
		{
			get 
			{
				return UpdateInternalBounds().Location;
			}
			set { UpdateInternalBounds().Location = value; }
		}

		private bool ShouldSerializeLocation()
		{
			return UpdateInternalBounds().ShouldSerializeLocation();
		}

		private void ResetLocation()
		{
			UpdateInternalBounds().ResetLocation();
		}

		public override FSize Size
		{
			get 
			{
				return UpdateInternalBounds().Size;
			}
			set { UpdateInternalBounds().Size = value; }
		}

		private bool ShouldSerializeSize()
		{
			return UpdateInternalBounds().ShouldSerializeSize();
		}

		private void ResetSize()
		{
			UpdateInternalBounds().ResetSize();
		}

		public override RectangleF Bounds
		{
			get 
			{
				return UpdateInternalBounds().Bounds;
			}
			set 
			{
				UpdateInternalBounds().Bounds = value;
			}
		}

		/// <summary>
		/// Gets or sets the rectangular region to clip to display area down to.
		/// </summary>
		/// <remarks>If this value is empty, then the whole Picture is drawn.</remarks>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public RectangleF ClipRectangle
		{
			get
			{
				CompositeTransformProperty ctp = (CompositeTransformProperty)GetProperty(CompositeTransformProperty.Key);
				if (ctp == null)
					return System.Drawing.Rectangle.Empty;

				return ctp.ClipRectangle;
			}
			set
			{
				// Only a rectangle with both width and height zero clears the clip. A rectangle
				// with a single zero dimension is stored.
				if (value.Width == 0 && value.Height == 0)
				{
					CompositeTransformProperty ctp = (CompositeTransformProperty)GetProperty(CompositeTransformProperty.Key);
					if (ctp != null)
						ctp.ResetClip();
				}
				else
					this.CompositeTransformProperty.ClipRectangle = value;
			}
		}

		/// <summary>
		/// Gets or sets the rectangular region to erase before drawing.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public RectangleF EraseRectangle
		{
			get
			{
				// get the RectangleProperty from this Picture
				RectangleProperty rp = (RectangleProperty)GetProperty(RectangleProperty.Key);
				if (rp == null)
					return Rectangle.Empty; // no property

				return rp.RectangleF;
			}
			set
			{
				// if the region is empty, then remove the property
				if (value.Width == 0 && value.Height == 0)
				{
					RemoveProperty(RectangleProperty.Key);
					// This flag mirrors whether the RectangleProperty exists. PrepareDraw and Draw
					// test the flag, not the property.
					flags.EraseRectangle = false;
				}
				else
				{
					// modify the rectangle property
					RectangleProperty rp = (RectangleProperty)GetOrInsertProperty(RectangleProperty.Key);
					rp.RectangleF = value;
					flags.EraseRectangle = true;
				}
			}
		}

		public override FMatrix GetChildToParentMatrix()
		{
			return CompositeTransformProperty.GetChildToParentMatrix();
		}

		public override FMatrix GetParentToDeviceMatrix()
		{
			if (this.parent == null)
				return (FMatrix)GetPageToDeviceScaling();

			return base.GetParentToDeviceMatrix ();
		}

		internal sealed override TransformProperty GetTransformProperty()
		{
			return CompositeTransformProperty;
		}

		internal sealed override TransformProperty GetOrInsertTransformProperty()
		{
			return CompositeTransformProperty;
		}

		private CompositeTransformProperty UpdateInternalBounds()
		{
			CompositeTransformProperty ctp = this.CompositeTransformProperty;
			Check.Operation(ctp != null, "Cannot create CompositeTransformProperty.");

			// The bounds are recomputed only when flagged dirty. The flag is then cleared, so
			// repeated reads reuse the cached bounds until a change sets it again.
			if (flags.InternalBounds)
			{
				ctp.SetInternalBounds(ComputeInternalBounds());
				flags.InternalBounds = false;
			}

			return ctp;
		}

		private CompositeTransformProperty CompositeTransformProperty
		{
			get 
			{
				return (CompositeTransformProperty)GetOrInsertProperty(CompositeTransformProperty.Key);
			}
		}

		#region Display Control

		/// <summary>
		/// Gets/sets the display control for this Picture.
		/// </summary>
		/// <remarks>Most pictures will not explicitly set this value.  Applications should generally use the
		/// <see cref="TorraNor.Drawing.DisplaySurface"/> component.</remarks>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public Control Control
		{
			get
			{
				ControlProperty control = (ControlProperty)GetProperty(ControlProperty.Key);
				if (control == null)
					return null;

				return control.Control;
			}
			set
			{
				ControlProperty control = (ControlProperty)GetOrInsertProperty(ControlProperty.Key);
				// Assigning the same control again returns here, so its handlers are never
				// subscribed twice.
				if (control == null || control.Control == value)
					return;

				// remove event from old control
				if (control.Control != null)
					UnhookControl(control.Control);

				// The new value is stored before the null check, so assigning null also clears the
				// stored control.
				control.Control = value;

				// if control is null, we're done
				if (value == null)
				{
					// A TopBufferProperty is needed only while a control is attached. Invalidate
					// and UpdateControl use it.
					ResetProperty(TopBufferProperty.Key);
					return;
				}

				// if we're about to attach a control, then we want this Picture
				// to be updated as a top-level Picture.
				RemoveFromParent();

				// attach event handler
				value.Paint += new PaintEventHandler(ControlPaint);
				value.Resize += new EventHandler(ControlResize);
				value.MouseEnter += new EventHandler(ControlMouseEnter);
				value.MouseLeave += new EventHandler(ControlMouseLeave);
				value.MouseDown += new MouseEventHandler(ControlMouseDown);
				value.MouseUp += new MouseEventHandler(ControlMouseUp);
				value.Click += new EventHandler(ControlClick);
				value.Disposed += new EventHandler(ControlDisposed);

				// use the idle mouse move event, if available
				IDisplaySurface surface = value as IDisplaySurface;
				if (surface == null)
					value.MouseMove += new MouseEventHandler(ControlMouseMove);
				else
				{
					surface.IdleMouseMove += new MouseEventHandler(ControlMouseMove);
					// UnhookControl clears this back-reference only if the surface still points to
					// this Picture.
					surface.Picture = this;
				}

				// we need a TopBufferProperty for any Picture connected to a control.
				GetOrInsertProperty(TopBufferProperty.Key);

				// control updated
				Changed(ChangeType.Shape);
			}
		}

		private Vector ScrollPosition
		{
			get
			{
				ControlProperty control = (ControlProperty)GetProperty(ControlProperty.Key);
				if (control == null)
					return Vector.Empty;

				return control.ScrollPosition;
			}
			set
			{
				ControlProperty control = (ControlProperty)GetProperty(ControlProperty.Key);
				if (control == null)
					return;

				control.ScrollPosition = value;
			}
		}

		internal void UnhookControl(Control control)
		{
			// remove event handler
			IDisplaySurface surface = control as IDisplaySurface;
			// This uses the same IDisplaySurface test as the hookup, so the MouseMove or
			// IdleMouseMove subscription that was actually added is the one removed.
			if (surface == null)
				control.MouseMove -= new MouseEventHandler(ControlMouseMove);
			else
			{
				surface.IdleMouseMove -= new MouseEventHandler(ControlMouseMove);
				if (surface.Picture == this)
					surface.Picture = null;
			}

			control.Paint -= new PaintEventHandler(ControlPaint);
			control.Resize -= new EventHandler(ControlResize);
			control.MouseEnter -= new EventHandler(ControlMouseEnter);
			control.MouseLeave -= new EventHandler(ControlMouseLeave);
			control.MouseDown -= new MouseEventHandler(ControlMouseDown);
			control.MouseUp -= new MouseEventHandler(ControlMouseUp);
			control.Click -= new EventHandler(ControlClick);
			control.Disposed -= new EventHandler(ControlDisposed);

			// remove from update list, if it is in it
			if (this.flags.InDisplayUpdateList)
			{
				// This keeps a detached Picture out of the display update list.
				Display.UpdateListRemove(this);
				flags.InDisplayUpdateList = false;
			}
		}

		private void ControlMouseEnter(object sender, EventArgs args)
		{
			// The hover element is cleared on entering or leaving, so a Click right after re-entry
			// is not routed to a stale element.
			MouseOverElement = null;
			OnMouseEnter(args);
		}

		private void ControlMouseLeave(object sender, EventArgs args)
		{
			MouseOverElement = null;
			OnMouseLeave(args);
		}

		private void ControlMouseMove(object sender, MouseEventArgs args)
		{
			Element element;
			if (MouseEventHit(args, out element))
				element.OnMouseMove(args);
			else
				OnMouseMove(args);
		}

		private void ControlMouseUp(object sender, MouseEventArgs args)
		{
			Element element;
			if (MouseEventHit(args, out element))
				element.OnMouseUp(args);
			else
				OnMouseUp(args);
		}

		private void ControlMouseDown(object sender, MouseEventArgs args)
		{
			Element element;
			if (MouseEventHit(args, out element))
				element.OnMouseDown(args);
			else
				OnMouseDown(args);
		}

		private void ControlClick(object sender, EventArgs args)
		{
			// Click carries no coordinates. It goes to the element recorded by the last mouse
			// move, down or up hit test.
			Element element = MouseOverElement;
			if (element == null)
				OnClick(args);
			else
				element.OnClick(args);
		}

		private bool MouseEventHit(MouseEventArgs args, out Element hit)
		{
			// Disabled elements are skipped, and topLevel is false so the deepest nested element
			// receives the event. The public overload passes true.
			if (ElementHitTest(new Point(args.X, args.Y), true, out hit, false))
			{
				MouseOverElement = hit;
				return true;
			}

			MouseOverElement = null;
			return false;
		}

		private Element MouseOverElement
		{
			get
			{
				ControlProperty control = (ControlProperty)GetProperty(ControlProperty.Key);
				if (control == null)
					return null;

				return control.MouseOverElement;
			}
			set
			{
				ControlProperty control = (ControlProperty)GetProperty(ControlProperty.Key);
				if (control == null)
					return;

				control.MouseOverElement = value;
			}
		}

		#endregion

#region Events

		public event DrawEventHandler ComputeClipRegion
		{
			add { AddHandler(ComputeClipRegionEvent, value); }
			remove { RemoveHandler(ComputeClipRegionEvent, value); }
		}

		public event DrawEventHandler DrawBackground
		{
			add { AddHandler(DrawBackgroundEvent, value); }
			remove { RemoveHandler(DrawBackgroundEvent, value); }
		}

		public event DrawEventHandler DrawOverlay
		{
			add { AddHandler(DrawOverlayEvent, value); }
			remove { RemoveHandler(DrawOverlayEvent, value); }
		}

		#endregion

		protected override Element CloneCore()
		{
			return new Picture(this);
		}

		internal override void Changed(ChangeType type)
		{
			CompositeTransformProperty ctp = null;

			// if this is a ChildBounds/ChildShape message, don't notify a
			// parent if it's relative to a reference point.
			// also indicate that all cached info is invalid.
			if (type == ChangeType.ChildBounds || type == ChangeType.ChildShape)
			{
				ctp = this.CompositeTransformProperty;

				if (ctp != null &&
					ctp.ReferencePointUsed)
				{
					// A child change under a reference point moves this Picture's own bounds, so
					// it is reported as Bounds.
					type = ChangeType.Bounds;
				}
			}

			// the location/size needs to be updated if we are told an element
			// has changed location/size due to a reference point change.
			bool internalBounds = flags.InternalBounds;

			ChangeType notifyType;
			bool addToPrepareDrawList, addToUpdateList;

			// CompositeChanged may set InternalBounds. The value captured beforehand lets the
			// transform property be told only when that flag flips.
			if (flags.CompositeChanged(type, out notifyType, out addToPrepareDrawList, out addToUpdateList))
			{
				// if we're part of another picture, notify it of the change
				if (parent != null)
					parent.ChildChanged(this, notifyType, addToPrepareDrawList);
				else if (Control != null)
				{
					// notify the display if it needs to be updated
					if (addToUpdateList)
					{
						Display.UpdateListAdd(this);
						// The flag lets UnhookControl and ControlPaint remove the Picture from the
						// update list later.
						flags.InDisplayUpdateList = true;
					}

					// update the scrollbars if the size changed
					if (notifyType == ChangeType.ChildBounds)
					{
						Canvas canvas = this.Control as Canvas;
						if (canvas != null)
							canvas.UpdateScrollSize();
					}
				}
			}

			// if the bounds changed, notify the transform properties
			if (internalBounds != flags.InternalBounds)
			{
				// if the transform property wasn't accessed in change type evaluation, get it now
				if (ctp == null)
					ctp = this.CompositeTransformProperty;

				if (ctp != null)
					ctp.BoundsChanged();
			}
		}
		
		/// <summary>
		/// Assigns all direct children elements as shareable.
		/// </summary>
		/// <remarks>
		/// <para>This method also including padding the erase rectangle to ensure that all shadows, gradients, etc.
		/// are entirely erased.</para>
		/// <para>Makes the functionality of the Shareable property accessible to application level code.</para>
		/// </remarks>
		public void MakeElementsShareable()
		{
			foreach (Element element in elements)
				element.Shareable = true;

			// compute internal bounds
			RectangleF rect = UpdateInternalBounds().InternalBounds;
			// Inflating by 4 on every side turns 100x50 at (10,10) into 108x58 at (6,6).
			rect.Inflate(4.0f, 4.0f);
			EraseRectangle = rect;			
		}

		public void Invalidate(Rectangle rectangle)
		{
			// nothing to invalidate without a top buffer
			TopBufferProperty tbp = (TopBufferProperty)GetProperty(TopBufferProperty.Key);
			if (tbp == null)
				return;
			
			// An empty rectangle leaves the clip region as it is, but Changed still queues a
			// redraw.
			if (!rectangle.IsEmpty)
				tbp.UnionClipRegion(rectangle);

			Changed(ChangeType.PictureInvalidated);
		}

		public void Invalidate()
		{
			Invalidate(Rectangle.Empty);
		}

		private void ControlDisposed(object sender, EventArgs e)
		{
			// Setting Control to null unhooks every handler and drops the top buffer.
			Control = null;
		}

		private void ControlResize(object sender, EventArgs e)
		{
		}

		private void ControlPaint(object sender, PaintEventArgs e)
		{
			// remember if we were in the display update list, since
			// updating display resets this flag.
			bool wasInDisplayUpdateList = flags.InDisplayUpdateList;

			Control control = sender as Control;
			if (control == null)
				return;

			ScrollableControl scrollableControl = sender as ScrollableControl;
			// scroll offset may have changed independently of content
			if (scrollableControl != null &&
				scrollableControl.AutoScroll && ScrollPosition != scrollableControl.AutoScrollPosition)
				UpdateScrollOffset(scrollableControl);

			// update the control
			bool updated = UpdateControl(control, e);

			// only remove from update list if the update was successful
			if (updated)
			{
				// After a failed update the Picture stays in the list so it is drawn again later.
				if (wasInDisplayUpdateList)
					Display.UpdateListRemove(this);
			}
		}

		internal void UpdateScrollOffset(ScrollableControl sc)
		{
			// need to remove the transformation matrix because the transform
			// property's transformation is dependent on the Offset.
			Offset = Vector.Empty;

			// AutoScrollPosition is negative when scrolled. Scrolled 100 down with bounds at (0,0)
			// and no margin, it reads (0,-100) and the offset becomes (0,-100).
			Offset = new Vector(sc.AutoScrollPosition) - (Vector)TransformedBounds.Location + new Vector(sc.AutoScrollMargin);

			// The position is recorded so ControlPaint recomputes the offset only when the scroll
			// position differs.
			ScrollPosition = sc.AutoScrollPosition;
		}

		public void AnimationUpdate()
		{
			UpdateControl(this.Control, null);
		}

		private bool UpdateControl(Control control, PaintEventArgs e)
		{
			DrawContext drawContext = DrawContext.DefaultContext;
			// A paint that arrives during a display pass returns false without drawing, so the
			// Picture stays queued.
			if (drawContext.InDisplayPass)
				return false;

			// used to create a Graphics object to render to
			Graphics graphics = null;
			bool updated = false;

			try
			{
				TopBufferProperty buffer = (TopBufferProperty)GetProperty(TopBufferProperty.Key);

				// begin the new draw
				buffer.BeginDisplayPass(drawContext, control.ClientSize, false);
				// Once BeginDisplayPass has returned, the inner finally always ends or resets the
				// pass.
				updated = true;
				try
				{
					// disable erasing for infinite Pictures
					bool disableErase = false;
					if (buffer.IsInfinite)
					{
						// Erasing is disabled only around PrepareDraw for infinite buffers and is
						// popped before drawing.
						drawContext.PushDisableErase();
						disableErase = true;
					}

					// first set the page unit/scale on the DrawContext
					try
					{
						drawContext.SetPageUnitScale(this);

						// update any elements that need to prepare before they can draw
						PrepareDraw(drawContext);
					}
					finally
					{
						// Resetting in a finally keeps a throwing PrepareDraw from leaving the
						// page settings on the shared context.
						drawContext.ResetPageUnitScale();
					}

					if (disableErase)
						drawContext.PopFlags();

					// setup clip regions for the drawing event
					DrawEventArgs eventArgs = Picture.StaticDrawEventArgs;
					eventArgs.Initialize(control, this, buffer);
					OnComputeClipRegion(eventArgs);

					// queue the background to be filled if the clip region is not empty
					bool disablePrune = false;
					// The background and forced pruning apply only when there is a clip region to
					// paint.
					if (!buffer.IsEmpty)
					{
						OnDrawBackground(eventArgs);
						drawContext.PushForcePruneDraw();
						disablePrune = true;
					}

					// draw all the elements
					try
					{
						drawContext.SetPageUnitScale(this);
						updated = Draw(drawContext);
					}
					catch
					{
						// On failure the buffer is reset instead of ending the pass, so a partial
						// frame is not presented.
						updated = false;
					}
					drawContext.ResetPageUnitScale();

					if (updated)
					{
						// draw any overlays
						try
						{
							OnDrawOverlay(eventArgs);
						}
						catch
						{
							updated = false;
						}
					}

					eventArgs.Reset();

					if (disablePrune)
						drawContext.PopFlags();
				}
				finally
				{
					// set the paint region for the graphics object
					graphics = control.CreateGraphics();
					// The paint event's clip is added so areas Windows asks to repaint are copied
					// from the buffer even when nothing changed.
					if (e != null)
						buffer.UnionClipRegion(e.ClipRectangle);

					// terminate the DrawContext
					if (updated)
						buffer.EndDisplayPass(drawContext, graphics);
					else
						buffer.Reset();
				}
			}
			catch
			{
				// nothing to do
			}
			finally
			{
				if (graphics != null)
				{
					try
					{
						graphics.Dispose();
					}
					catch
					{
					}
				}

				// The shared default context is reset on every exit path, including failures.
				drawContext.ResetState();
			}

			return updated;
		}

		protected virtual void OnComputeClipRegion(DrawEventArgs drawArgs)
		{
			DrawEventHandler handler = FindHandler(Picture.ComputeClipRegionEvent) as DrawEventHandler;
			if (handler != null)
				handler(this, drawArgs);
		}

		protected virtual void OnDrawBackground(DrawEventArgs drawArgs)
		{
			DrawEventHandler handler = FindHandler(Picture.DrawBackgroundEvent) as DrawEventHandler;
			if (handler != null)
				handler(this, drawArgs);
			else
				drawArgs.DrawBackground();
		}

		protected virtual void OnDrawOverlay(DrawEventArgs drawArgs)
		{
			DrawEventHandler handler = FindHandler(Picture.DrawOverlayEvent) as DrawEventHandler;
			if (handler != null)
				handler(this, drawArgs);
		}

		internal sealed override void PrepareDraw(DrawContext context)
		{
			// The flags and styles pushed here are popped in the finally block in reverse order.
			ElementFlags childFlags = context.PushCompositePrepareDrawFlags(flags);
			if (styleDefinitions != null)
				context.PushStyles(styleDefinitions);

			// retrieve the new prepare draw list for this composite
			context.PrepareDrawListProperty = null;

			// The list was nulled just above so BeginPrepareDraw supplies this composite's list,
			// not one left over from another composite.
			BeginPrepareDraw(context);

			try
			{
				PrepareDrawListProperty dirty = context.PrepareDrawListProperty;

				// skip all processing if there's no prepare draw work to do
				if (!childFlags.PrepareDrawActions)
				{
					// clear flags for children, but not for composites
					if (dirty != null)
					{
						// The flags of dirty children are cleared even when nothing needs
						// preparing, so they do not stay flagged.
						for (int count = dirty.Count, index = 0; index < count; index++)
							dirty[index].ClearPrepareDrawFlags();
					}
					return;
				}

				// erase the background, if an erase rectangle has been defined,
				// and erasing has not been specifically disallowed.
				if (childFlags.EraseRectangle && childFlags.EraseActions)
				{
					// erase last pen position
					if (childFlags.PixelBounds)
						context.UnionEraseRegion(pixelBounds);

					context.UnionDrawRegion(GetTransformedEraseRectangle(context));
				}

				// prepare draw either all elements, or just the invalidated ones
				if (childFlags.PrepareDrawAll)
				{
					for (int count = elements.Count, index = 0; index < count; index++)
						elements[index].PrepareDraw(context);
				}
				else if (dirty != null)
				{
					for (int count = dirty.Count, index = 0; index < count; index++)
						dirty[index].PrepareDraw(context);
				}

				// perform any additional erasure necessary for top level composites
				if (dirty != null && !dirty.DeletedPixelBoundsIsEmpty)
					context.TopBufferProperty.UnionEraseRegion(dirty.DeletedPixelBounds);
			}
			finally
			{
				EndPrepareDraw(context);
				if (styleDefinitions != null)
					context.PopStyles();

				this.flags.ClearCompositePrepareDrawFlags();
				context.PopFlags();
			}
		}

		internal sealed override bool Draw(DrawContext context)
		{
			// this has to go above BeginDraw()
			ElementFlags childFlags = context.PushCompositeDrawFlags(flags);

			// prepare to draw
			BeginDraw(context);
			bool returnCode = true;
			try
			{
				// add elements to draw if no pruning, or if they fit into a clipping region
				bool prune = true;
				{
					// modify clipping region
					if (childFlags.PixelBounds)
					{
						// Pushed here and popped in the finally block. The accumulated bounds
						// become this composite's pixelBounds.
						context.PushParentPixelBounds();

						if (childFlags.EraseRectangle)
							context.UnionParentPixelBounds(GetTransformedEraseRectangle(context));
					}
					else if (childFlags.Prune)
						prune = context.IntersectsClipRegion(pixelBounds);
				}

				// draw all elements
				if ((childFlags.Draw && prune) || childFlags.PixelBounds)
				{
					int count = elements.Count;
					try
					{
						for (int index = 0; index < count; index++)
						{
							// Drawing stops at the first element that fails, and the composite
							// reports false.
							if (!elements[index].Draw(context))
							{
								returnCode = false;
								break;
							}
						}
					}
					catch
					{
						returnCode = false;
					}
				}
				else
				{
					// clear child draw flags
					if (flags.DrawActions)
					{
						// Children of a pruned composite have their draw flags cleared so no draw
						// stays pending.
						for (int count = elements.Count, index = 0; index < count; index++)
							elements[index].ClearDrawFlags();
					}
				}

				// restore clipping region and union it with the top buffer
				if (childFlags.PixelBounds)
					pixelBounds = context.ParentPixelBounds;
			}
			finally
			{
				if (childFlags.PixelBounds)
					context.PopParentPixelBounds();

				if (childFlags.ParentPixelBounds)
					context.UnionParentPixelBounds(pixelBounds);

				EndDraw(context);
				flags.ClearCompositeDrawFlags();
				context.PopFlags();
			}

			return returnCode;
		}

		private System.Drawing.Rectangle GetTransformedEraseRectangle(DrawContext context)
		{
			// The erase rectangle is transformed to device space and converted to an integer clip
			// rectangle.
			return CoordMath.RectangleToClipBounds(CoordMath.TransformRectangle(context.WorldToDeviceMatrix, EraseRectangle));
		}

		/// <summary>
		/// Returns the top-most Element at the <paramref name="point"/>, if one exists.
		/// </summary>
		public HitTestResult ElementHitTest(Point point)
		{
			Element element;
			if (ElementHitTest(point, false, out element, true))
				return new HitTestResult(element, point);

			return new HitTestResult(null, point);
		}

		private bool ElementHitTest(Point point, bool skipDisabled, out Element hitElement, bool topLevel)
		{
			// clear hitElement
			hitElement = null;

			// check for hit of any elements (top to bottom)
			int index = elements.Count; 
			// The search runs from last to first because later elements draw on top, so the first
			// hit is the topmost.
			while (--index >= 0)
			{
				Element element = elements[index];
				if (element.HitTest(point, skipDisabled, out hitElement))
				{
					// at top level, return the direct child instead of the nested hit element
					if (topLevel)
						hitElement = element;

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Tests elements to find if they are enclosed by <paramref name="rectangle"/>, and returns the list of enclosed elements
		/// in <paramref name="result"/>.
		/// </summary>
		/// <param name="rectangle">The bounding rectangle, in world coordinates, to test.</param>
		/// <param name="result">The object which will receive the list of element indexes that are enclosed.</param>
		public void EnclosedTest(RectangleF rectangle, ref EnclosedTestResult result)
		{
			// ensure the results collection is ready
			if (result == null)
				result = new EnclosedTestResult(this);
			else
			{
				result.Clear();
				// Clear also nulls Picture, so the Picture is assigned again after clearing.
				result.Picture = this;
			}

			// record the enclosing rectangle
			result.Rectangle = rectangle;

			// combine the parent transformations into one matrix
			FMatrix toDevice = GetChildToDeviceMatrix();

			// check for elements enclosed, starting from bottom-most elements
			for (int index = 0; index < elements.Count; index++)
			{
				Element element = elements[index];
				if (element.EnclosedTest(rectangle, toDevice))
					result.Add(index);
			}
		}

		public class HitTestResult
		{
			public HitTestResult(Element element, Point point)
			{
				this.element = element;
				this.point = point;
			}

			public Element Element
			{
				get { return element; }
			}

			public Point Point
			{
				get { return point; }
			}

			private Element element;
			private Point point;
		}

		public class EnclosedTestResult : System.Collections.ICollection
		{
			public EnclosedTestResult()
			{
				enclosed = new int[8];
			}

			public EnclosedTestResult(Picture picture)
				: this()
			{
				this.picture = picture;
			}

			public int Count
			{
				get { return count; }
			}

			public Picture Picture
			{
				get { return picture; }
				set { picture = value; }
			}

			public RectangleF Rectangle
			{
				get { return rectangle; }
				set { rectangle = value; }
			}

			internal void Add(int index)
			{
				if (enclosed.Length == count)
				{
					// Capacity doubles when full, 8 to 16.
					int[] newArray = new int[enclosed.Length * 2];
					if (count > 0)
						Array.Copy(enclosed, 0, newArray, 0, count);

					enclosed = newArray;
				}

				enclosed[count++] = index;
			}

			public void Clear()
			{
				count = 0;
				rectangle = RectangleF.Empty;
				picture = null;
			}

			#region ICollection

			bool System.Collections.ICollection.IsSynchronized
			{
				get { return false; }
			}

			void System.Collections.ICollection.CopyTo(Array array, int index)
			{
				ElementCollection elements = picture.Elements;

				// The stored indexes are resolved against the Picture's current Elements at copy
				// time.
				for (int i = 0; i < count; i++)
					array.SetValue(elements[this.enclosed[i]], index + i);
			}

			object System.Collections.ICollection.SyncRoot
			{
				get { return null; }
			}

			#endregion

			#region IEnumerable

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			public Enumerator GetEnumerator()
			{
				return new Enumerator(this);
			}

			public struct Enumerator : System.Collections.IEnumerator
			{
				private EnclosedTestResult result;
				private int current;

				internal Enumerator(EnclosedTestResult result)
				{
					this.result = result;
					this.current = -1;
				}

				public void Reset()
				{
					this.current = -1;
				}

				object System.Collections.IEnumerator.Current
				{
					get { return this.Current; }
				}

				public Element Current
				{
					// Valid only after MoveNext has returned true.
					get { return this.result.picture.Elements[this.result.enclosed[this.current]]; }
				}

				public bool MoveNext()
				{
					return ++this.current < this.result.count;
				}
			}

			#endregion


			private Picture picture;
			private int[] enclosed;
			private int count = 0;
			private RectangleF rectangle;
		}
		
	}
}

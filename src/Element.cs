using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Windows.Forms;

using TorraNor.Drawing.Properties;
using TorraNor.Drawing.Design;

namespace TorraNor.Drawing 
{
	/// <summary>
	/// The base class for all objects that can be added to an Element.
	/// </summary>
	[Serializable]
	[TypeConverter(typeof(ElementConverter))]
	[ToolboxItem(typeof(ElementToolboxItem))]
	[Designer(typeof(ElementDesigner))]
	[DesignerCategory("Component")]
	[ToolboxItemFilter(Picture.ToolboxFilter, ToolboxItemFilterType.Require)]
	[DefaultEvent("MouseDown")]
	public abstract class Element : IComponent, IDisposable, ICloneable
	{
		/// <summary>
		/// Optional state such as the transformation, styles, name, tag, events and design-time
		/// data lives in the properties list. A missing entry stands for the default, so getters
		/// return defaults without inserting anything, and most setters insert on demand.
		/// </summary>
		internal Composite            parent;
		internal ElementFlags         flags;
		Properties.PropertyBase       properties;
		internal Rectangle            pixelBounds;

		/// <summary>
		/// Event keys are created once for the type and shared by every Element.
		/// </summary>
		static readonly int MouseEnterEvent = Properties.EventsProperty.CreateEventKey();
		static readonly int MouseLeaveEvent = Properties.EventsProperty.CreateEventKey();
		static readonly int MouseDownEvent = Properties.EventsProperty.CreateEventKey();
		static readonly int MouseMoveEvent = Properties.EventsProperty.CreateEventKey();
		static readonly int MouseUpEvent = Properties.EventsProperty.CreateEventKey();
		static readonly int ClickEvent = Properties.EventsProperty.CreateEventKey();


		/// <summary>
		/// Implemented by Element derivatives to create a clone.
		/// </summary>
		/// <returns></returns>
		protected abstract Element CloneCore();


		/// <summary>
		/// Whether this Element is a Composite.
		/// </summary>
		[Browsable(false)]
		public abstract bool IsComposite { get; }

		/// <summary>
		/// The upper-left corner of this Element relative to its parent.
		/// </summary>
		[Category("Geometry")]
		[Description("The upper-left corner of this Element relative to its parent.")]
		public abstract Vector Location { get; set; }

		/// <summary>
		/// The height and width of this Element.
		/// </summary>
		[Category("Geometry")]
		[Description("The height and width of this Element.")]
		public abstract FSize Size { get; set; }

		/// <summary>
		/// The area of this Element in its own coordinate system.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public abstract RectangleF Bounds { get; set; }


		/////////////////////////////////////////
		//
		// Creation, disposal
		
		
		internal Element(ElementFlags newFlags)
		{
			this.flags = newFlags;
		}

		/// <summary>
		/// A null array leaves the element without properties. Each entry is inserted with this
		/// element as its owner.
		/// </summary>
		internal Element(Properties.PropertyBase[] properties, ElementFlags newFlags) : this(newFlags)
		{
			if (properties == null)
				return;
			
			foreach (Properties.PropertyBase pb in properties)
				Properties.PropertyBase.Insert(ref this.properties, pb, this);
		}


		/// <summary>
		/// Properties are cloned, so the copy never shares property objects with the original. The
		/// parent is not carried over.
		/// </summary>
		internal Element(Element original, ElementFlags newFlags) : this(newFlags)
		{
			if (original.properties == null)
				return;

			foreach (Properties.PropertyBase pb in original.properties)
				Properties.PropertyBase.Insert(ref this.properties, pb.Clone(), this);
		}


		#region cloning
		 
		/// <summary>
		/// Returns copy of this Element's entire subtree.
		/// </summary>
		/// <returns></returns>
		public Element Clone()
		{
			// A shareable Element is returned as itself, so a cloned tree still refers to the same
			// shareable instance.
			if (flags.Shareable)
				return this;

			return CloneCore();
		}

		object ICloneable.Clone()
		{
			return Clone();
		}
		 
		#endregion cloning
		 

		#region disposal
		 
		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		/// <remarks>
		/// The Dispose method removes the Element from its parent.
		/// </remarks>
		public virtual void Dispose()
		{
			// Removal from the parent comes first, while the element's properties are still
			// intact.
			if (this.parent != null)
				this.parent.Elements.Remove(this);
			
			if (this.properties != null)
			{
				// Disposed is raised before the properties are disposed, because its handlers are
				// held by the design-time property that is disposed just below.
				Properties.DesignTimeProperty dt = DesignTimeData;
				if (dt != null)
					dt.RaiseElementDisposed(this);

				foreach (Properties.PropertyBase prop in this.properties)
					prop.Dispose();

				// A later Dispose finds no properties and raises nothing again.
				this.properties = null;
			}
		}

		/// <summary>
		/// If parent detaches or deletes this.
		/// </summary>
		internal void DisposeByParent(Composite disposingParent)
		{
			// Only the current parent may dispose the element this way. Clearing parent first
			// keeps Dispose from removing the element from the collection that is disposing it.
			if (this.parent == disposingParent)
			{
				this.parent = null;
				Dispose();
			}
		}
		 
		 
		/// <summary>
		/// The design-time data of the Element, or null if there is none.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		Properties.DesignTimeProperty DesignTimeData
		{
			// Reading never inserts anything; the value is null when no design-time data exists.
			get { return (Properties.DesignTimeProperty)GetProperty(Properties.DesignTimeProperty.Key); }
		}

		Properties.DesignTimeProperty GetOrInsertDesignTimeData()
		{
			return (Properties.DesignTimeProperty)GetOrInsertProperty(Properties.DesignTimeProperty.Key);
		}


		/// <summary>
		/// Occurs when the Element is disposed.
		/// </summary>
		public event EventHandler Disposed
		{
			// Adding a handler creates the design-time data, but removing one never does.
			add { GetOrInsertDesignTimeData().ElementDisposed += value; }
			remove
			{
				DesignTimeProperty dt = DesignTimeData;
				if (dt != null)
					dt.ElementDisposed -= value;
			}
		}

		#endregion disposal
		 

		#region IComponent implementation

		/// <summary>
		/// The ISite implementation for this Element.  (IComponent implementation).
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public ISite Site
		{
			get
			{
				Properties.DesignTimeProperty dt = DesignTimeData;
				if (dt == null)
					return null;
				else
					return dt.Site;
			}
			// Any assignment, including null, inserts design-time data.
			set	{	GetOrInsertDesignTimeData().Site = value; }
		}

		#endregion IComponent implementation
		 

		#region parentage

		/// <summary>
		/// The containing Element (or null if this is top-level).
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public Composite Parent
		{
			get	{ return parent; }
		}

		/// <summary>
		/// The nearest Picture among the ancestors of this Element, or null if there is none.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public Picture PictureParent
		{
			get
			{
				// The search starts at the parent, so an Element is never its own PictureParent.
				Composite composite = this.parent;
				while (composite != null)
				{
					Picture picture = composite as Picture;
					if (picture != null)
						return picture;
					
					composite = composite.Parent;
				}
				return null;
			}
		}

		/// <summary>
		/// Makes the Element a child of a Composite.
		/// </summary>
		/// <param name="attaching">
		/// The new Parent.
		/// </param>
		/// <remarks>
		/// If a different parent already contains the Element, the Element is first removed from that parent.
		/// </remarks>
		protected internal virtual void AttachParent(Composite attaching)
		{
			Check.ArgumentNotNull(attaching, "attaching");

			// Shareables may have any number of parents, so skip this part
			// if this Element is shareable and already has any parent.
			if (this.flags.Shareable && this.parent != null)
				return;

			// Detaches from any previous parent before linking, so a non-shareable element has at
			// most one parent.
			RemoveFromParent();		// if any

			// parent is set before ChildAdded and Changed, so both see the new parent.
			this.parent = attaching;
			this.parent.ChildAdded(this);
			Changed(ChangeType.Shape);
		}

		internal void DetachParent(Composite detaching)
		{
			// descendants (and siblings if Shareable) call this to keep the 
			// Parent reference in sync with the Composite.Elements collection
			if (detaching != this.parent || this.parent == null)
				return;

			this.parent.ChildRemoved(this, flags.InPrepareDrawList);
				// dontUpdatePrepareDrawList if this Element is shareable and in the list
				// as the Child removal may very well have not been the last
				// due to the object resuing / multipurpose capability
			this.parent = null;
		}
		 

		/// <summary>
		/// Remove this Element from its Parent (if any).
		/// </summary>
		public void RemoveFromParent()
		{
			// calls DetachParent via Parent Elements.Remove
			if (this.parent != null)
				this.parent.Elements.Remove(this);
		}

		#endregion parentage
		
		
		#region name & tag
		 
		/// <summary>
		/// The name of the Element.
		/// </summary>
		[Browsable(false)]
		public string Name
		{
			get
			{
				// A site name takes precedence. The empty string is returned when there is neither
				// a site name nor a stored name.
				ISite site = Site;
				if (site != null && site.Name != null)
					return site.Name;
				else
				{
					NameTagProperty nt = (NameTagProperty)GetProperty(NameTagProperty.Key);
					if (nt == null)
						return "";
					else
						return nt.Name;
				}
			}
			set
			{
				// The name is stored even when a site supplies one; in that case the getter keeps
				// returning the site name.
				NameTagProperty nt = (NameTagProperty)GetOrInsertProperty(NameTagProperty.Key);
				nt.Name = value;
			}
		}
		 
		/// <summary>
		/// User defined data associated with this Element.
		/// </summary>
		[DefaultValue(null)]
		[Category("Data")]
		[Description("User defined data associated with this Element.")]
		[TypeConverter(typeof(StringConverter))]
		public object Tag
		{
			get
			{
				NameTagProperty nt = (NameTagProperty)GetProperty(NameTagProperty.Key);
				if (nt == null)
					return null;
				else
					return nt.Tag;
			}
			set
			{
				NameTagProperty nt = (NameTagProperty)GetOrInsertProperty(NameTagProperty.Key);
				nt.Tag = value;
			}
		}
		 
		#endregion name & tag
		 

		#region data

		/// <summary>
		/// Whether the Element is using Design Mode features.
		/// </summary>
		/// <remarks>
		/// Equals true if and only if Site != null.
		/// </remarks>
		[Browsable(false)]
		public bool DesignMode	{get {return Site != null;}}


		/// <summary>
		/// If true, Element may be contained in more than one part of the Element tree.
		/// </summary>
		/// <remarks>
		/// <para>
		/// All of the geometry, transformation, and style related queries and behaviors 
		/// based on the Parent references become invalid while sharing the Element.
		/// Element does not have any facility to detect or report these conditions
		/// and they are never flagged as errors.
		/// </para>
		/// <para>
		/// A shareable Element may be added to another composite even while sharing.
		/// This will cause the Element be be rendered in both places.
		/// </para>
		/// </remarks>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public bool Shareable
		{
			set
			{
				// No change is reported when the value is unchanged.
				if (flags.Shareable == value)
					return;

				// The flag itself is not written here; the change type passed to Changed carries
				// the new state.
				if (value)	// make Shareable
				{
					// An element in the prepare-draw list is taken to have a parent here, and it
					// leaves that list before it becomes shareable.
					if (flags.InPrepareDrawList)
						parent.PrepareDrawListRemove(this);
					Changed(ChangeType.ShareableOn);
				}
				else
					Changed(ChangeType.ShareableOff);
			}
			get
			{
				return flags.Shareable;
			}
		}

		/// <remarks>
		/// Wrap Enabled change with event.  After the event, this invalidates via Changed.
		/// </remarks>
		[DefaultValue(true)]
		[Category("Behavior")]
		[Description("Indicates whether this Element can respond to user interaction.")]
		public bool Enabled
		{
			get { return flags.Enabled; }
			set
			{
				// A change is reported only for an actual change, and the change type encodes the
				// new value.
				if (flags.Enabled != value)
					Changed(value ? ChangeType.EnabledOn : ChangeType.EnabledOff);
			}
		}

		/// <summary>
		/// Indicates whether this Element is displayed.
		/// </summary>                                  
		/// <remarks>
		/// Wrap Visible change with event.  After the event, this invalidates via Changed.
		/// </remarks>
		[DefaultValue(true)]
		[Category("Behavior")]
		[Description("Indicates whether this Element is displayed.")]
		public bool Visible
		{
			get { return this.flags.Visible; }
			set
			{
				if (flags.Visible != value)
					Changed(value ? ChangeType.VisibleOn : ChangeType.VisibleOff);
			}
		}
		 
		#endregion data
		

		#region bounds

		/// <summary>
		/// The width of this Element.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public float Width
		{
			get { return Size.Width; }
			// Size is rebuilt with the other dimension kept, so a derived type sees a single Size
			// assignment.
			set	{ Size = new FSize(value, Size.Height);	}
		}
		
		/// <summary>
		/// The height of this Element.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public float Height
		{
			get { return Size.Height; }
			set { Size = new FSize(Size.Width, value); }
		}
		 

		#region extensions

		/// <summary>
		/// Called by the Elements.CollectionChanged event handler and indirectly by Changed events.
		/// </summary>
		internal void OnBoundsChanged()
		{
			Properties.TransformProperty tp = GetTransformProperty();
			if (tp != null)
				tp.BoundsChanged();
		}

		#endregion extensions
		 

		/// <returns>
		/// Bounds mapped into Parent coordinate system.
		/// </returns>
		[Description("The Bounds transformed by the Element Transformation.")]
		[Category("Geometry")]
		public RectangleF TransformedBounds
		{
			get { return RectangleElementToParent(Bounds); }
		}


		internal RectangleF GetInternalBounds()
		{
			RectangleF bounds = TransformedBounds;
			// Reading the bounds through here clears the InternalBounds flag.
			flags.InternalBounds = false;
			return bounds;
		}
		 
		 
		/// <returns>
		/// The Element Bounds in Page coordinates.
		/// </returns>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public RectangleF PageBounds
		{
			get { return RectangleElementToPage(Bounds); }
		}

		/// <summary>
		/// The area of the Element in the last rendering at the current resolution.
		/// </summary>
		[Browsable(false)]
		public Rectangle PixelBounds
		{
			get	{ return this.pixelBounds; }
		}


		/// <summary>
		/// The Element Bounds in Device coordinates.
		/// </summary>
		/// <remarks>
		/// Setting DeviceBounds changes the Bounds or the Transformation as necessary to make the new DeviceBounds.
		/// </remarks>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public RectangleF DeviceBounds 
		{
			get	{ return RectangleElementToDevice(Bounds);	}
			set
			{
				// The identity and plain scale-translate cases set Bounds directly. Otherwise the
				// matrix that maps the current device bounds onto the requested ones is applied as
				// a device-space transform. Nothing happens when the two rectangles already match.
				if (AttemptRelativeBoundsChange(GetElementToDeviceMatrix(), value))
					return;
				
				ScalingTranslation st = new ScalingTranslation(DeviceBounds, value);
				if (st.IsIdentity)
					return;
				
				TransformByDeviceMatrix(st);
			}
		}

		/// <summary>
		/// Returns the Element area in ancestor coordinate system.
		/// </summary>
		/// <remarks>
		/// This is a generalization of TransformedBounds, which is equivalent to GetRelativeBounds(Parent).
		/// </remarks>
		/// <param name="ancestor"></param>
		/// <returns></returns>
		public RectangleF GetRelativeBounds(Composite ancestor)
		{
			return GetElementToAncestorMatrix(ancestor) * Bounds;
		}

		/// <summary>
		/// Transforms the Element by changing its 'Bounds' or 'Transformation' properties to display in given coordinates.
		/// </summary>
		/// <param name="bounds">
		/// The requested coordinate area for the Element.
		/// </param>
		/// <param name="ancestor">
		/// Any ancestor of the Element to use as a coordinate system.
		/// </param>
		/// <remarks>
		/// Make Scaling component of Transformation as near as possible to bounds ratio.
		/// Apply translation to move Element to bounds area.
		/// </remarks>
		public void SetRelativeBounds(RectangleF bounds, Composite ancestor)
		{
			FMatrix m = GetElementToAncestorMatrix(ancestor);
			if (AttemptRelativeBoundsChange(m, bounds))
				return;
			
			RectangleF r = GetRelativeBounds(ancestor);
			// The current bounds in ancestor coordinates are the starting rectangle for the
			// scaling-translation.
			ScalingTranslation st = new ScalingTranslation(r, bounds);
			if (st.IsIdentity)
				return;

			// Unlike DeviceBounds, this fallback keeps the Offset and moves the element through
			// Location instead.
			TransformByRelativeMatrixFixedOffset(st, ancestor);
		}

		internal void TransformByRelativeMatrixFixedOffset(FMatrix m, Composite ancestor)
		{
			// The translation the matrix adds to Offset is moved into Location: Offset is
			// restored, and the difference, in parent coordinates, is applied through
			// ChangeRelativeLocation.
			Vector oldPosition = this.Offset;
			TransformByRelativeMatrix(m, ancestor);

			Vector delta = this.Offset - oldPosition;
			this.Offset = oldPosition;
			ChangeRelativeLocation(delta, this.Parent);
		}


		bool AttemptRelativeBoundsChange(FMatrix m, RectangleF value)
		{
			// With no transform between the two systems, the requested rectangle becomes the new
			// Bounds.
			if (m.IsIdentity)
			{
				this.Bounds = value;
				return true;
			}

			if (m.IsScaleTranslateOnly)
			{
				Transformation t = this.Transformation;
				if (t.IsIdentity || (!t.IsScaled && !t.IsSheared && !t.IsRotated))
				{
					// Maps the request back without touching the Transformation. If m scales by 2
					// and translates by 10, a request of (30,30,40,40) gives Bounds of
					// (10,10,20,20).
					this.Bounds = m.Inverse * value;
					return true;
				}
			}

			// False tells the caller to fall back to changing the Transformation.
			return false;
		}


		/// <summary>
		/// Changes the Element Location.
		/// </summary>
		/// <param name="delta">Change in the location, expressed in ancestor coordinates.</param>
		/// <param name="ancestor">The coordinate system (ancestor) for the delta.</param>
		public void ChangeRelativeLocation(Vector delta, Composite ancestor)
		{
			// An empty delta returns before any matrix is computed.
			if (delta.IsEmpty)
				return;

			FMatrix m;
			// With an Absolute reference, the delta is mapped back through the element's own
			// matrix as well; otherwise it goes only through the parents' matrices.
			if (this.TransformationReference.Type == TransformationReferenceType.Absolute)
				m = GetElementToAncestorMatrix(ancestor);
			else
				m = GetParentToAncestorMatrix(ancestor);
			this.Location += m.Inverse.TransformVector(delta);
		}
		 

		/// <returns>
		/// The Element Bounds' center.
		/// </returns>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Vector Center
		{
			get
			{
				// The center of Bounds (10,20,30,40) is (25,40). Setting the center moves Location
				// and keeps the size.
				RectangleF b = this.Bounds;
				return (Vector)b.Location + 
					new Vector(b.Width, b.Height) / 2.0f;
			}
			set
			{
				RectangleF b = this.Bounds;
				this.Location = value - 
					new Vector(b.Width, b.Height) / 2.0f;
			}
		}

		/// <returns>
		/// The center of Element Bounds transformed by the Element Transformation.
		/// </returns>
		[Browsable(false)]
		public Vector TransformedCenter
		{
			get
			{
				RectangleF b = this.TransformedBounds;
				return (Vector)b.Location + 
					new Vector(b.Width, b.Height) / 2.0f;
			}
		}
		
		#endregion bounds
		
		
		#region transformation
		 
		internal virtual Properties.TransformProperty GetTransformProperty()
		{
			return (Properties.TransformProperty)GetProperty(Properties.TransformProperty.Key);
		}
		
		internal virtual Properties.TransformProperty GetOrInsertTransformProperty()
		{
			return (Properties.TransformProperty)GetOrInsertProperty(Properties.TransformProperty.Key);
		}

		/// <summary>
		/// The current transformation to the parent's coordinate system.
		/// </summary>
		[Browsable(false)]
		public FMatrix Matrix
		{
			get
			{
				Properties.TransformProperty tp = GetTransformProperty();
				// Without a transform property, the Element is untransformed.
				return (tp == null) ? FMatrix.Identity : tp.Matrix;
			}
		}


		/// <summary>
		/// Transformation matrix from this Element's coordinate system to the page coordinate system.
		/// </summary>
		public FMatrix GetElementToPageMatrix()
		{
			return Matrix * GetParentToPageMatrix();
		}


		/// <summary>
		/// Transformation matrix from this Element's coordinate system to the device coordinate system.
		/// </summary>
		public FMatrix GetElementToDeviceMatrix()
		{
			return Matrix * GetParentToDeviceMatrix();
		}


		/// <summary>
		/// Returns the transformation to the ancestor's coordinate system from this Element's coordinate system.
		/// </summary>
		/// <param name="ancestor">An ancestor of the Element, or null.</param>
		public FMatrix GetElementToAncestorMatrix(Composite ancestor)
		{
			return Matrix * GetParentToAncestorMatrix(ancestor);
		}


		/// <summary>
		/// Logical transformation between the coordinate systems of this Element's Parent and a given ancestor of the Element.
		/// </summary>
		/// <param name="ancestor">An ancestor of the Element, or null.</param>
		/// <returns>
		/// The matrix mapping the Element's Parent coordinate system onto the ancestor coordinate system.
		/// </returns>
		public FMatrix GetParentToAncestorMatrix(Composite ancestor)
		{
			// This also holds when both are null, so a top-level Element asked about a null
			// ancestor gets identity.
			if (ancestor == parent)
				return FMatrix.Identity;
			
			// Reaching the top of the tree without meeting the ancestor is an error.
			if (parent == null)
				throw new ArgumentException("Ancestor not found in parent chain");
			
			return parent.GetChildToAncestorMatrix(ancestor);
		}


		/// <returns>
		/// Transformation matrix from this Element's Parent's coordinate system to the page coordinate system.
		/// </returns>
		public FMatrix GetParentToPageMatrix()
		{
			// A top-level Element treats its parent coordinates as page coordinates.
			if (parent == null)
				return FMatrix.Identity;
			else
				return parent.GetChildToPageMatrix();
		}

		/// <returns>
		/// Transformation matrix from this Element's Parent's coordinate system to the device coordinate system.
		/// </returns>
		public virtual FMatrix GetParentToDeviceMatrix()
		{
			// Requires a parent. The method is virtual so a derived type can supply the root
			// mapping.
			Check.Operation(parent != null, "Element has no Parent.");
			return parent.GetChildToDeviceMatrix();
		}


		/// <returns>
		/// The scaling from the Page to the Device coordinate systems.
		/// </returns>
		public virtual Scaling GetPageToDeviceScaling()
		{
			if (parent == null)
				return Scaling.Identity;
			else
				return parent.GetPageToDeviceScaling();
		}
		



		/// <summary>
		/// Sets or returns transformation applied to this Element's Bounds to convert them to the Parent's coordinate system.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public Transformation Transformation
		{	
			set	{	GetOrInsertTransformProperty().Transformation = value;	}
			get { return (GetTransformProperty() == null) ? Transformation.Identity : GetTransformProperty().Transformation; }
		}

		/// <summary>
		/// Resets an Element's transformation components so it will not be transformed.
		/// </summary>
		public void ResetTransformation()
		{
			this.Transformation = Transformation.Identity;
		}
		
		/// <returns>
		/// True if Element is transformed.
		/// </returns>
		[Browsable(false)]
		public bool IsTransformed
		{
			get { return !this.Transformation.IsIdentity; }
		}
		 
		/// <summary>
		/// The type and location of the reference point used for transformations.
		/// </summary>
		[Category("Transformation")]
		[Description("The type and location of the reference point used for transformations.")]
		public TransformationReference TransformationReference
		{
			set	{ GetOrInsertTransformProperty().Reference = value; }
			get
			{
				// Without a transform property, the reference is a Center reference at the current
				// Center, recomputed on every read.
				return (GetTransformProperty() == null) ?
					new TransformationReference( TransformationReferenceType.Center, Center ) :
					GetTransformProperty().Reference;
			}
		}

		internal bool ShouldSerializeTransformationReference()
		{
			// Only non-Center references are serialized.
			return !(TransformationReference.Type == TransformationReferenceType.Center);
		}
		private void ResetTransformationReference()
		{
			// Resetting still creates a transform property that holds the Center reference.
			this.TransformationReference = TransformationReference.Center;
		}


		/// <returns>
		/// The location of the reference point used for transformations.
		/// </returns>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Vector TransformationReferencePoint
		{
			get
			{
				Properties.TransformProperty tp = GetTransformProperty();
				return (tp == null) ? Center : tp.ReferencePoint;
			}
		}


		/// <summary>
		/// Translation (offset from origin).
		/// </summary>
		[Category("Transformation")]
		[Description("Translation (offset from origin).")]
		public Vector Offset
		{
			set
			{
				GetOrInsertTransformProperty().Offset = value;
			}
			get
			{
				Properties.TransformProperty tp = GetTransformProperty();
				return (tp == null) ? new Vector(0f, 0f) : tp.Offset;
			}
		}

		private bool ShouldSerializeOffset()
		{
			// Only a non-zero offset is serialized.
			return !Offset.IsEmpty;
		}

		private void ResetOffset()
		{
			Offset = new Vector(0f, 0f);
		}

		/// <summary>
		/// The X component of the Element's Offset.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public float OffsetX
		{
			get { return Offset.X; }
			set { Offset = new Vector(value, Offset.Y); }
		}

		/// <summary>
		/// The Y component of the Element's Offset.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public float OffsetY
		{
			get	{ return Offset.Y; }
			set { Offset = new Vector(Offset.X, value); }
		}


		/// <summary>
		/// Scale factors.
		/// </summary>
		[Category("Transformation")]
		[Description("Scale factors.")]
		public Scaling Scaling
		{
			set { GetOrInsertTransformProperty().Scaling = value; }
			get
			{
				Properties.TransformProperty tp = GetTransformProperty();
				return (tp == null) ? Scaling.Identity : tp.Scaling;
			}
		}

		private bool ShouldSerializeScaling()
		{
			// Only a non-identity scaling is serialized.
			return Scaling != Scaling.Identity;
		}

		private void ResetScaling()
		{
			this.Scaling = Scaling.Identity;
		}

		/// <summary>
		/// Angle of clockwise rotation, in degrees.
		/// </summary>
		[DefaultValue(0f)]
		[Category("Transformation")]
		[Description("Angle of clockwise rotation, in degrees.")]
		public float Rotation
		{
			set	{ GetOrInsertTransformProperty().Rotation = value;	}
			get
			{
				Properties.TransformProperty tp = GetTransformProperty();
				return (tp == null) ? 0f : tp.Rotation;
			}
		}

		/// <summary>
		/// Horizontal shear factor.
		/// </summary>
		/// <remarks>
		/// Values greater than 0 move the bottom edge to the right, in proportion to the height.
		/// </remarks>
		[DefaultValue(0f)]
		[Category("Transformation")]
		[Description("Horizontal shear factor. Values greater than 0 move the bottom edge to the right, in proportion to the height.")]
		public float Shearing
		{
			set	{ GetOrInsertTransformProperty().Shearing = value;	}
			get
			{
				Properties.TransformProperty tp = GetTransformProperty();
				return (tp == null) ? 0f : tp.Shearing;
			}
		}


		/// <summary>
		/// Updates the Transformation to include the given matrix.
		/// </summary>
		/// <param name="matrix">The matrix to include in the the Transformation.</param>
		/// <remarks>
		/// Inserts the matrix into the Transformation.Matrix component.
		/// </remarks>
		public void TransformBy(FMatrix matrix)
		{
			// Inserts the transform property if it is missing.
			GetOrInsertTransformProperty().Multiply(matrix);
		}


		/// <summary>
		/// Updates the Transformation to include the given device coordinate matrix.
		/// </summary>
		/// <param name="matrix">The matrix to include in the the Transformation.</param>
		/// <remarks>
		/// <see cref="TransformBy"/>
		/// </remarks>
		public void TransformByDeviceMatrix(FMatrix matrix)
		{
			// An identity matrix returns early, so no transform property is inserted.
			if (matrix.IsIdentity)
				return;
			
			FMatrix parentWorld = GetParentToDeviceMatrix();

			// Conjugating by the parent-to-device matrix expresses the device-space matrix in
			// parent coordinates. If the parent mapping scales by 2, a device translation of 10
			// becomes a translation of 5.
			TransformBy(parentWorld * matrix * parentWorld.Inverse);
		}


		/// <summary>
		/// Transforms the Element by the matrix given in a different coordinate system.
		/// </summary>
		/// <param name="matrix">The transformation matrix to apply to the Element.</param>
		/// <param name="ancestor">Any ancestor of the Element to use as the coordinate system for the given matrix.</param>
		/// <remarks>
		/// Conceptually, the approach is first to convert the matrix to coordinates relative to this 
		/// Element's parent, then to multiply the transformation's matrix component and then invert 
		/// the first step to bring the matrix back into this Element's parent's ancestor coordinate system.
		/// </remarks>
		public void TransformByRelativeMatrix(FMatrix matrix, Composite ancestor)
		{
			if (matrix.IsIdentity)
				return;
			
			FMatrix parentAnc = GetParentToAncestorMatrix(ancestor);

			// The same conjugation, using the parent-to-ancestor matrix; an identity matrix
			// inserts nothing.
			TransformBy(parentAnc * matrix * parentAnc.Inverse);
		}



		/// <summary>
		/// Rotates the Element about the reference point in degrees.
		/// </summary>
		/// <param name="angle">
		/// Angle in degrees to rotate the Element.  Positive values are clockwise.
		/// </param>
		/// <param name="reference">
		/// The fixed point held while the Element is rotated.
		/// </param>
		public void Rotate(float angle, Vector reference)
		{
			GetOrInsertTransformProperty().Rotate(angle, reference);
		}


		/// <summary>
		/// Scales the Bounds by the given amounts.
		/// </summary>
		/// <param name="scaling">
		/// The amounts to scale by.
		/// </param>
		/// <param name="reference">
		/// The fixed point to hold during the scaling operation.
		/// </param>
		public void Scale(Scaling scaling, Vector reference)
		{
			GetOrInsertTransformProperty().Scale(scaling, reference);
		}
		 

		/// <summary>
		/// Converts the coordinates held in this Element's Properties based on the new unit of measure and scale.
		/// </summary>
		/// <param name="unit">
		/// The new unit of measure for the entire Element's coordinate system.
		/// </param>
		/// <param name="scale">
		/// The scale between the new unit and the old one.
		/// </param>
		/// <param name="conversion">
		/// The transformation between the coordinate systems.
		/// </param>
		protected internal virtual void ConvertPage(GraphicsUnit unit, float scale, Scaling conversion)
		{
			// keep same logic as in Composite.ConvertPage
	
			if (conversion.IsIdentity || properties == null)
				return;
			
			// Each property converts its own stored coordinates.
			foreach (Properties.PropertyBase p in this.properties)
				p.ScaleCoordinates(conversion);
		}
		
		#endregion transformation
		
		
		#region style
		 
		#region styleinternal
		 
		internal Styles.BrushStyle InternalBrushStyle
		{
			set	
			{	
				Properties.BrushStyleProperty bsp = 
					(Properties.BrushStyleProperty)GetOrInsertSubStyleProperty(Properties.BrushStyleProperty.Key);
				if (bsp != null)
					bsp.BrushStyle = value;
			}
			get
			{
				Properties.BrushStyleProperty bsp = 
					(Properties.BrushStyleProperty)GetProperty(Properties.BrushStyleProperty.Key);
				return (bsp == null) ? null : bsp.BrushStyle;
			}
		}

		internal Styles.PenStyle InternalPenStyle
		{
			set	
			{	
				// Only the Empty instance itself is stored as null, which clears the local pen
				// style. Other instances are stored as given.
				if (object.ReferenceEquals(value, Styles.PenStyle.Empty))
					value = null;

				Properties.PenStyleProperty psp = 
					(Properties.PenStyleProperty)GetOrInsertSubStyleProperty(Properties.PenStyleProperty.Key);
				if (psp != null)
					psp.PenStyle = value;
			}
			get
			{
				Properties.PenStyleProperty psp = 
					(Properties.PenStyleProperty)GetProperty(Properties.PenStyleProperty.Key);
				return (psp == null) ? null : psp.PenStyle;
			}
		}

		internal Styles.TextStyle InternalTextStyle
		{
			set	
			{	
				Properties.TextStyleProperty tsp = 
					(Properties.TextStyleProperty)GetOrInsertSubStyleProperty(Properties.TextStyleProperty.Key);
				if (tsp != null)
					tsp.TextStyle = value;
			}
			get
			{
				Properties.TextStyleProperty tsp = 
					(Properties.TextStyleProperty)GetProperty(Properties.TextStyleProperty.Key);
				return (tsp == null) ? null : tsp.TextStyle;
			}
		}
		#endregion styleinternal
		 
		
		#region renderstyle

		/// <summary>
		/// Controls rendering algorithms, allowing the user to select higer quality or higher speed.
		/// </summary>
		[Description("Controls rendering algorithms, allowing the user to select higer quality or higher speed.")]
		[Category("Local Style")]
		public Styles.RenderStyle RenderStyle
		{
			set	
			{	
				// As with the pen style, the Empty instance clears the local render style.
				if (object.ReferenceEquals(value, Styles.RenderStyle.Empty))
					value = null;

				Properties.RenderStyleProperty rsp = 
					(Properties.RenderStyleProperty)GetOrInsertSubStyleProperty(Properties.RenderStyleProperty.Key);
				if (rsp != null)
					rsp.RenderStyle = value;
			}
			get
			{
				Properties.RenderStyleProperty rsp = 
					(Properties.RenderStyleProperty)GetProperty(Properties.RenderStyleProperty.Key);
				return (rsp == null) ? null : rsp.RenderStyle;
			}
		}
		
		private bool ShouldSerializeRenderStyle()
		{
			// Only a render style that is set and not the default is serialized.
			return (RenderStyle != null) && !RenderStyle.IsDefault;
		}

		private void ResetRenderStyle()
		{
			// Resets the existing property rather than removing it, and does nothing when there is
			// none.
			ResetProperty(Properties.RenderStyleProperty.Key);
		}
		
		#endregion renderstyle
		
		
		#region stylereferenceproperty
		 
		/// <summary>
		/// The name of a Style that will affect the appearance of this Element.  The Style can be contained in the StyleDefinitions of any ancestor.
		/// </summary>
		[TypeConverter(typeof(Design.StyleReferenceConverter))]
		[Category("Appearance")]
		[Description("The name of a Style that will affect the appearance of this Element. The Style can be contained in the StyleDefinitions of any ancestor.")]
		[DefaultValue("")]
		public string StyleReference
		{
			set
			{
				// Null is stored as the empty string.
				if (value == null)
					value = "";

				Properties.StyleReferenceProperty srp;
				// Clearing never inserts a property; it only updates an existing one.
				if (value == "")
					srp = GetProperty(Properties.StyleReferenceProperty.Key) as Properties.StyleReferenceProperty;
				else
					srp = GetOrInsertProperty(Properties.StyleReferenceProperty.Key) as Properties.StyleReferenceProperty;
				
				if (srp == null)
					return;
				
				srp.StyleName = value;
			}
			get
			{
				Properties.StyleReferenceProperty srp = 
					GetProperty(Properties.StyleReferenceProperty.Key) as Properties.StyleReferenceProperty;
				return (srp == null) ? "" : srp.StyleName;
			}
		}


		internal void UnbindStyle(Styles.Style style)
		{
			Properties.StyleReferenceProperty srp = 
				GetProperty(Properties.StyleReferenceProperty.Key) as Properties.StyleReferenceProperty;
			if (srp != null)
				srp.UnbindStyle(style);
		}


		internal void StyleNameChanged(Styles.Style style)
		{
			Properties.StyleReferenceProperty srp = 
				GetProperty(Properties.StyleReferenceProperty.Key) as Properties.StyleReferenceProperty;
			if (srp != null)
				srp.StyleNameChanged(style);
		}
		 
		#endregion stylereferenceproperty
		 
		#endregion style
		 
		 
		#region transforming

		/// <summary>
		/// Returns the given rectangle in Parent coordinates.
		/// </summary>
		public RectangleF RectangleElementToParent(RectangleF r)
		{
			return this.Matrix * r;
		}

		/// <summary>
		/// Returns the given rectangle in Page coordinates.
		/// </summary>
		public RectangleF RectangleElementToPage(RectangleF r)
		{
			return GetElementToPageMatrix() * r;
		}

		/// <summary>
		/// Returns the given rectangle in Device coordinates.
		/// </summary>
		public RectangleF RectangleElementToDevice(RectangleF r)
		{
			return GetElementToDeviceMatrix() * r;
		}

		/// <summary>
		/// Converts given rectangle from Page coordinates to Element coordinates.
		/// </summary>
		public RectangleF RectanglePageToElement(RectangleF r)
		{
			return GetElementToPageMatrix().Inverse * r;
		}


		/// <summary>
		/// Converts given rectangle from Device coordinates to Element coordinates.
		/// </summary>
		public RectangleF RectangleDeviceToElement(RectangleF r)
		{
			return GetElementToDeviceMatrix().Inverse * r;
		}


		/// <summary>
		/// Converts given rectangle from Device coordinates to Page coordinates.
		/// </summary>
		public RectangleF RectangleDeviceToPage(RectangleF r)
		{
			// Only the page-to-device scaling is undone; element transforms play no part.
			return r / GetPageToDeviceScaling();
		}


		/// <summary>
		/// Converts given point from Page coordinates to Element coordinates.
		/// </summary>
		public Vector PointPageToElement(Vector point)
		{
			return GetElementToPageMatrix().Inverse.TransformPoint(point);
		}


		/// <summary>
		/// Converts given point from Device coordinates to Element coordinates.
		/// </summary>
		public Vector PointDeviceToElement(Vector point)
		{
			return GetElementToDeviceMatrix().Inverse.TransformPoint(point);
		}

		/// <summary>
		/// Converts given point from Page coordinates to Parent coordinates.
		/// </summary>
		public Vector PointPageToParent(Vector point)
		{
			return GetParentToPageMatrix().Inverse.TransformPoint(point);
		}

		/// <summary>
		/// Converts given point from Device coordinates to Parent coordinates.
		/// </summary>
		public Vector PointDeviceToParent(Vector point)
		{
			return GetParentToDeviceMatrix().Inverse.TransformPoint(point);
		}

		/// <summary>
		/// Converts given point from Parent coordinates to Device coordinates.
		/// </summary>
		public Vector PointParentToDevice(Vector point)
		{
			return GetParentToDeviceMatrix().TransformPoint(point);
		}

		/// <summary>
		/// Converts given point from Element coordinates to Page coordinates.
		/// </summary>
		public Vector PointElementToPage(Vector point)
		{
			return GetElementToPageMatrix().TransformPoint(point);
		}


		/// <summary>
		/// Converts given point from Element coordinates to Device coordinates.
		/// </summary>
		public Vector PointElementToDevice(Vector point)
		{
			return GetElementToDeviceMatrix().TransformPoint(point);
		}

		/// <summary>
		/// Converts given point from Page coordinates to Device coordinates.
		/// </summary>
		public Vector PointPageToDevice(Vector point)
		{
			return GetPageToDeviceScaling() * point;
		}


		/// <summary>
		/// Converts given point from Device coordinates to Page coordinates.
		/// </summary>
		public Vector PointDeviceToPage(Vector point)
		{
			return point / GetPageToDeviceScaling();
		}

		/// <summary>
		/// Converts given vector from Page to Element coordinates.
		/// </summary>
		public Vector VectorPageToElement(Vector vector)
		{
			return GetElementToPageMatrix().Inverse.TransformVector(vector);
		}


		/// <summary>
		/// Converts given vector from Device to Element coordinates.
		/// </summary>
		public Vector VectorDeviceToElement(Vector vector)
		{
			return GetElementToDeviceMatrix().Inverse.TransformVector(vector);
		}


		/// <summary>
		/// Converts given vector from Device to Parent coordinates.
		/// </summary>
		public Vector VectorDeviceToParent(Vector vector)
		{
			return GetParentToDeviceMatrix().Inverse.TransformVector(vector);
		}


		/// <summary>
		/// Converts given vector from Page to Device coordinates.
		/// </summary>
		public Vector VectorPageToDevice(Vector vector)
		{
			return GetPageToDeviceScaling() * vector;
		}


		/// <summary>
		/// Converts given vector from Device to Page coordinates.
		/// </summary>
		public Vector VectorDeviceToPage(Vector vector)
		{
			return vector / GetPageToDeviceScaling();
		}


		/// <summary>
		/// Converts given size from Device coordinates to Element coordinates.
		/// </summary>
		public FSize SizeDeviceToElement(FSize size)
		{
			return GetElementToDeviceMatrix().Inverse.TransformSize(size);
		}





		#endregion transforming
		
		
		#region triggers
		
		/// <summary>
		/// Occurs when the mouse pointer enters this Element.
		/// </summary>
		[Category("Mouse")]
		[Description("Occurs when the mouse pointer enters this Element.")]
		public event EventHandler MouseEnter
		{
			add { AddHandler(Element.MouseEnterEvent, value); }
			remove { RemoveHandler(Element.MouseEnterEvent, value); }
		}

		/// <summary>
		/// Occurs when the mouse pointer leaves this Element.
		/// </summary>
		[Category("Mouse")]
		[Description("Occurs when the mouse pointer leaves this Element.")]
		public event EventHandler MouseLeave
		{
			add { AddHandler(Element.MouseLeaveEvent, value); }
			remove { RemoveHandler(Element.MouseLeaveEvent, value); }
		}

		/// <summary>
		/// Occurs when the mouse pointer is over this Element and a mouse button is pressed.
		/// </summary>
		[Category("Mouse")]
		[Description("Occurs when the mouse pointer is over this Element and a mouse button is pressed.")]
		public event MouseEventHandler MouseDown
		{
			add { AddHandler(Element.MouseDownEvent, value); }
			remove { RemoveHandler(Element.MouseDownEvent, value); }
		}

		/// <summary>
		/// Occurs when the mouse pointer is moved over this Element.
		/// </summary>
		[Category("Mouse")]
		[Description("Occurs when the mouse pointer is moved over this Element.")]
		public event MouseEventHandler MouseMove
		{
			add { AddHandler(Element.MouseMoveEvent, value); }
			remove { RemoveHandler(Element.MouseMoveEvent, value); }
		}

		/// <summary>
		/// Occurs when the mouse pointer is over this Element and a mouse button is released.
		/// </summary>
		[Category("Mouse")]
		[Description("Occurs when the mouse pointer is over this Element and a mouse button is released.")]
		public event MouseEventHandler MouseUp
		{
			add { AddHandler(Element.MouseUpEvent, value); }
			remove { RemoveHandler(Element.MouseUpEvent, value); }
		}

		/// <summary>
		/// Occurs when Element is clicked.
		/// </summary>
		[Category("Action")]
		[Description("Occurs when Element is clicked.")]
		public event EventHandler Click
		{
			add { AddHandler(Element.ClickEvent, value); }
			remove { RemoveHandler(Element.ClickEvent, value); }
		}

		#endregion triggers
		
		
		#region Events
		
		/// <summary>
		/// Raises the MouseEnter event of the Element.
		/// </summary>
		public virtual void OnMouseEnter(EventArgs args)
		{
			EventHandler handler = FindHandler(Element.MouseEnterEvent) as EventHandler;
			if (handler != null)
				handler(this, args);
		}

		/// <summary>
		/// Raises the MouseLeave event of the Element.
		/// </summary>
		public virtual void OnMouseLeave(EventArgs args)
		{
			EventHandler handler = FindHandler(Element.MouseLeaveEvent) as EventHandler;
			if (handler != null)
				handler(this, args);
		}

		/// <summary>
		/// Raises the MouseDown event of the Element.
		/// </summary>
		public virtual void OnMouseDown(MouseEventArgs args)
		{
			MouseEventHandler handler = FindHandler(Element.MouseDownEvent) as MouseEventHandler;
			if (handler != null)
				handler(this, args);
		}

		/// <summary>
		/// Raises the MouseMove event of the Element.
		/// </summary>
		public virtual void OnMouseMove(MouseEventArgs args)
		{
			MouseEventHandler handler = FindHandler(Element.MouseMoveEvent) as MouseEventHandler;
			if (handler != null)
				handler(this, args);
		}
		 

		/// <summary>
		/// Raises the MouseUp event of the Element.
		/// </summary>
		public virtual void OnMouseUp(MouseEventArgs args)
		{
			MouseEventHandler handler = FindHandler(Element.MouseUpEvent) as MouseEventHandler;
			if (handler != null)
				handler(this, args);
		}
		 
		 
		/// <summary>
		/// Raises the Click of this Element.
		/// </summary>
		public virtual void OnClick(EventArgs args)
		{
			EventHandler handler = FindHandler(Element.ClickEvent) as EventHandler;
			if (handler != null)
				handler(this, args);
		}
		 
		#endregion Events
		 

		#region properties

		internal void InsertProperty(Properties.PropertyBase property)
		{
			Properties.PropertyBase.Insert(ref properties, property, this);
		}


		internal Properties.PropertyBase GetProperty(int key)
		{
			return Properties.PropertyBase.Find(this.properties, key);
		}


		/// <summary>
		/// Return an existing property or insert a default one and return it.
		/// </summary>
		/// <param name="key">The Property.Key of the Property to look up.</param>
		/// <returns>An instance of Property.</returns>
		internal Properties.PropertyBase GetOrInsertProperty(int key)
		{
			Properties.PropertyBase property = GetProperty(key);
			if (property == null)
			{
				// The default is inserted, so later reads and setters find the same instance.
				property = Properties.PropertyBase.CreateDefault(key);
				InsertProperty(property);
			}
			return property;
		}


		/// <summary>
		/// Return an existing sub-style property or insert it if it does not exist.
		/// </summary>
		/// <param name="key">The Property.Key of the Property to look up.</param>
		/// <returns>An instance of Property.</returns>
		internal Properties.PropertyBase GetOrInsertSubStyleProperty(int key)
		{
			Properties.PropertyBase property = GetProperty(key);
			if (property == null)
			{
				property = Properties.PropertyBase.CreateDefault(key);
				// Sub-style properties go in through InsertSubStyle rather than Insert.
				Properties.PropertyBase.InsertSubStyle(ref this.properties, property, this);
			}
			return property;
		}


		/// <summary>
		/// Reset a Property, informing any owners.
		/// </summary>
		/// <param name="key">The Property.Key of the Property to reset.</param>
		internal void ResetProperty(int key)
		{
			Properties.PropertyBase p = GetProperty(key);
			if (p != null)
				p.Reset();
		}

		/// <summary>
		/// Delete a Property, informing any owners.
		/// </summary>
		/// <param name="key">The Property.Key of the Property to delete.</param>
		internal void RemoveProperty(int key)
		{
			Properties.PropertyBase.Remove(ref this.properties, key);
		}


		internal void BeginPrepareDraw(DrawContext context)
		{
			Properties.PropertyBase.BeginPrepareDraw(this.properties, context);
		}
		
		internal void EndPrepareDraw(DrawContext context)
		{
			Properties.PropertyBase.EndPrepareDraw(this.properties, context);
		}


		internal void BeginDraw(DrawContext context)
		{
			Properties.PropertyBase.BeginDraw(this.properties, context);
		}

		internal void EndDraw(DrawContext context)
		{
			Properties.PropertyBase.EndDraw(this.properties, context);
		}


		/// <param name="key">
		/// Globally unique identifier for an event.
		/// </param>
		/// <param name="value">
		/// Document client event handler method to add.
		/// </param>
		/// <remarks>
		/// Arranges for the given delegate to be called with EventArg,
		/// parameters when the Handler is fired when the given event is triggered.
		/// </remarks>
		protected void AddHandler(int key, Delegate value)
		{
			Properties.EventsProperty ep =(Properties.EventsProperty)GetOrInsertProperty(Properties.EventsProperty.Key);
			ep.AddHandler(key, value);
		}


		/// <summary>
		/// Remove a handler from the event delegate list.
		/// </summary>
		/// <param name="key">
		/// Globally unique identifier for an event.
		/// </param>
		/// <param name="value">
		/// Document client event handler method to remove.
		/// </param>
		/// <remarks>
		/// Stops the given delegate from being called with EventArg,
		/// parameters when the Handler is fired when the given event is triggered.
		/// </remarks>
		protected void RemoveHandler(int key, Delegate value)
		{
			Properties.EventsProperty ep =(Properties.EventsProperty)GetProperty(Properties.EventsProperty.Key);
			// Removing a handler never creates the events property.
			if (ep == null)
				return;
			
			ep.RemoveHandler(key, value);
		}


		/// <summary>
		/// Return the handler for a given event.
		/// </summary>
		/// <param name="key">
		/// Globally unique identifier for an event.
		/// </param>
		/// <remarks>
		/// The handler list must be cast to an appropriate event handler delegate.
		/// The delegate take an EventArgs object and return void.
		/// </remarks>
		protected Delegate FindHandler(int key)
		{
			Properties.EventsProperty ep =(Properties.EventsProperty)GetProperty(Properties.EventsProperty.Key);
			// Null when there is no events property or no handler. Callers cast with as, so a
			// delegate of another type is never invoked.
			return (ep == null) ? null : ep[key];
		}
		
		#endregion properties
		
		
		#region change messaging

		internal virtual void Changed(ChangeType type)
		{
			ChangeType notify;
			bool dontUpdatePrepareDrawList;
			// The parent is told only when the flags report a change worth passing on, and it may
			// receive a different change type from the one given.
			if (flags.LeafChanged(type, out notify, out dontUpdatePrepareDrawList))
			{
				if (parent != null)
					parent.ChildChanged(this, notify, dontUpdatePrepareDrawList);
			}

			// Bounds changes also update the transform property, after the parent has been
			// notified.
			if (type == ChangeType.Bounds)
				OnBoundsChanged();
		}
		 
		#endregion change messaging

		/// <summary>
		/// Check if the given point is contained in the 'pixelBounds'.
		/// </summary>
		/// <param name="point">
		/// The point in Device coordinates.
		/// </param>
		/// <returns>
		/// True if the point lies within the pixel bounds, or if the pixel bounds are empty.
		/// </returns>
		/// <remarks>
		/// Shareable elements are never hit.
		/// </remarks> 
		protected bool PixelBoundsHitTest(Point point)
		{
			if (flags.Shareable)
				return false;
			//! depends on the last render for accuracy, and
			// may blow up surprisingly if
			// someone moves a picture after rendering...
			return pixelBounds.IsEmpty || pixelBounds.Contains(point);
		}


		/// <summary>
		/// Check if the given point is contained in the Element, including in child Elements.
		/// </summary>
		/// <param name="point">
		/// The point in Device coordinates.
		/// </param>
		/// <param name="skipDisabled">
		/// If true, this element will not be returned unless it AND ALL ANCESTORS have Enabled true.  Elements inside a Disabled element are never returned.
		/// </param>
		/// <param name="hitElement">
		/// The element that was hit.
		/// </param>
		/// <returns>
		/// True if an element was hit.
		/// </returns>
		/// <remarks>
		/// Do a tight test.  Shareable elements are never hit.
		/// </remarks> 
		public bool HitTest(Point point, bool skipDisabled, out Element hitElement)
		{
			// hitElement starts as null so that it is defined when an early test fails. The tests
			// short-circuit: the enabled check first, then the cheap pixel-bounds test, then
			// HitTestCore. Empty pixel bounds pass the pixel test, which leaves the decision to
			// HitTestCore.
			hitElement = null;

			// ensure this element is enabled (all upstream elements are enabled, as this is their traversal order)
			if ((skipDisabled && (!Enabled)) ||
				(!PixelBoundsHitTest(point)) ||
				(!HitTestCore(point, skipDisabled, out hitElement)))
				return false;
			
			return true;
		}

		/// <summary>
		/// Implemented by derived classes to do HitTest operation.
		/// </summary>
		/// <param name="point">
		/// The point in Device coordinates.
		/// </param>
		/// <param name="skipDisabled">
		/// Whether disabled elements are skipped.
		/// </param>
		/// <param name="hitElement">
		/// The Element hit.
		/// </param>
		/// <returns></returns>
		internal abstract bool HitTestCore(Point point, bool skipDisabled, out Element hitElement);


		internal abstract void PrepareDraw(DrawContext context);
		internal abstract void ClearPrepareDrawFlags();

		internal abstract bool Draw(DrawContext context);
		internal abstract void ClearDrawFlags();


		/// <param name="rectangle">
		/// A rectangle in Device (96 dpi) coordinates.
		/// </param>
		/// <param name="ctm">
		/// The current transformation matrix from this Element's Parent to Device coordinates.
		/// </param>
		/// <returns>
		/// True if the given rectangle completely contains TransformedBounds' Element area.
		/// </returns>
		/// <remarks>
		/// Inclusion test.  (Elements are not generally contained in one another.)
		/// </remarks>
		internal bool EnclosedTest(RectangleF rectangle, FMatrix ctm)
		{
			// ctm takes TransformedBounds from parent coordinates into the rectangle's device
			// space. A partial overlap returns false.
			return rectangle.Contains(ctm * TransformedBounds);
		}
	}
}

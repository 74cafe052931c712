/*
 * Holds an ordered collection of child Elements and maps coordinates between the children's space
 * and the page or device, with each concrete subclass supplying only its one-level child-to-parent
 * matrix. Matrices for the page, the device or any ancestor are built by composing that matrix up
 * the parent chain, and the inverse of the composed matrix converts the other way. Child add,
 * change and remove hooks keep a per-composite prepare-draw list in step with each child's
 * InPrepareDrawList flag, then raise Changed on the composite. Cloning deep-copies children
 * through Clone, disposing disposes them first, and hit testing walks children from last to first.
 */
namespace TorraNor.Drawing
{
  using System;
  using System.ComponentModel;
  using System.ComponentModel.Design.Serialization;
  using System.Drawing;
  using System.Drawing.Text;
  using TorraNor.Drawing.Properties;
  using TorraNor.Drawing.Styles;

  ///<summary>
  ///Container Element. Contains a collection of Elements.
  ///Composite children can transform their drawing and
  ///measuring from their internal unterlying Element-space
  ///to the Composite space, and vice-versa.
  ///</summary>
  /// <include file='doc\Composite.uex' path='docs/doc[@for="Composite"]/*' />
  public abstract class Composite : Element
  {
    /// <summary>
    /// Owned child list; it is created with this composite as its owner, so the collection knows
    /// which composite to report to.
    /// </summary>
    internal ElementCollection elements;

    internal Composite()
      : base( ElementFlags.DefaultComposite )
    {
      this.elements = new ElementCollection( this );
    }

    /// <summary>
    /// Copy constructor: each child is cloned rather than shared, so the copy and the original
    /// never hold the same child instance; the collection is pre-sized to the original's count.
    /// </summary>
    internal Composite( Composite original )
      : base( original, original.flags.CloneCompositeFlags() )
    {
      this.elements = new ElementCollection( this, original.elements.Count );

      foreach ( Element child in original.elements )
      {
        this.elements.Add( child.Clone() );
      }
    }

    /// <include file='doc\Composite.uex' path='docs/doc[@for="Composite.Dispose"]/*' />
    public override void Dispose()
    {
      // Children are disposed through the collection before the base Element disposes this
      // composite.
      elements.DisposeByParent();
      base.Dispose();
    }

    /// <include file='doc\Composite.uex' path='docs/doc[@for="Composite.IsComposite"]/*' />
    public override bool IsComposite
    {
      get
      {
        return true;
      }
    }

    /// <include file='doc\Composite.uex' path='docs/doc[@for="Composite.GetChildToParentMatrix"]/*' />
    public abstract FMatrix GetChildToParentMatrix();

    /// <include file='doc\Composite.uex' path='docs/doc[@for="Composite.CopyStylesTo"]/*' />
    public virtual void CopyStylesTo( Composite destination )
    {
      // use Internal styles incase style clear flags are set
      if ( ShouldSerializeBrushStyle() )
      {
        // A non-null, non-default brush style is cloned, so the destination gets its own instance
        // instead of sharing this one.
        destination.BrushStyle = (BrushStyle)BrushStyle.Clone();
      }
      else
      {
        // When this style is null or default, the destination's local value is reset rather than
        // overwritten with null.
        destination.ResetBrushStyle();
      }

      // use Internal styles incase style clear flags are set
      if ( ShouldSerializePenStyle() )
      {
        destination.PenStyle = (PenStyle)PenStyle.Clone();
      }
      else
      {
        destination.ResetPenStyle();
      }

      // use Internal styles incase style clear flags are set
      if ( ShouldSerializeTextStyle() )
      {
        destination.TextStyle = (TextStyle)TextStyle.Clone();
      }
      else
      {
        destination.ResetTextStyle();
      }

      // RenderStyle has no default check: null copies as null, anything else is cloned.
      if ( RenderStyle != null )
      {
        destination.RenderStyle = (RenderStyle)RenderStyle.Clone();
      }
      else
      {
        destination.RenderStyle = null;
      }
    }

    /// <include file='doc\Composite.uex' path='docs/doc[@for="Composite.PenStyle"]/*' />
    [Category( "Local Style" )]
    [Description( "Modifies the appearance of edges drawn by Shapes.")]
    public PenStyle PenStyle
    {
      get
      {
        return InternalPenStyle;
      }
      set
      {
        InternalPenStyle = value;
      }
    }

    /// <summary>
    /// Follows the ShouldSerialize/Reset naming pattern the designer finds by reflection; true only
    /// for a non-null, non-default pen style, and CopyStylesTo uses the same test.
    /// </summary>
    private bool ShouldSerializePenStyle()
    {
      return PenStyle != null && !PenStyle.IsDefault;
    }

    /// <summary>
    /// Clears the locally stored value by its property key instead of assigning null.
    /// </summary>
    private void ResetPenStyle()
    {
      ResetProperty( PenStyleProperty.Key );
    }

    /// <include file='doc\Composite.uex' path='docs/doc[@for="Composite.BrushStyle"]/*' />
    [Category( "Local Style" )]
    [Description( "Modifies the appearance of the filled areas drawn by Shapes.")]
    public BrushStyle BrushStyle
    {
      get
      {
        return InternalBrushStyle;
      }
      set
      {
        InternalBrushStyle = value;
      }
    }

    private bool ShouldSerializeBrushStyle()
    {
      return BrushStyle != null && !BrushStyle.IsDefault;
    }

    private void ResetBrushStyle()
    {
      ResetProperty( BrushStyleProperty.Key );
    }

    /// <include file='doc\Composite.uex' path='docs/doc[@for="Composite.TextStyle"]/*' />
    [Category( "Local Style" )]
    [Description( "Modifies the appearance of text.")]
    public TextStyle TextStyle
    {
      get
      {
        return InternalTextStyle;
      }
      set
      {
        InternalTextStyle = value;
      }
    }

    private bool ShouldSerializeTextStyle()
    {
      return TextStyle != null && !TextStyle.IsDefault;
    }

    private void ResetTextStyle()
    {
      ResetProperty( TextStyleProperty.Key );
    }

    /// <include file='doc\Composite.uex' path='docs/doc[@for="Composite.Elements"]/*' />
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Content )]
    public ElementCollection Elements
    {
      // Returns the live collection, not a copy; with Content visibility the designer serializes
      // the children themselves.
      get
      {
        return elements;
      }
    }

    /// <summary>
    /// The child is queued for preparation only when the caller asks, but Changed is raised on this
    /// composite either way.
    /// </summary>
    internal void ChildChanged( Element child, ChangeType type, bool addToPrepareDrawList )
    {
      if ( addToPrepareDrawList )
      {
        PrepareDrawListAdd( child );
      }
      Changed( type );
    }

    /// <summary>
    /// Uses GetOrInsertProperty, so the list exists even if nothing was queued before; the child's
    /// pixel bounds are unioned in before it is dropped from the list.
    /// </summary>
    internal void ChildRemoved( Element child, bool inPrepareDrawList )
    {
      // this prop is initialized in OnAdded() funcs
      PrepareDrawListProperty prepareDrawList = (PrepareDrawListProperty)GetOrInsertProperty( PrepareDrawListProperty.Key );

      // remove self from any invalidated bounds to prevent
      // phantom areas from remaining invalid
      prepareDrawList.UnionDeletedPixelBounds( child );

      // remove child from prepare draw list if necessary
      // if not in the list, the index is the end of the list or
      // .. a smaller number, and Remove will accomplish nothing
      if ( inPrepareDrawList )
      {
        prepareDrawList.Remove( child );
        // Clearing the flag keeps it matching list membership, which later callers rely on to
        // decide whether removal is needed.
        child.flags.InPrepareDrawList = false;
      }

      Changed( ChangeType.ChildShape );
    }

    /// <summary>
    /// A new child is always queued for preparation before the change is reported.
    /// </summary>
    internal void ChildAdded( Element child )
    {
      PrepareDrawListAdd( child );
      Changed( ChangeType.ChildShape );
    }

    /// <summary>
    /// Creates the list on first use, then adds the child and sets its flag together so the two
    /// never disagree.
    /// </summary>
    private void PrepareDrawListAdd( Element child )
    {
      // this prop is initialized in OnAdded() funcs
      PrepareDrawListProperty prepareDrawList = (PrepareDrawListProperty)GetOrInsertProperty( PrepareDrawListProperty.Key );

      prepareDrawList.Add( child );
      child.flags.InPrepareDrawList = true;
    }

    /// <summary>
    /// Uses GetProperty rather than GetOrInsertProperty, so it relies on the list having been
    /// created by an earlier add.
    /// </summary>
    internal void PrepareDrawListRemove( Element child )
    {
      PrepareDrawListProperty prepareDrawList = (PrepareDrawListProperty)GetProperty( PrepareDrawListProperty.Key );
      prepareDrawList.Remove( child );
      child.flags.InPrepareDrawList = false;
    }

    /// <summary>
    /// Starts from the first child's bounds rather than RectangleF.Empty, because a union with
    /// Empty would stretch the result to the origin; children at {0,0,10,10} and {5,5,10,10} give
    /// {0,0,15,15}.
    /// </summary>
    internal RectangleF ComputeInternalBounds()
    {
      int n = elements.Count;
      if ( n == 0 )
      {
        return RectangleF.Empty;
      }
      else
      {
        RectangleF r = elements[0].GetInternalBounds();
        for ( int i = 1; i < n; i++ )
        {
          r = RectangleF.Union( r, elements[i].GetInternalBounds() );
        }
        return r;
      }
    }

    /// <summary>
    /// Converts this element, then every child with the same unit, scale and conversion, and raises
    /// OnBoundsChanged once after all children are done.
    /// </summary>
    protected internal override void ConvertPage( GraphicsUnit unit, float scale, Scaling conversion )
    {
      base.ConvertPage( unit, scale, conversion );

      foreach ( Element element in elements )
      {
        element.ConvertPage( unit, scale, conversion );
      }

      OnBoundsChanged();
    }

    /// <include file='doc\Composite.uex' path='docs/doc[@for="Composite.GetChildToPageMatrix"]/*' />
    public FMatrix GetChildToPageMatrix()
    {
      // Recurses up the parent chain, composing this level's matrix with each ancestor's; at the
      // root, child-to-parent already is child-to-page. Translations of (10,0) here and (5,0) in
      // the parent map child point (0,0) to page (15,0).
      if ( parent == null )
      {
        return GetChildToParentMatrix();
      }
      else
      {
        return GetChildToParentMatrix() * parent.GetChildToPageMatrix();
      }
    }

    /// <include file='doc\Composite.uex' path='docs/doc[@for="Composite.GetChildToDeviceMatrix"]/*' />
    public FMatrix GetChildToDeviceMatrix()
    {
      // Same chain as the page matrix, except the root appends the page-to-device scaling.
      if ( parent == null )
      {
        return GetChildToParentMatrix() * GetPageToDeviceScaling();
      }
      else
      {
        return GetChildToParentMatrix() * parent.GetChildToDeviceMatrix();
      }
    }

    /// <include file='doc\Composite.uex' path='docs/doc[@for="Composite.GetChildToAncestorMatrix1"]/*' />
    public FMatrix GetChildToAncestorMatrix( Composite ancestor )
    {
      // Identity when the ancestor is this composite; reaching the root without meeting the
      // ancestor, including a null ancestor, throws ArgumentException.
      if ( ancestor == this )
      {
        return FMatrix.Identity;
      }
      else if ( parent == null )
      {
        throw new ArgumentException( "Ancestor not found in parent chain" );
      }
      else if ( ancestor == parent )
      {
        return GetChildToParentMatrix();
      }
      else
      {
        return GetChildToParentMatrix() * parent.GetChildToAncestorMatrix( ancestor );
      }
    }

    private RectangleF RectangleChildToParent(RectangleF r)
    {
      return GetChildToParentMatrix() * r;
    }

    /// <include file='doc\Composite.uex' path='docs/doc[@for="Composite.PointPageToChild"]/*' />
    public Vector PointPageToChild( Vector point )
    {
      // Every page- or device-to-child conversion rebuilds the chain matrix and inverts it on each
      // call.
      return GetChildToPageMatrix().Inverse.TransformPoint( point );
    }

    /// <include file='doc\Composite.uex' path='docs/doc[@for="Composite.PointDeviceToChild"]/*' />
    public Vector PointDeviceToChild( Vector point )
    {
      return GetChildToDeviceMatrix().Inverse.TransformPoint( point );
    }

    /// <include file='doc\Composite.uex' path='docs/doc[@for="Composite.VectorPageToChild"]/*' />
    public Vector VectorPageToChild( Vector vector )
    {
      return GetChildToPageMatrix().Inverse.TransformVector( vector );
    }

    /// <include file='doc\Composite.uex' path='docs/doc[@for="Composite.VectorDeviceToChild"]/*' />
    public Vector VectorDeviceToChild( Vector vector )
    {
      return GetChildToDeviceMatrix().Inverse.TransformVector( vector );
    }

    /// <include file='doc\Composite.uex' path='docs/doc[@for="Composite.RectanglePageToChild"]/*' />
    public RectangleF RectanglePageToChild( RectangleF r)
    {
      return GetChildToPageMatrix().Inverse * r;
    }

    /// <include file='doc\Composite.uex' path='docs/doc[@for="Composite.RectangleDeviceToChild"]/*' />
    public RectangleF RectangleDeviceToChild( RectangleF r)
    {
      return GetChildToDeviceMatrix().Inverse * r;
    }

    /// <include file='doc\Composite.uex' path='docs/doc[@for="Composite.PointChildToPage"]/*' />
    public Vector PointChildToPage( Vector point )
    {
      return GetChildToPageMatrix().TransformPoint( point );
    }

    /// <include file='doc\Composite.uex' path='docs/doc[@for="Composite.VectorChildToPage"]/*' />
    public Vector VectorChildToPage( Vector vector )
    {
      return GetChildToPageMatrix().TransformVector( vector );
    }

    /// <include file='doc\Composite.uex' path='docs/doc[@for="Composite.PointChildToDevice"]/*' />
    public Vector PointChildToDevice( Vector point )
    {
      return GetChildToDeviceMatrix().TransformPoint( point );
    }

    /// <include file='doc\Composite.uex' path='docs/doc[@for="Composite.VectorChildToDevice"]/*' />
    public Vector VectorChildToDevice( Vector vector )
    {
      return GetChildToDeviceMatrix().TransformVector( vector );
    }

    /// <summary>
    /// Returns early when no list was ever created; recursion reaches only children in the
    /// prepare-draw list, not every child, before this composite's own flags are cleared.
    /// </summary>
    internal override void ClearPrepareDrawFlags()
    {
      PrepareDrawListProperty prepareDrawList = (PrepareDrawListProperty)GetProperty( PrepareDrawListProperty.Key );
      if ( prepareDrawList == null )
      {
        return;
      }

      for ( int i = 0, n = prepareDrawList.Count; i < n; i++ )
      {
        prepareDrawList[i].ClearPrepareDrawFlags();
      }
      flags.ClearCompositePrepareDrawFlags();
    }

    /// <summary>
    /// Skipped entirely unless DrawActions is set; otherwise every child is cleared, whether or not
    /// it was queued.
    /// </summary>
    internal override void ClearDrawFlags()
    {
      if ( !flags.DrawActions )
      {
        return;
      }

      for ( int i = 0, n = elements.Count; i < n; i++ )
      {
        elements[i].ClearDrawFlags();
      }
      flags.ClearCompositeDrawFlags();
    }

    /// <summary>
    /// Children are tried from last to first and the first hit wins. The composite itself is never
    /// reported, so with no children the result is false and hitElement stays null.
    /// </summary>
    internal override bool HitTestCore( Point point, bool skipDisabled, out Element hitElement )
    {
      // default to composite hit area
      hitElement = null;

      // look in children next
      for ( int i = elements.Count; --i >= 0; )
      {
        if ( elements[i].HitTest( point, skipDisabled, out hitElement ) )
        {
          return true;
        }
      }

      return false;
    }
  }
}

/*
 * Holds the mutable render state used while elements draw: stacks of Graphics objects, clip data,
 * element flags, parent pixel bounds, style collections, pen, brush, text and render styles, and
 * transformation matrices. Each style push unions the new style with the current top, so unset
 * properties inherit, and drops the cached GDI+ object built from the old top. The Pen, Brush,
 * TextBrush and Font getters rebuild that object lazily, reusing shared default objects that are
 * never disposed. Every matrix change goes through InternalMatrix, which updates the Graphics
 * transform and invalidates the cached inverse, world-to-device matrix and pen transform. Pushes
 * and pops must be paired, and ResetState returns every stack to its base state.
 */
using System; 
using System.Diagnostics.CodeAnalysis;
using System.Collections;
using System.Security.Permissions;
using System.Drawing.Printing; 
using System.Drawing; 
using System.Drawing.Text; 
using System.Drawing.Imaging; 
using System.Drawing.Drawing2D; 
using System.Windows.Forms;
using System.Drawing.Design;
using System.Resources;

using TorraNor.Drawing.Properties;
using TorraNor.Drawing.Styles;

namespace TorraNor.Drawing
{
	/// <summary>
	/// The constructor is private, so the only instance created here is the static DefaultContext.
	/// </summary>
	public sealed class DrawContext
	{
		/// <summary>
		/// Null after ResetState; UnionEraseRegion, UnionDrawRegion, IntersectsClipRegion, PushClip
		/// and PopClip dereference it, so it must be assigned before they run.
		/// </summary>
		private TopBufferProperty			topBufferProperty;
		private Stack						graphicsStack;
		private Graphics					graphics;
		private ClipDataStack				clipStack;
		private LeafElement					leafElement;
		/// <summary>
		/// Extra page-to-device scaling that is not in the Graphics transform; WorldToDeviceMatrix
		/// appends it and PixelSize reads it.
		/// </summary>
		private Scaling						pageToDeviceScaling;
		private PrepareDrawListProperty		prepareDrawListProperty;
		private ElementFlagsStack			flagsStack;
		private RectangleStack				parentPixelBoundsStack;
		private HitPathProperty				hitPathProperty;
		private Stack						styleStack;
		private Stack						penStyleStack;
		private Pen							pen;
		private Stack						brushStyleStack;
		private Brush						brush;
		private Stack						renderStyleStack;
		private MatrixStack					matrixStack;
		private Matrix						matrix;
		/// <summary>
		/// Cache of the inverse of matrix, valid only while inverseSet is true.
		/// </summary>
		private Matrix						inverseMatrix;
		private bool						inverseSet;
		/// <summary>
		/// Cache of matrix followed by pageToDeviceScaling, valid only while toDeviceMatrixSet is
		/// true.
		/// </summary>
		private Matrix						toDeviceMatrix;
		private bool						toDeviceMatrixSet;
		/// <summary>
		/// False after any matrix change, so the Pen getter reapplies the pen transform even to a
		/// cached pen.
		/// </summary>
		private bool						penTransformSet;
		/// <summary>
		/// The pen that currently carries an inverse-matrix transform, or null; SetupPenTransform
		/// compares against it to know whether a reset is needed.
		/// </summary>
		private Pen							transformedPen;
		private TextProperty				textProperty;
		private Stack						textStyleStack;
		private Brush 						textBrush;
		private Font						font;

		private static readonly double		squareRoot2	 = Math.Sqrt(2.0);

		////////////////////////////////////////////////////////////////////////////////
		// The default render state
		//
		internal static readonly		PenStyle		DefaultPenStyle;
		private static readonly			BrushStyle		DefaultBrushStyle;
		internal static readonly		RenderStyle		DefaultRenderStyle;
		private static readonly			Pen				DefaultPen;
		private static readonly			Brush			DefaultBrush;
		internal static readonly		TextStyle		DefaultTextStyle;
		private static readonly			Brush			DefaultTextBrush;
		private static readonly			Font			DefaultFont;
		//
		// The default context
		//
		internal static readonly DrawContext DefaultContext;

		static DrawContext()
		{  
			DefaultPenStyle				= new PenStyle();
			// A width of 0 makes SetupPenTransform leave the pen untransformed, so the shared
			// DefaultPen never gets a Transform assigned.
			DefaultPenStyle.Width		= 0;
			DefaultPen					= DefaultPenStyle.ToPen();

			DefaultBrushStyle			= new SolidBrushStyle(SolidBrushStyle.DefaultColor);
			DefaultBrush				= DefaultBrushStyle.ToBrush();

			DefaultRenderStyle			= new RenderStyle(SmoothingMode.AntiAlias, PixelOffsetMode.None, CompositingQuality.AssumeLinear);

			DefaultTextStyle			= new TextStyle(TextStyle.DefaultColor);
			DefaultTextBrush			= DefaultTextStyle.ToBrush(null);
			DefaultFont					= DefaultTextStyle.ToFont();

			// Created last because the constructor's ResetState pushes the default styles and
			// assigns the default pen, brush and font, which must already exist.
			DefaultContext				= new DrawContext();
		}
	
		internal readonly static Matrix IdentityMatrix	= new Matrix();

		private DrawContext()
		{
			graphicsStack			= new Stack();
			clipStack				= new ClipDataStack();
			flagsStack				= new ElementFlagsStack();
			parentPixelBoundsStack	= new RectangleStack();
			styleStack				= new Stack();
			penStyleStack			= new Stack();
			brushStyleStack			= new Stack();
			textStyleStack			= new Stack();
			renderStyleStack		= new Stack();
			matrixStack				= new MatrixStack();
			inverseMatrix			= new Matrix();
			inverseSet				= false;
			toDeviceMatrix			= new Matrix();
			toDeviceMatrixSet		= false;
			penTransformSet			= false;
			pageToDeviceScaling		= Scaling.Identity;

			ResetState();
		}

		internal void ResetState()
		{
			// ResetClip runs first because PopClip restores state on graphics and calls the top
			// buffer, both of which are cleared by the later reset steps.
			ResetClip();
			ResetTopBufferProperty();
			// ResetMatrix and ResetPageUnitScale run before ResetGraphics so their changes reach
			// the Graphics object that is still current.
			ResetMatrix();
			ResetPageUnitScale();
			ResetGraphics();
			ResetPrepareDrawListProperty();
			ResetFlags();
			ResetParentPixelBounds();
			ResetHitPathProperty();
			ResetStyles();
			ResetPenStyle();
			ResetBrushStyle();
			ResetTextStyle();
			ResetRenderStyle();
			
			leafElement				= null;
			
			ResetTextProperty();
		}

		internal TopBufferProperty TopBufferProperty
		{
			get {return topBufferProperty;}
			set {topBufferProperty = value;}
		}

		internal void UnionEraseRegion(Rectangle r)
		{
			topBufferProperty.UnionEraseRegion(r);
		}
		
		internal void UnionDrawRegion(Rectangle r)
		{
			topBufferProperty.UnionDrawRegion(r);
		}
		
		internal bool IntersectsClipRegion(Rectangle r)
		{
			return topBufferProperty.IntersectsClipRegion(r);
		}
		
		private void ResetTopBufferProperty()
		{
			topBufferProperty = null;
		}

		//
		//	Drawing primitives require that a Graphics object be set.  This allows
		//	any kind of Graphics object to be used, including multiple concurrent
		//	Graphics objects.  This state mechanism is provided for convient
		//	Element rendering.
		//
		public bool InDisplayPass
		{
			get { return graphics != null; }
		}
		
		public Graphics Graphics
		{
			get { return graphics; }
		}
		
		internal void PushGraphics(Graphics value)
		{
			graphicsStack.Push(value);
			graphics = value;
			// Only the render style is applied to the newly pushed Graphics; the text style is not
			// reapplied here.
			RenderStyle.ModifyGraphics(graphics);
		}
		
		internal void PopGraphics()
		{
			// The previous Graphics becomes current again, but no style is reapplied to it.
			graphicsStack.Pop();
			
			if (graphicsStack.Count == 0)
				graphics = null;
			else
				graphics = (Graphics) graphicsStack.Peek();
		}
		
		private void ResetGraphics()
		{
			graphicsStack.Clear();
			graphics	= null;
		}

		//
		//	Most drawing occurs in the scope of a LeafElement, so
		//  LeafElement is a convenient place to keep state
		//
		internal LeafElement LeafElement
		{
			get { return leafElement; }
			set { leafElement = value; }
		}

		//
		//	Keep some state to determine how much the pen will over-paint,
		//	in device units.  This is useful for finding accurate element
		//	bounds in the case of a Leaf that is not a GraphicsLeaf (does
		//  not do it's own pen transform handling)
		//
		internal RectangleF PenBounds
		{
			get
			{
				Element element = this.LeafElement;
				
				if (element == null)
					return RectangleF.Empty;

				// Maps the leaf's pixel bounds back through the inverse of its element-to-device
				// matrix; with no current leaf the result is Empty.
				return element.PixelBounds*element.GetElementToDeviceMatrix().Inverse;
			}
		}

		//
		//	Convert a relative rectangle to a absolute rectangle based on the current
		//	LeafElement
		//
		internal RectangleF RelativeToAbsoluteBounds(RectangleF relative)
		{
			Element element = this.LeafElement;
			
			if (element == null)
				return RectangleF.Empty;

			// Resolves the relative rectangle against the current leaf's Bounds; with no leaf the
			// result is Empty.
			return CoordMath.RelativeToAbsoluteRectangle(relative, element.Bounds);
		}

		internal float PenWidthFudge
		{
			get
			{
				PenStyle penStyle = PenStyle;

				// When the pen width is not transformed, or there is no transform, the fudge is
				// simply one device pixel in page units.
				if (!penStyle.TransformWidth || matrix == null || matrix.IsIdentity)
					return PixelSize;
			
				Vector	v1;
				Vector	v2;
				
				CoordMath.GetBasis(WorldToDeviceMatrix, out v1, out v2);

				// The longer diagonal of the unit square after transformation gives the largest
				// stretch; for example basis vectors (2,0) and (0,2) give diagonals of length 2√2,
				// so the result is √2/(2√2) = 0.5 world units.
				return (float) (squareRoot2/Math.Max((v1 + v2).Length, (v2 - v1).Length));
			}
		}

		private float PixelSize
		{
			get
			{
				float horiz		= 1/pageToDeviceScaling.X;
				float vert		= 1/pageToDeviceScaling.Y;

				// Returns the coarser axis; for example scalings of 2 horizontally and 4
				// vertically give 0.5 and 0.25, so 0.5.
				return horiz > vert ? horiz : vert;
			}
		}

		//
		//	To help with rendering to devices with different page:device mappings
		//	set those on a DrawContext.  They do not affect the Graphics object's
		//	transform
		//
		internal void SetPageUnitScale(Picture picture)
		{
			// Requires a current Graphics; clearing toDeviceMatrixSet makes WorldToDeviceMatrix
			// pick up the new scaling on its next read.
			graphics.PageUnit		= picture.PageUnit;
			graphics.PageScale		= picture.PageScale;
			pageToDeviceScaling		= picture.GetPageToDeviceScaling();
			toDeviceMatrixSet		= false;
		}
		
		internal void ResetPageUnitScale()
		{
			if (graphics != null)
			{
				try
				{
					graphics.PageUnit	= GraphicsUnit.Display;
					graphics.PageScale	= 1;
				}
				catch
				{
					// Ignore Whidbey issue on file-based Graphics objects
				}
			}
			
			// Runs even when no Graphics is set or the page unit could not be changed, so the
			// scaling is always cleared.
			pageToDeviceScaling		= Scaling.Identity;
			toDeviceMatrixSet		= false;
		}
		
		internal PrepareDrawListProperty PrepareDrawListProperty
		{
			get {return prepareDrawListProperty;}
			set {prepareDrawListProperty = value;}
		}
		
		private void ResetPrepareDrawListProperty()
		{
			prepareDrawListProperty		= null;
		}
		
		internal ElementFlags TopFlags
		{
			get {return flagsStack.Top;}
		}

		internal ElementFlags PushCompositePrepareDrawFlags(ElementFlags flags)
		{
			return flagsStack.PushCompositePrepareDraw(flags);
		}

		internal ElementFlags PushCompositeDrawFlags(ElementFlags flags)
		{
			return flagsStack.PushCompositeDraw(flags);
		}

		internal void PushDisableErase()
		{
			flagsStack.PushDisableErase();
		}

		internal void PushForcePruneDraw()
		{
			flagsStack.PushForcePruneDraw();
		}

		internal void PopFlags()
		{
			flagsStack.Pop();
		}

		private void ResetFlags()
		{
			flagsStack.Clear();
		}
		
		internal Rectangle ParentPixelBounds
		{
			get { return parentPixelBoundsStack.Top; }
		}

		/// <summary>
		/// Grows the top entry, which PushParentPixelBounds starts out as Empty.
		/// </summary>
		internal void UnionParentPixelBounds(Rectangle rectangle)
		{
			parentPixelBoundsStack.Union(rectangle);
		}

		internal void PushParentPixelBounds()
		{
			parentPixelBoundsStack.Push(Rectangle.Empty);
		}

		internal void PopParentPixelBounds()
		{
			parentPixelBoundsStack.Pop();
		}

		private void ResetParentPixelBounds()
		{
			parentPixelBoundsStack.Clear();
		}

		internal HitPathProperty HitPathProperty
		{
			get {return hitPathProperty;}
			set {hitPathProperty = value;}
		}

		internal void ResetHitPathProperty()
		{
			hitPathProperty		= null;
		}

		internal TextProperty TextProperty
		{
			get {return textProperty;}
			set {textProperty = value;}
		}

		internal void ResetTextProperty()
		{
			textProperty		= null;
		}

		internal void PushStyles(StyleCollection styles)
		{
			styleStack.Push(styles);
		}

		internal void PopStyles()
		{
			styleStack.Pop();
		}

		internal Style FindStyle(string name)
		{
			// Stack enumeration starts at the most recently pushed collection, so the innermost
			// style with the name wins; null when no collection has it.
			foreach (StyleCollection styles in styleStack)
			{	
				Style style = styles[name];

				if (style != null)
					return style;
			}
			
			return null;
		}
		
		private void ResetStyles()
		{
			styleStack.Clear();
		}

		public Pen Pen
		{
			get
			{
				PenStyle penStyle = PenStyle;
				
				//
				//	If the pen is context-dependent, then dump the current pen because
				//	the properties that it is based on may have changed
				//
				if (penStyle.IsContextDependent)
					DisposePen();

				// Cached until a style push or pop, or until a context-dependent style forces a
				// rebuild on every read.
				if (pen == null)
				{
					if (penStyle == DefaultPenStyle)
						pen = DefaultPen;
					else
						pen = penStyle.ToPen(this);
						
					if (transformedPen != null)
						transformedPen = null;
						
					SetupPenTransform(penStyle);
				}
				else
				{
					// A cached pen still needs its transform refreshed after the matrix has
					// changed.
					if (!penTransformSet)
						SetupPenTransform(PenStyle);
				}
					
				return pen;
			}
		}
		
		private void SetupPenTransform(PenStyle penStyle)
		{
			// No inverse transform is used when there is no matrix, when the width should scale
			// with the world transform, or when the width is 0; a previously transformed pen is
			// reset to identity.
			if (matrix == null || penStyle.TransformWidth || penStyle.Width == 0)
			{
				//	Check if the pen was transformed and set pen to default if it was
				if (pen == transformedPen)
				{
					transformedPen = null;
					pen.ResetTransform();
				}
			}
			else
			{
				// Setting the inverse world matrix on the pen cancels the Graphics transform for
				// the pen, keeping its width constant in page units.
				pen.Transform	= InverseMatrix;

				transformedPen	= pen;
			}

			penTransformSet = true;
		}

		public PenStyle PenStyle
		{
			get {return (PenStyle)penStyleStack.Peek();}
		}
		
		internal void PushPenStyle(PenStyle value)
		{
			// The union with the current top lets unset properties inherit; the old pen is dropped
			// because it no longer matches the top style.
			penStyleStack.Push(value.Union(PenStyle));
			
			DisposePen();
		}
		
		internal void PopPenStyle()
		{
			penStyleStack.Pop();
			
			DisposePen();
		}
		
		private void ResetPenStyle()
		{
			penStyleStack.Clear();

			penStyleStack.Push(DefaultPenStyle);
			
			DisposePen();

			pen					= DefaultPen;
		}

		private void DisposePen()
		{
			// Defaults are shared statics, so they are never disposed, only dereferenced.
			if (pen != null && pen != DefaultPen)
				pen.Dispose();
				
			pen				= null;
				
			if (transformedPen != null)
				transformedPen = null;
		}

		public Brush Brush
		{
			get
			{
				BrushStyle brushStyle		= BrushStyle;

				//
				//	If the brush is context-dependent, then dump the current brush because
				//	the properties that it is based on may have changed
				//
				if (brushStyle.IsContextDependent)
					DisposeBrush();

				// Built lazily from the top brush style, with the shared DefaultBrush reused for
				// the default style.
				if (brush == null)
				{
					if (brushStyle == DefaultBrushStyle)
						brush = DefaultBrush;
					else
						this.brush = brushStyle.ToBrush(this);
				}
				
				return brush;
			}
		}
	
		private BrushStyle BrushStyle
		{
			get {return (BrushStyle)brushStyleStack.Peek();}
		}
		
		internal void PushBrushStyle(BrushStyle value)
		{
			brushStyleStack.Push(value.Union(BrushStyle));

			DisposeBrush();
		}
		
		internal void PopBrushStyle()
		{
			brushStyleStack.Pop();
			
			DisposeBrush();
		}
		
		internal void ResetBrushStyle()
		{
			brushStyleStack.Clear();

			brushStyleStack.Push(DefaultBrushStyle);
			
			DisposeBrush();

			brush = DefaultBrush;
		}
		
		private void DisposeBrush()
		{
			if (brush != null && brush != DefaultBrush)
				brush.Dispose();

			brush = null;
		}

		private Brush TextBrush
		{
			get
			{
				TextStyle style = TextStyle;
				
				//
				//	If the brush is context-dependent, then dump the current brush because
				//	the properties that it is based on may have changed
				//
				if (style.IsContextDependent)
					DisposeTextBrush();

				if (textBrush == null)
				{
					if (style == DefaultTextStyle)
						textBrush = DefaultTextBrush;
					else
						textBrush = style.ToBrush(this);
				}
				
				return textBrush;
			}
		}
	
		private Font Font
		{
			get
			{
				// Unlike the brushes, the font is never rebuilt for context-dependent styles; it
				// stays cached until the text style changes.
				if (font == null)
				{
					TextStyle textStyle = TextStyle;
					
					if (textStyle == DefaultTextStyle)
						font = DefaultFont;
					else
						font = textStyle.ToFont();
				}
				
				return font;
			}
		}
	
		private TextStyle TextStyle
		{
			get {return (TextStyle)textStyleStack.Peek();}
		}
		
		internal Rectangle GetPixelBounds(string s, RectangleF r)
		{
			// The text is measured in world coordinates, mapped through WorldToDeviceMatrix, then
			// converted to whole pixels.
			RectangleF bounds		= TextStyle.GetTextBounds(Graphics, s, Font, r);
			   
			return CoordMath.RectangleDeviceToPixel(CoordMath.TransformRectangle(WorldToDeviceMatrix, bounds));
		}

		internal void DrawString(string s, RectangleF r)
		{
			TextStyle.DrawString(Graphics, s, Font, TextBrush, r);
		}

		internal void PushTextStyle(TextStyle value)
		{
			TextStyle newStyle	= value.Union(TextStyle);

			textStyleStack.Push(newStyle);

			// The merged style is applied to the current Graphics, which may be null outside a
			// display pass.
			newStyle.ModifyGraphics(graphics);

			DisposeTextBrush();
			DisposeFont();
		}
		
		internal void PopTextStyle()
		{
			textStyleStack.Pop();
			
			DisposeTextBrush();
			DisposeFont();
			
			// Reapplies the now-top style so the Graphics loses the settings of the popped one.
			TextStyle.ModifyGraphics(graphics);
		}
		
		internal void ResetTextStyle()
		{
			textStyleStack.Clear();

			textStyleStack.Push(DefaultTextStyle);
			
			DisposeTextBrush();
			DisposeFont();

			textBrush	= DefaultTextBrush;
			font		= DefaultFont;
			
			DefaultTextStyle.ModifyGraphics(graphics);
		}
		
		private void DisposeTextBrush()
		{
			if (textBrush != null && textBrush != DefaultTextBrush)
				textBrush.Dispose();

			textBrush = null;
		}

		private void DisposeFont()
		{
			if (font != null && font != DefaultFont)
				font.Dispose();

			font = null;
		}
		
		private RenderStyle RenderStyle
		{
			get {return (RenderStyle)renderStyleStack.Peek();}
		}
		
		internal void PushRenderStyle(RenderStyle value)
		{
			RenderStyle newStyle	= value.Union(RenderStyle);
			
			renderStyleStack.Push(newStyle);

			newStyle.ModifyGraphics(graphics);
		}
		
		internal void PopRenderStyle()
		{
			renderStyleStack.Pop();
			
			RenderStyle.ModifyGraphics(graphics);
		}
		
		private void ResetRenderStyle()
		{
			renderStyleStack.Clear();

			renderStyleStack.Push(DefaultRenderStyle);

			DefaultRenderStyle.ModifyGraphics(graphics);
		}

		///////////////////////////////////////////////////////////////////////////////
		//
		//	ClipData functions
		//
		//
		internal void PushClip(RectangleF eraseClip, RectangleF drawClip)
		{
			// A Graphics must have been pushed before clipping.
			Check.Operation(graphics != null);

			Rectangle eraseRectangle	= Rectangle.Empty;
			Rectangle drawRectangle		= Rectangle.Empty;

			// A zero-width or zero-height clip leaves the device rectangle Empty.
			if (drawClip.Width != 0 && drawClip.Height != 0)
				drawRectangle	= CoordMath.RectangleToClipBounds(CoordMath.TransformRectangle(WorldToDeviceMatrix, drawClip));

			// When both clips are equal, the draw rectangle is reused instead of being transformed
			// a second time.
			if (drawClip == eraseClip)
			{
				eraseRectangle	= drawRectangle;
			}
			else if (eraseClip.Width != 0 && eraseClip.Height != 0)
			{
				eraseRectangle	= CoordMath.RectangleToClipBounds(CoordMath.TransformRectangle(WorldToDeviceMatrix, eraseClip));
			}

			//
			//	Remember to not abuse Graphics.SetClip because of GDI+ bugs
			//
			GraphicsState state	= graphics.Save();
			// The Graphics state is saved before intersecting, and PopClip restores it; only the
			// draw clip is applied to the Graphics, while the erase clip goes to the top buffer.
			graphics.IntersectClip(drawClip);

			topBufferProperty.SetClipRectangles(eraseRectangle, drawRectangle);

			clipStack.Push(state, eraseRectangle, drawRectangle);
		}

		internal void PopClip()
		{
			// After restoring, the top buffer gets the rectangles of the entry now on top, or has
			// its rectangles reset when the stack is empty.
			graphics.Restore(clipStack.Pop().State);

			if (clipStack.Count > 0)
			{
				ClipData	clip		= clipStack.Top;

				topBufferProperty.SetClipRectangles(clip.EraseClip, clip.DrawClip);
			}
			else
				TopBufferProperty.ResetClipRectangles();
		}
		
		private void ResetClip()
		{
			while (clipStack.Count > 0)
				PopClip();
		}


		///////////////////////////////////////////////////////////////////////////////
		//
		//	Transformation functions
		//

		internal void PushTransformation(TransformProperty tp)
		{
			// The new matrix gets the current matrix appended, then tp prepends its own
			// transformation onto it before it becomes current.
			Matrix	newMatrix	= matrixStack.Push();
			
			if (matrix != null)
				newMatrix.Multiply(matrix, MatrixOrder.Append);
				
			tp.PrependTransformation(newMatrix);
			
			InternalMatrix		= newMatrix;
		}
		
		internal void PopTransformation()
		{
			matrixStack.Pop();
		
			// An empty stack leaves no matrix, which makes InternalMatrix reset the Graphics
			// transform.
			if (matrixStack.Count==0)
				InternalMatrix	= null;
			else
				InternalMatrix	= matrixStack.Top;
		}
		
		private void ResetMatrix()
		{
			matrixStack.Clear();
			
			//
			//	Throw out the matrix if it was set
			//
			if (matrix != null)
				InternalMatrix = null;
		}
		
		private Matrix InternalMatrix
		{
			set
			{
				matrix					= value;
				
				// Exceptions from the Graphics transform are swallowed so the caches below are
				// still invalidated.
				if (graphics!=null)
				{
					try
					{
						if (value == null)
							graphics.ResetTransform();
						else
							graphics.Transform		= value;
					}
					catch
					{
					}
				}					
					
				// Clearing these flags makes the inverse, the world-to-device matrix and the pen
				// transform recompute lazily on their next use.
				if (inverseSet)
					inverseSet	= false;

				if (toDeviceMatrixSet)
					toDeviceMatrixSet	= false;

				if (penTransformSet)
					penTransformSet	= false;
			}
		}
		
		private Matrix InverseMatrix
		{
			get
			{
				if (!inverseSet)
				{
					// The shared inverseMatrix is reset to identity and then the current matrix is
					// appended, which copies it before inverting; with no matrix the inverse stays
					// identity.
					inverseMatrix.Reset();
					
					if (matrix != null)
					{
						inverseMatrix.Multiply(matrix, MatrixOrder.Append);
						inverseMatrix.Invert();
					}
					
					inverseSet		= true;
				}
				
				return inverseMatrix;
			}
		}

		public Matrix WorldToDeviceMatrix
		{
			get
			{
				if (!toDeviceMatrixSet)
				{
					// The same Matrix object is returned on each read and overwritten on
					// recompute, so callers must not keep or modify it.
					toDeviceMatrix.Reset();
					
					if (matrix != null)
						toDeviceMatrix.Multiply(matrix, MatrixOrder.Append);
					
					// Scaling is appended after the world matrix; for example a translation of
					// (10,0) with scaling (2,2) maps the point (0,0) to (20,0).
					if (!pageToDeviceScaling.IsIdentity)
						toDeviceMatrix.Scale(pageToDeviceScaling.X, pageToDeviceScaling.Y, MatrixOrder.Append);
					
					toDeviceMatrixSet	= true;
				}
					
				return toDeviceMatrix;
			}
		}
	}
}

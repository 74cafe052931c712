/*
 * Keeps an off-screen 32-bit premultiplied ARGB bitmap for a canvas and tracks which parts of it
 * are dirty during a display pass. BeginDisplayPass sizes the bitmap to the canvas, marks newly
 * exposed strips dirty and pushes the bitmap's Graphics onto the DrawContext. Callers then add
 * dirty rectangles through the Union methods and test items with IntersectsClipRegion.
 * EndDisplayPass copies the bitmap to the control, clipped to the dirty area, and clears the
 * state. The dirty area is held as a rectangle path plus its bounding box, and a Region is built
 * from them only when a clip is needed.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace TorraNor.Drawing.Properties
{
	/// <summary>
	/// The TopBufferProperty class provides a top level display buffer for a DrawingCanvas. The TopBufferProperty
	/// maintains an in-memory Bitmap which is scaled to the size of the DrawingCanvas. It also maintains the bounds
	/// of the areas into which the graphics subsystem is allowed to draw.
	/// </summary>
	internal sealed class TopBufferProperty : PropertyBase
	{
		/// <summary>
		/// Slot key for this property type, assigned once in the static constructor.
		/// </summary>
		public static readonly Int32 Key;
		/// <summary>
		/// Most rectangles kept in the path; beyond this the clip falls back to the bounding box in
		/// union.
		/// </summary>
		private const int Limit = 1024;

		// members...
		private System.Drawing.Rectangle union;
		/// <summary>
		/// Dirty rectangles since the last reset, filled with Winding so overlaps stay inside;
		/// union, above, is their bounding box, or the whole canvas when infinite.
		/// </summary>
		private System.Drawing.Drawing2D.GraphicsPath path;
		private int pathCount;
		/// <summary>
		/// Set once a rectangle arrives after Limit is reached; such rectangles live only in union.
		/// </summary>
		private bool pastLimit;
		/// <summary>
		/// True when the whole canvas is dirty; further unions are then ignored and no clip is
		/// applied.
		/// </summary>
		private bool infinite;

		/// <summary>
		/// Clip built from path or union; rebuilt only while graphicsInitialized is false.
		/// </summary>
		private Region region;

		/// <summary>
		/// Current canvas size; the buffer can be larger because it never shrinks.
		/// </summary>
		private Size maxClipSize;
		private System.Drawing.Rectangle eraseClip;
		private System.Drawing.Rectangle drawClip;
		/// <summary>
		/// drawClip intersected with union, the area IntersectsClipRegion tests against.
		/// </summary>
		private System.Drawing.Rectangle pruneRectangle;
		private Bitmap buffer;
		private Size bufferSize;
		private Graphics graphics;
		/// <summary>
		/// False whenever the dirty set changed after region and graphics.Clip were last built.
		/// </summary>
		private bool graphicsInitialized;

		static TopBufferProperty()
		{
			Key = PropertyBase.CreateKey();
			PropertyBase.SetTemplate(TopBufferProperty.Key, new TopBufferProperty());
		}

		public TopBufferProperty()
		{
			InitializeAll();
		}

		private void InitializeAll()
		{
			// The path must exist before ResetPath, which resets it in place.
			path = new GraphicsPath();
			ResetPath();
			infinite = false;
			region = new Region();
			region.MakeEmpty();
			graphicsInitialized = false;
		}

		public override void Dispose()
		{
			DisposePath();
			DisposeRegion();
			DisposeBuffer();
			DisposeGraphics();
		}

		private void DisposePath()
		{
			if (path != null)
			{
				try
				{
					path.Dispose();
				}
				catch
				{
				}
				path = null;
			}
		}

		private void DisposeGraphics()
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
				graphics = null;
			}
		}

		private void DisposeRegion()
		{
			if (region != null)
			{
				try
				{
					region.Dispose();
				}
				catch
				{
				}
				region = null;
			}
		}

		private void DisposeBuffer()
		{
			if (buffer != null)
			{
				try
				{
					buffer.Dispose();
				}
				catch
				{
				}
				buffer = null;
			}
		}

		public override void Reset()
		{
			// Disposing drops buffer and graphics, so the next BeginDisplayPass allocates a new
			// bitmap; maxClipSize is kept.
			Dispose();
			InitializeAll();
		}

		protected internal override int TypeKey
		{
			get { return TopBufferProperty.Key; }
		}

		public Rectangle ClipBounds
		{
			get { return union; }
		}

		public Size BufferSize
		{
			get
			{
				if (buffer == null)
					return Size.Empty;
				else
					return bufferSize;
			}
		}

		public bool IsInfinite
		{
			get { return infinite; }
		}

		public bool IsEmpty
		{
			get { return (infinite == false) && union.IsEmpty; }
		}

		public Graphics Graphics
		{
			get
			{
				InitializeGraphics();
				return graphics;
			}
		}

		private void InitializeGraphics()
		{
			// Rebuilds at most once per change to the dirty set; the infinite state needs no clip
			// because MakeInfinite already cleared it.
			if (graphicsInitialized == false)
			{
				graphicsInitialized = true;
				if (infinite == false)
				{
					RegionMakeEmpty();
					// Past the limit the clip is the single bounding box, which can cover clean
					// pixels too but costs one rectangle.
					if (pastLimit)
						region.Union(union);
					else
						// the path's pixels as rectangles: libgdiplus clips to a path region with
						// the fill rule the Graphics last had, not the path's Winding
						using (Region pathRegion = new Region(path))
						using (Matrix identity = new Matrix())
							foreach (RectangleF scan in pathRegion.GetRegionScans(identity))
								region.Union(scan);
					this.graphics.Clip = this.region;
					// The prune rectangle is reset to the new union so item tests match the clip.
					ResetClipRectangles();
				}
			}
		}

		private void RegionMakeEmpty()
		{
			try
			{
				region.MakeEmpty();
			}
			catch
			{
				ResetRegionEmpty();
			}
		}

		private void RegionMakeInfinite()
		{
			try
			{
				region.MakeInfinite();
			}
			catch
			{
				ResetRegionInfinite();
			}
		}

		private void RegionUnion(Rectangle r)
		{
			try
			{
				region.Union(r);
			}
			catch
			{
				ResetRegionInfinite();
			}
		}

		private void RegionUnion(GraphicsPath p)
		{
			try
			{
				region.Union(p);
			}
			catch
			{
				ResetRegionInfinite();
			}
		}

		private void ResetRegionEmpty()
		{
			DisposeRegion();
			region = new Region();
			region.MakeEmpty();
		}

		private void ResetRegionInfinite()
		{
			DisposeRegion();
			region = new Region();
			region.MakeInfinite();
		}

		private void MakeEmpty()
		{
			ResetPath();
			infinite = false;
			union = Rectangle.Empty;
			RegionMakeEmpty();
			// Forces InitializeGraphics to install the now empty clip before the next drawing.
			graphicsInitialized = false;
		}

		private void MakeInfinite()
		{
			ResetPath();
			infinite = true;
			union = MaxClipRectangle;
			RegionMakeInfinite();
			graphics.ResetClip();
			// Marked built so InitializeGraphics leaves the unclipped state alone.
			graphicsInitialized = true;
		}

		private void ResetPath()
		{
			path.Reset();
			path.FillMode = FillMode.Winding;
			pathCount = 0;
			pastLimit = false;
		}

		public override PropertyBase Clone()
		{
			// Returns a fresh, empty instance; no buffer or dirty state is carried over.
			return new TopBufferProperty();
		}

		public void BeginDisplayPass(DrawContext context, Size size, bool copyOldBuffer)
		{
			// Size first, so the MaxClipRectangle used by ResetClipRectangles matches the new
			// canvas.
			SetMaximumClipSize(size, copyOldBuffer);
			ResetClipRectangles();

			context.TopBufferProperty = this;
			context.PushGraphics(graphics);
		}

		private void SetMaximumClipSize(Size value, bool copyOldBuffer)
		{
			Size oldClipSize = maxClipSize;
			maxClipSize = value;
			// Growth marks the uncovered strips dirty; with no buffer yet UnionClipRegion ignores
			// them, and the new bitmap below counts as fully dirty instead.
			AddExposedRectangles(oldClipSize, value);

			// A size that fits reuses the buffer, so bufferSize can exceed maxClipSize.
			if (buffer != null)
				if ((value.Width <= bufferSize.Width) && (value.Height <= bufferSize.Height))
					return;

			// A zero dimension cannot back a Bitmap, so any old buffer stays in use.
			if ((value.Width == 0) || (value.Height == 0))
				return;

			Bitmap oldBuffer = buffer;

			DisposeGraphics();

			this.buffer = new Bitmap(value.Width, value.Height, PixelFormat.Format32bppPArgb);
			this.bufferSize = value;
			this.graphics = Graphics.FromImage(buffer);
			// A new bitmap starts blank, so everything is dirty.
			MakeInfinite();

			// if we have an old buffer, copy it to the new one and clean up...
			if (oldBuffer != null)
			{
				// With the old pixels copied, only the exposed strips need redrawing, so the
				// infinite state is replaced by those strips again; without copying the whole
				// canvas stays dirty.
				if (copyOldBuffer)
				{
					// we are trying to preserve any drawing done by the user...
					graphics.DrawImageUnscaled(oldBuffer, 0, 0);
					MakeEmpty();
					AddExposedRectangles(oldClipSize, value);
				}
				try
				{
					oldBuffer.Dispose();
				}
				catch
				{
				}
			}
		}

		private void AddExposedRectangles(Size oldSize, Size newSize)
		{
			// Growing from 100x80 to 150x90 adds (100,0,50,90) on the right and (0,80,150,10) at
			// the bottom; their corner overlap is harmless in a union.
			if (newSize.Width > oldSize.Width)
				UnionClipRegion(new Rectangle(oldSize.Width, 0, newSize.Width - oldSize.Width, newSize.Height));
			if (newSize.Height > oldSize.Height)
				UnionClipRegion(new Rectangle(0, oldSize.Height, newSize.Width, newSize.Height - oldSize.Height));
		}

		/// <summary>
		/// A zero width or height means no limit, the whole canvas; the prune rectangle narrows to
		/// where drawing is both allowed and dirty.
		/// </summary>
		public void SetClipRectangles(Rectangle eraseClip, Rectangle drawClip)
		{
			// set the erase clip...
			if ((eraseClip.Width == 0) || (eraseClip.Height == 0))
				this.eraseClip = MaxClipRectangle;
			else
				this.eraseClip = eraseClip;
			// set the draw clip...
			if ((drawClip.Width == 0) || (drawClip.Height == 0))
				this.drawClip = MaxClipRectangle;
			else
				this.drawClip = drawClip;

			// set the prune rectangle...
			pruneRectangle = System.Drawing.Rectangle.Intersect(this.drawClip, union);
		}

		public void ResetClipRectangles()
		{
			eraseClip = MaxClipRectangle;
			drawClip = MaxClipRectangle;
			pruneRectangle = union;
		}

		private Rectangle MaxClipRectangle
		{
			get { return new Rectangle(0, 0, maxClipSize.Width, maxClipSize.Height); }
		}

		// memory object rectangle methods
		public void UnionEraseRegion(Rectangle r)
		{
			UnionClipRegion(Rectangle.Intersect(r, eraseClip));
		}

		public void UnionDrawRegion(Rectangle r)
		{
			UnionClipRegion(Rectangle.Intersect(r, drawClip));
		}

		internal void UnionClipRegion(Rectangle r)
		{
			// Without a buffer nothing is tracked yet, and the infinite state already covers r.
			if (buffer == null)
				return;
			if (infinite)
				return;
			r = Rectangle.Intersect(r, MaxClipRectangle);
			// Nothing to add when r lies wholly off the canvas.
			if (r.Width == 0 || r.Height == 0)
				return;

			// The installed clip is now stale and is rebuilt on the next Graphics access or
			// EndDisplayPass.
			if (graphicsInitialized)
				graphicsInitialized = false;
			// The first rectangle replaces union outright, since Rectangle.Union with the empty
			// (0,0,0,0) would stretch the box to the origin.
			if (pathCount == 0)
				union = r;
			else
				union = Rectangle.Union(union, r);
			if (pathCount < Limit)
			{
				path.AddRectangle(r);
				++pathCount;
			}
			else if (pastLimit == false)
				pastLimit = true;
		}

		public bool IntersectsClipRegion(Rectangle r)
		{
			// An empty prune rectangle, meaning nothing dirty inside the draw clip, rejects every
			// item.
			if (r.Width == 0 || r.Height == 0 || pruneRectangle.Width == 0 || pruneRectangle.Height == 0)
			{
				// empty rects cannot intersect
				return false;
			}
			else
			{
				return pruneRectangle.IntersectsWith(r);
			}
		}

		public void EndDisplayPass(DrawContext context, Graphics controlGraphics)
		{
			try
			{
				// Builds the region if rectangles were added after the last build; when infinite
				// the region is infinite and the whole buffer is copied.
				InitializeGraphics();
				controlGraphics.Clip = region;
				controlGraphics.DrawImageUnscaled(buffer, 0, 0);
			}
			catch
			{
			}
			finally
			{
				// Detaching and clearing run even if the copy throws, so the next pass starts from
				// an empty dirty set.
				context.TopBufferProperty = null;
				context.PopGraphics();
				this.MakeEmpty();
			}
		}
	}
}

using System.Drawing;

namespace TorraNor.Drawing
{
	/// <summary>
	/// The base class of Elements that draw themselves and have no children (the counterpart of Composite).
	/// </summary>
	/// <remarks>
	/// PrepareDraw computes the PixelBounds, invalidates the area drawn last time and the area to draw now,
	/// and prepares hit-testing; Draw paints the Element where the area being redrawn needs it.
	/// </remarks>
	public abstract class LeafElement : Element
	{
		internal LeafElement()
			: base(ElementFlags.Default)
		{
		}

		internal LeafElement(LeafElement original)
			: base(original, original.flags.CloneLeafFlags())
		{
		}


		/// <summary>
		/// Always false: a LeafElement has no children.
		/// </summary>
		public override bool IsComposite
		{
			get { return false; }
		}


		/// <summary>
		/// Returns the device pixels the Element covers when drawn with the state of the context
		/// (transformation and styles of the Element and its ancestors are in force).
		/// </summary>
		internal abstract Rectangle ComputePixelBounds(DrawContext context);

		/// <summary>
		/// Records what HitTestLeaf needs, with the state of the context in force.
		/// </summary>
		internal abstract void PrepareHitTest(DrawContext context);

		/// <summary>
		/// Tests whether the point (device coordinates) is on the visible Element.
		/// </summary>
		internal abstract bool HitTestLeaf(Point point);

		/// <summary>
		/// Paints the Element on context.Graphics; the Element's own properties are in force.
		/// </summary>
		internal abstract void DrawLeaf(DrawContext context);


		internal override void PrepareDraw(DrawContext context)
		{
			// The Element's own flags are combined with those its parent pushed.
			ElementFlags prepareFlags = flags.CombineLeafPrepareDraw(context.TopFlags);
			if (!prepareFlags.PrepareDrawActions)
			{
				flags.ClearLeafPrepareDrawFlags();
				return;
			}

			// The previous LeafElement is saved and put back in finally, so the outer leaf stays
			// current.
			LeafElement previous = context.LeafElement;
			context.LeafElement = this;
			BeginPrepareDraw(context);
			try
			{
				bool buffered = context.TopBufferProperty != null;

				// the area drawn last time must be repainted
				if (prepareFlags.Erase && buffered && !pixelBounds.IsEmpty)
					context.UnionEraseRegion(pixelBounds);

				if (!flags.Visible)
				{
					// Empty bounds mean a hidden Element adds nothing to the erase region next
					// time.
					pixelBounds = Rectangle.Empty;
				}
				else
				{
					// the area to draw now must be repainted too
					if (prepareFlags.PixelBounds)
					{
						pixelBounds = ComputePixelBounds(context);
						if (buffered && !pixelBounds.IsEmpty)
							context.UnionDrawRegion(pixelBounds);
					}

					// Hit-testing is refreshed whenever the pixel bounds are.
					if (prepareFlags.HitPath || prepareFlags.PixelBounds)
						PrepareHitTest(context);
				}
			}
			finally
			{
				EndPrepareDraw(context);
				context.LeafElement = previous;
				flags.ClearLeafPrepareDrawFlags();
			}
		}


		internal override void ClearPrepareDrawFlags()
		{
			flags.ClearLeafPrepareDrawFlags();
		}


		internal override bool Draw(DrawContext context)
		{
			ElementFlags drawFlags = flags.CombineLeafDraw(context.TopFlags);
			try
			{
				if (flags.Visible && MustPaint(context, drawFlags))
				{
					LeafElement previous = context.LeafElement;
					context.LeafElement = this;
					BeginDraw(context);
					try
					{
						DrawLeaf(context);
					}
					finally
					{
						EndDraw(context);
						context.LeafElement = previous;
					}
				}

				// Reports the pixel bounds to the parent even when the Element did not paint.
				if (drawFlags.ParentPixelBounds)
					context.UnionParentPixelBounds(pixelBounds);
			}
			finally
			{
				flags.ClearLeafDrawFlags();
			}
			// Always true, so a Composite's loop never stops at a leaf.
			return true;
		}


		/// <summary>
		/// A changed Element paints if it is in the area being redrawn (or unconditionally when not pruned);
		/// an unchanged one paints where the area being redrawn overlaps it, so it is not lost under
		/// the repainted background.
		/// </summary>
		private bool MustPaint(DrawContext context, ElementFlags drawFlags)
		{
			// Without a Graphics nothing can be painted.
			if (context.Graphics == null)
				return false;

			// Shareable Elements have no pixel bounds to prune with
			if (flags.Shareable)
				return true;

			if (drawFlags.Draw && !drawFlags.Prune)
				return true;

			// Without a buffer there is no clip to prune with, so the Element always paints.
			return context.TopBufferProperty == null || context.IntersectsClipRegion(pixelBounds);
		}


		internal override void ClearDrawFlags()
		{
			flags.ClearLeafDrawFlags();
		}


		internal override bool HitTestCore(Point point, bool skipDisabled, out Element hitElement)
		{
			hitElement = null;

			// an Element inside a hidden Composite is not displayed either
			for (Composite ancestor = parent; ancestor != null; ancestor = ancestor.Parent)
			{
				if (!ancestor.Visible)
					return false;
			}

			if (!flags.Visible || !HitTestLeaf(point))
				return false;

			hitElement = this;
			return true;
		}
	}
}

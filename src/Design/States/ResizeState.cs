/*
 * Resizes the selected elements while a grab handle is dragged. Enter records whether the
 * reference rectangle has width and height and, for an absolute reference, saves the reference
 * point and rotation angle. Each mouse move computes a new rectangle for the current handle,
 * builds a ScalingTranslation from the reference bounds to it, and applies it to every element
 * after restoring that element's saved bounds and transformation reference, so scaling never
 * builds up across moves. RestoreAndFinalChange applies the same matrix once more through
 * SetRelativeBounds, and Exit resets the matrix, reference bounds and handle.
 */
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel.Design;
using System.Drawing.Design;

namespace TorraNor.Drawing.Design.States
{
	internal class ResizeState : CommonTransformationState
	{
		ScalingTranslation matrix;
		float originalRotationAngle;
		bool transformAdornment;
		bool hasWidth, hasHeight;
		
		public ResizeState(RootDesigner designer)
			: base(designer)
		{
			matrix = ScalingTranslation.Identity;
		}

		protected override string TransactionDescription
		{
			get
			{
				return "Resize";
			}
		}

		protected override bool Changing
		{
			get
			{
				// While the matrix is identity, RestoreAndFinalChange only restores and applies
				// nothing.
				return !matrix.IsIdentity;
			}
		}

		// ElementState implementation
		protected override void Enter()
		{
			base.Enter();

			// Only an absolute reference point moves with the resize; the saved point and angle
			// let Abort put it back.
			transformAdornment =
				(d.ReferenceType == ReferenceType.Absolute);

			if (transformAdornment)
			{
				d.ConstantSpinLength = false;
				d.OriginalReferencePoint = d.ReferencePoint;
				originalRotationAngle = d.RotationAngle;
			}

			// A zero-width or zero-height reference, such as a straight line, cannot be scaled on
			// that axis; these flags steer NewBounds to handles on the other axis and reject moves
			// that would flatten a real dimension.
			hasWidth = d.ReferenceBounds.Width != 0;
			hasHeight = d.ReferenceBounds.Height != 0;

			matrix = ScalingTranslation.Identity;
		}

		protected override void SaveProperties(Element e)
		{
			base.SaveProperties (e);
			d.OriginalBounds.Add(e.Bounds);
			d.OriginalReferences.Add(e.TransformationReference);
		}

		protected override void ClearSavedProperties()
		{
			base.ClearSavedProperties ();
			d.OriginalBounds.Clear();
			d.OriginalReferences.Clear();
		}

		protected override void RestoreProperties(Element e, int index)
		{
			base.RestoreProperties (e, index);
			e.Bounds = d.OriginalBounds[index];
			e.TransformationReference =
				d.OriginalReferences[index];
		}

		public override void MouseMoveLeft(Point point)
		{
			RectangleF bounds = NewBounds(point);
			// Rejecting a collapsed dimension leaves the previous matrix and element bounds in
			// place for this move.
			if ((hasWidth && bounds.Width == 0) || (hasHeight && bounds.Height == 0))
				return;
			matrix = new ScalingTranslation(d.ReferenceBounds, bounds);

			// Apply the transform to each object, from its original.
			int i = 0;
			foreach (Element e in d.SelectedElements)
			{
				// Restoring first makes the matrix act on the original bounds rather than on the
				// previous move's result; the index is the element's position in SelectedElements.
				RestoreProperties(e, i++);
				e.SetRelativeBounds(matrix * e.GetRelativeBounds(d.Picture), d.Picture);
			}

			if (transformAdornment)
				d.ReferencePoint = matrix.TransformPoint(d.OriginalReferencePoint);

			d.View.InvalidateOverlay();
		}

		// Compute new bounds from a grab handle, aware of restrictions
		// based on the element bound (not adornment bounds).
		RectangleF NewBounds(Point point)
		{
			// Example: with zero width, a LeftTop corner drag becomes CenterTop, so only the
			// height changes; with zero height the corners map to left or right center. The handle
			// is written back to d.GrabHandle, so the change holds for the rest of the drag, and
			// if both sides are zero only the width rule applies.
			if (!hasWidth)
			{
				switch (d.GrabHandle)
				{
					case GrabHandle.LeftTop:
					case GrabHandle.RightTop:
						d.GrabHandle = GrabHandle.CenterTop;
						break;

					case GrabHandle.LeftBottom:
					case GrabHandle.RightBottom:
						d.GrabHandle = GrabHandle.CenterBottom;
						break;
				}
			}
			else if (!hasHeight)
			{
				switch (d.GrabHandle)
				{
					case GrabHandle.RightTop:
					case GrabHandle.RightBottom:
						d.GrabHandle = GrabHandle.RightCenter;
						break;

					case GrabHandle.LeftTop:
					case GrabHandle.LeftBottom:
						d.GrabHandle = GrabHandle.LeftCenter;
						break;
				}
			}

			// Corner handles take both coordinates from the snapped pointer; edge handles take one
			// from it and the other from the reference rectangle, while the anchor is taken from
			// the reference rectangle.
			Vector moving = SnapToGridDeviceToPicture(point);
			RectangleF orig = d.ReferenceBounds;
			RectangleF bounds = RectangleF.Empty;

			switch (d.GrabHandle)
			{
				case GrabHandle.LeftTop:
				{
					bounds = MinRectangle(moving, new Vector(
						orig.Right, orig.Bottom), (Vector) point);
					break;
				}
					
				case GrabHandle.CenterTop:
				{
					bounds = MinRectangle(new Vector(orig.Left, moving.Y),
						new Vector(orig.Right, orig.Bottom), (Vector) point);
					break;
				}
									
				case GrabHandle.RightTop:
				{
					bounds = MinRectangle(moving, new Vector(
						orig.Left, orig.Bottom), (Vector) point);
					break;
				}
									
				case GrabHandle.LeftCenter:
				{
					bounds = MinRectangle(new Vector(moving.X, orig.Top),
						new Vector(orig.Right, orig.Bottom), (Vector) point);
					break;
				}

				case GrabHandle.RightCenter:
				{
					bounds = MinRectangle(new Vector(moving.X, orig.Bottom),
						(Vector) orig.Location, (Vector) point);
					break;
				}
									
				case GrabHandle.LeftBottom:
				{
					bounds = MinRectangle(moving, new Vector(
						orig.Right, orig.Top), (Vector) point);
					break;
				}
									
				case GrabHandle.CenterBottom:
				{
					bounds = MinRectangle(new Vector(orig.Right, moving.Y),
						(Vector) orig.Location, (Vector) point);
					break;
				}
									
				case GrabHandle.RightBottom:
				{
					bounds = MinRectangle(moving, (Vector) orig.Location,
						(Vector) point);
					break;
				}
			}

			return bounds;
		}

		private RectangleF MinRectangle(Vector moving, Vector anchor, Vector mouse)
		{
			// With snapping on, a dragged coordinate that landed on the anchor would give zero
			// extent, so it is pushed one grid spacing toward the mouse side. Example: anchor X
			// 100, spacing 10, moving X snapped to 100 and mouse X below 100: the delta is
			// negative, so moving X becomes 90.
			if (d.Grid.Snap)
			{
				if (moving.X == anchor.X && hasWidth)
					moving.X += MinDelta(mouse.X - anchor.X, d.Grid.Spacing.Width);

				if (moving.Y == anchor.Y && hasHeight)
					moving.Y += MinDelta(mouse.Y - anchor.Y, d.Grid.Spacing.Height);
			}

			return CoordMath.CreateRectangleF(moving, anchor);
		}

		private float MinDelta(float delta, float min)
		{
			// A zero delta counts as positive, so the push goes toward larger coordinates.
			if (delta >= 0)
				return min;
			
			return -min;
		}

		/// <summary>
		/// Restores the element, then, if the drag changed anything, maps its picture-relative
		/// bounds through the final matrix and sets them with SetRelativeBounds.
		/// </summary>
		protected override void RestoreAndFinalChange(Element e, int index)
		{
			RestoreProperties(e, index);
			if (!Changing)
				return;

			// Transform matrix using picture as the parent
			RectangleF original = e.GetRelativeBounds(d.Picture);

			SetRelativeBounds(e, original, matrix * original);
		}

		protected override void  Abort()
		{
			// Puts back the reference point and angle saved in Enter before the base class rolls
			// back the elements.
			if (transformAdornment)
			{									
				d.ReferencePoint = d.OriginalReferencePoint;
				d.RotationAngle = originalRotationAngle;
			}

			base.Abort ();
		}

		protected override void  Exit()
		{
			// Clears the reference bounds, matrix and handle so later states do not see values
			// left from this resize.
			d.ReferenceBounds = RectangleF.Empty;
			matrix.Reset();
			d.GrabHandle = GrabHandle.None;
			base.Exit ();
		}
	}
}

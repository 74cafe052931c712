/*
 * Shears the selected elements along the axis at d.ReferenceAngle, driven by the pointer's
 * position relative to d.ReferencePoint. Enter saves the reference type (switching an element
 * reference to absolute when more than one element is selected), builds the x basis and turns the
 * current shear angle into a start shear. Each mouse move restores the original transformations
 * and applies shearing, the difference between the new shear and the start shear. An element whose
 * parent scales unequally, or whose combined rotation differs from the reference angle, gets a
 * full shear matrix; the others get their Shearing adjusted plus an offset correction.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel.Design;

namespace TorraNor.Drawing.Design.States
{
	internal class ShearState : CommonTransformationState
	{
		Vector referencePoint; // used to enforce end-equals-begin bounds
		ReferenceType originalType;
		const float epsilon = 0.008f;
		float startShear;
		float shearing;
		Vector xBasis;
		bool eliminateShear;

		public ShearState(RootDesigner designer)
			: base(designer)
		{
		}

		protected override string TransactionDescription
		{
			get
			{
				return "Shear";
			}
		}

		protected override bool Changing
		{
			get
			{
				// A shear equal to the start value leaves shearing at zero, which counts as no
				// change.
				return shearing != 0;
			}
		}

		// ElementState implementation
		protected override void Enter()
		{
			base.Enter();

			originalType = d.ReferenceType;

			if (d.LastSelectionCount != 1 &&
				d.ReferenceType == ReferenceType.Element)
				d.ReferenceType = ReferenceType.Absolute;

			d.ConstantSpinLength = true;

			d.View.Cursor = Cursors.Cross;
			
			referencePoint = d.ReferencePoint;

			xBasis = new Vector(1, 0).Rotate(d.ReferenceAngle);
			startShear = new Vector(1, 0).Rotate(d.ShearAngle)
				.GetShear(xBasis);
			shearing = 0;
		}

		public override void MouseMoveLeft(Point point)
		{
			Vector v = d.PointDeviceToPicture(point) -
				referencePoint;
			if (v.IsEmpty)
				return;

			float shear = -v.GetShear(xBasis);

			// A move whose shear magnitude exceeds 30 is ignored and leaves the last accepted
			// result in place.
			if (Math.Abs(shear) > 30f)
				return;

			// Near-zero shears snap to 0; with a single element selected, its Shearing is then set
			// to 0 outright instead of being adjusted by a difference.
			if (Math.Abs(shear) <= epsilon)
			{
				shear = 0;
				if (d.LastSelectionCount == 1)
					eliminateShear = true;
			}
			else
				eliminateShear = false;

			shearing = shear - startShear;

			// Apply the transform to each object.
			int i = 0;
			foreach (Element e in d.SelectedElements)
			{
				e.Transformation = d.OriginalTransforms[ i++ ];
				ShearElement(e);
			}

			d.View.InvalidateOverlay();
		}

		private void ShearElement(Element e)
		{
			bool common = false;

			FMatrix parentToPicture = e.GetParentToAncestorMatrix(d.Picture);
			if (parentToPicture.IsUnequalScale)
				common = true;

			FMatrix combined = e.Matrix * parentToPicture;
			if (!common &&
				(float) combined.RotationAngle != d.ReferenceAngle)
				common = true;

			if (common)
			{			
				// Moves the pivot to the origin, turns the reference axis onto x, shears, then
				// undoes the turn and the move, giving a shear along the reference axis about the
				// reference point.
				FMatrix op = FMatrix.Identity.Translate(-d.ReferencePoint)
					.Rotate(-d.ReferenceAngle)
					.Shear(shearing, 0)
					.Rotate(d.ReferenceAngle)
					.Translate(d.ReferencePoint);

				e.TransformByRelativeMatrix(op, d.Picture);
			}
			else
			{
				if (eliminateShear)
					e.Shearing = 0;
				else
					e.Shearing += shearing;

				Vector transReference = e.TransformationReferencePoint;
				Vector newReference = parentToPicture.Inverse.TransformPoint(
					d.ReferencePoint);

				// Points shift along the element's x axis by shearing times their distance along
				// its y axis, so the offset is moved by that amount measured from the pivot,
				// making the shear act about d.ReferencePoint instead of the element's own
				// reference.
				if (transReference != newReference)
				{
					transReference += e.Offset;
					Vector xAxis = new Vector(1, 0).Rotate(e.Rotation);
					Vector yAxis = xAxis.Perpendicular;
					double ydelta = newReference.Dot(yAxis) - transReference.Dot(yAxis);
					Vector offsetDelta = xAxis * ydelta * shearing;
					e.Offset -= offsetDelta;
				}
			}
		}

		protected override void FinalChange(Element e, Transformation original)
		{
			ShearElement(e);
		}

		protected override void Abort()
		{
			// Restores the reference type that Enter may have switched to absolute.
			d.ReferenceType = originalType;

			base.Abort ();
		}
	}
}

/*
 * Rotates the selected elements about d.ReferencePoint toward the direction from that point to the
 * pointer. Enter saves the reference type, switches an element reference to absolute when more
 * than one element is selected, and records the start angle. Each mouse move restores every
 * element's original transformation from d.OriginalTransforms and rotates it again, snapping near
 * right angles, or to 15-degree steps while Ctrl is held. A single element has its rotation set
 * directly; with several, each turns by the change from the start angle and its offset is swung
 * about the shared pivot.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel.Design;

namespace TorraNor.Drawing.Design.States
{
	internal class RotateState : CommonTransformationState
	{
		const float epsilon = 0.5f;
		bool singleObject;
		float startAngle;
		Vector rotationVector;
		ReferenceType originalType;

		Vector referencePoint; // used to enforce end-equals-begin bounds

		public RotateState(RootDesigner designer)
			: base(designer)
		{
		}

		protected override string TransactionDescription
		{
			get
			{
				return "Rotate";
			}
		}

		protected override bool Changing
		{
			get
			{
				return d.RotationAngle != startAngle;
			}
		}

		// ElementState implementation
		protected override void Enter()
		{
			base.Enter();

			singleObject = d.LastSelectionCount == 1;

			originalType = d.ReferenceType;

			if (!singleObject &&
				d.ReferenceType == ReferenceType.Element)
				d.ReferenceType = ReferenceType.Absolute;

			d.ConstantSpinLength = true;

			d.View.Cursor = Cursors.Cross;
			
			referencePoint = d.ReferencePoint;

			startAngle = d.ReferenceAngle;
			d.RotationAngle = startAngle;
		}

		public override void MouseMoveLeft(Point point)
		{
			rotationVector = d.PointDeviceToPicture(point) -
				referencePoint;
			// A pointer exactly on the pivot has no direction, so the move is ignored.
			if (rotationVector.IsEmpty)
				return;

			d.RotationAngle = (float) rotationVector.DegreeAngle;

			// Snaps within epsilon/2 either side of a multiple of 90. Example: 89.8 gives (89.8 +
			// 0.25) % 90 = 0.05, which snaps to 90; 90.3 gives 0.55, which does not.
			if (Math.Abs((d.RotationAngle + (epsilon / 2f)) % 90) <= epsilon)
				SnapToInterval(90f);
			else if ((Control.ModifierKeys & Keys.Control) != 0)
				SnapToInterval(15f);

			// Apply the transform to each object.
			int i = 0;
			foreach (Element e in d.SelectedElements)
			{
				e.Transformation = d.OriginalTransforms[ i++ ];
				RotateElement(e);
			}

			d.View.InvalidateOverlay();
		}

		private void SnapToInterval(float increment)
		{
			float interval = CoordMath.Round(d.RotationAngle / increment) * increment;
			// The vector is rebuilt from the snapped angle, so the elements turn to the snapped
			// angle rather than the raw pointer direction.
			rotationVector = new Vector(1, 0).Rotate(interval);
			d.RotationAngle = interval;
		}

		private void RotateElement(Element e)
		{
			// The picture-space rotation vector and angles are mapped into the element's parent
			// coordinates, so nested elements turn by the amount seen in the picture.
			FMatrix matrix = e.GetParentToAncestorMatrix(d.Picture);
			FMatrix inverse = matrix.Inverse;

			Vector v = inverse.TransformVector(rotationVector);
			if (singleObject)
				e.Rotation = (float) v.DegreeAngle;
			else
			{
				float angle = (float) (v.DegreeAngle - inverse.TransformAngle(startAngle));
				e.Rotation += angle;

				Vector transReference = e.TransformationReferencePoint;
				Vector newReference = inverse.TransformPoint(referencePoint);
				// When the element's own transformation reference is not the shared pivot, its
				// offset is rotated about the pivot by the same angle, so it turns around the
				// pivot and not only around itself.
				if (transReference != newReference)
				{
					transReference += e.Offset;
					e.Offset += transReference.Rotate(angle, newReference)
						- transReference;
				}
			}
		}

		protected override void FinalChange(Element e, Transformation original)
		{
			// Reapplies the rotation using the rotationVector kept from the last mouse move.
			RotateElement(e);
		}

		protected override void Abort()
		{
			// Restores the reference type that Enter may have switched to absolute.
			d.ReferenceType = originalType;

			base.Abort();
		}
	}
}

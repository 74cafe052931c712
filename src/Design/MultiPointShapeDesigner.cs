using System;
using System.ComponentModel;
using System.ComponentModel.Design;

using TorraNor.Drawing;

namespace TorraNor.Drawing.Design
{
	/// <summary>
	/// Designer of <see cref="MultiPointShape"/> elements.
	/// </summary>
	public class MultiPointShapeDesigner : ElementDesigner
	{
		private DesignerVerbCollection verbs;

		public MultiPointShapeDesigner()
		{
			verbs = new DesignerVerbCollection(new DesignerVerb[] {
				new DesignerVerb("Snap Points to Grid", new EventHandler(VerbSnapPointsToGrid)),
				new DesignerVerb("Apply Transformation", new EventHandler(VerbApplyTransformation))
			});
		}

		private MultiPointShape Shape
		{
			get
			{
				return (MultiPointShape) Component;
			}
		}

		public override DesignerVerbCollection Verbs
		{
			get
			{
				return verbs;
			}
		}

		/// <summary>
		/// Moves every point of the shape onto the nearest point of the designer's grid.
		/// The transformation is applied first, so the drawn points land on the grid.
		/// </summary>
		internal void VerbSnapPointsToGrid(object sender, EventArgs e)
		{
			RootDesigner root = DesignerHost.GetDesigner(DesignerHost.RootComponent) as RootDesigner;
			// Without a root designer there is no grid. An empty shape has nothing to snap, and no
			// transaction is opened for it.
			if (root == null || Shape.Points.Count == 0)
				return;

			using (DesignerTransaction t = CreateTransaction("Snap Points to Grid"))
			{
				ApplyTransformation();

				PointList points = Shape.Points;
				// Snapping happens in picture coordinates. Each point is mapped to the picture,
				// snapped, then mapped back into shape coordinates.
				FMatrix toPicture = Shape.GetElementToAncestorMatrix(RootPicture);
				FMatrix toShape = toPicture.Inverse;
				Grid grid = root.Grid;

				// One change notification covers the whole point list rather than one per point.
				RaiseComponentChanging("Points");
				for (int i = 0; i < points.Count; i++)
					points[i] = toShape.TransformPoint(grid.ForceSnapPoint(toPicture.TransformPoint(points[i])));
				RaiseComponentChanged("Points");

				t.Commit();
			}
		}

		/// <summary>
		/// Transforms the points of the shape by its transformation, then resets the transformation.
		/// </summary>
		internal void VerbApplyTransformation(object sender, EventArgs e)
		{
			if (!Shape.IsTransformed)
				return;

			using (DesignerTransaction t = CreateTransaction("Apply Transformation"))
			{
				ApplyTransformation();
				t.Commit();
			}
		}

		private void ApplyTransformation()
		{
			// This is read before Shape.ApplyTransformation, so the flags below describe what was
			// applied.
			Transformation tr = Shape.Transformation;
			if (tr.IsIdentity)
				return;

			RaiseComponentChanging();
			Shape.ApplyTransformation();
			RaiseComponentChanged("Points");
			if (tr.IsRotated)
				RaiseComponentChanged("Rotation");
			if (tr.IsScaled)
				RaiseComponentChanged("Scaling");
			if (tr.IsSheared)
				RaiseComponentChanged("Shearing");
			if (tr.IsTranslated)
				RaiseComponentChanged("Offset");
		}
	}
}

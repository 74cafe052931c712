/*
 * Selects elements with a lasso rectangle spanning from the mouse-down point to the cursor,
 * recomputing the enclosed elements into the designer's EnclosedResult whenever the rectangle
 * changes. On release those elements replace the selection, or the root is selected when none are
 * enclosed. A move with no button or leaving the view ends through Exit, which clears the lasso
 * and result.
 */
using System;
using System.ComponentModel.Design;
using System.Drawing;

namespace TorraNor.Drawing.Design.States
{
    /// <summary>
    /// Selection change with lasso
    /// </summary>
    internal class LassoState : ModifyState
	{
		public LassoState(RootDesigner designer) : base(designer)
		{
		}
		
		protected override void Enter()
		{
			d.View.Capture = true;
		}

		public override void MouseMoveLeft(Point point)
		{
			bool changed;
			Rectangle bounds = d.View.SetLassoPoints(d.MouseBegin, point, out changed);
			if (!changed)
			{
				return;
			}

			// blank selection causes null reference exceptions
			if (bounds.Width != 0 || bounds.Height != 0)
			{
				// must be contained within the selection, ungribbed
				bounds.Offset(1, 1);
				bounds.Width -= 2;
				bounds.Height -= 2;
				Picture.EnclosedTestResult result = d.EnclosedResult;
				d.Picture.EnclosedTest(CoordMath.RectangleToFloat(bounds), ref result);
				d.EnclosedResult = result;
			}

			d.View.InvalidateOverlay();
		}

		public override void MouseMoveNone(Point point)
		{
			Abort();
		}

		public override void MouseLeave()
		{
			Abort();
		}

		public override void MouseUpLeft(Point point)
		{
			if (d.EnclosedResult.Count > 0)
			{
				d.SelectionService.SetSelectedComponents(d.EnclosedResult, SelectionTypes.Replace);
			}
			else
			{
				d.SelectRoot();
			}

			Exit();
		}

		private void Exit()
		{
			d.View.Capture = false;
			d.View.ClearLasso();
			// EnclosedResult lives on the designer, so it is emptied for the next lasso.
			d.EnclosedResult.Clear();
			d.View.InvalidateOverlay();
            ChangeState(State.ObjectsSelected);
		}

		protected override void Abort()
		{
			Exit();
		}
	}
}

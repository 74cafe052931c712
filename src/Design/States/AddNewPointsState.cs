/*
 * Lets the user add, move and duplicate points of the primary selected multi-point shape with the
 * mouse. A press either grabs an existing handle (MoveExisting) or inserts a point after the
 * selection (MoveAdded); holding Control while moving a grabbed point switches to moving an
 * inserted copy of it (MoveDuplicate). The live edit changes Points directly while dragging; on
 * release it is undone and reapplied inside ApplyTransaction so it is recorded as one "Move Point"
 * or "Add Point" change. The state, movingIndex, original and originalSelection fields are shared
 * by these steps and let UndoChange roll back. Toolbox, selection, designer and command changes
 * leave through Exit.
 */
using System;
using System.Drawing;
using System.Drawing.Design;
using System.ComponentModel.Design;
using System.ComponentModel;
using System.Windows.Forms;
using TorraNor.Drawing.CommandBarAddIn;

namespace TorraNor.Drawing.Design.States
{
    /// <summary>
    /// Only keeps track whether we're still in some sort of extended creation mode,
    /// or if everything has ended so that we resume to a normal state.
    /// </summary>
    internal class AddNewPointsState : CreateMultiPointState
	{
		/// <summary>
		/// Set while Enter narrows the selection, so the SelectionChanged this causes does not call
		/// Exit.
		/// </summary>
		private bool ignoreSelectionChange;
		/// <summary>
		/// True when entered with no toolbox item selected, i.e. editing a shape rather than
		/// creating one; it keeps RootMode enabled and decides whether Exit reports the toolbox
		/// item as used.
		/// </summary>
		private bool editing;
		private AddNewPointsState.SubState state = SubState.Wait;
		/// <summary>
		/// Position of the grabbed point before the drag; UndoChange and MouseUpLeft put it back,
		/// and EnterMoveDuplicateIfValid measures the drag direction from it.
		/// </summary>
		private Vector original;
		/// <summary>
		/// Selection before the current press, restored whenever an added or duplicated point is
		/// removed again.
		/// </summary>
		private int originalSelection;
		/// <summary>
		/// Index in Points of the point that currently follows the mouse.
		/// </summary>
		private int movingIndex;
		/// <summary>
		/// Last known point count; ComponentChanged compares against it to shift Selection.
		/// </summary>
		private int pointCount;
		/// <summary>
		/// Saved on mouse down and put back by RestoreTransformationReference; the flag below is
		/// true only when it was replaced by an absolute one.
		/// </summary>
		private TransformationReference transformationReference;
		private bool restoreTransformationReference;
		
		public AddNewPointsState(RootDesigner designer) : base(designer)
		{
		}

		protected override void Enter()
		{
			// Without a multi-point primary selection there is nothing to edit, so the state
			// leaves at once.
			target = d.SelectionService.PrimarySelection as MultiPointShape;
			if (target == null)
			{
				Exit();
				return;
			}
		
			// With several components selected, the selection is reduced to the target; the flag
			// stops SelectionChanged from exiting meanwhile.
			if (d.SelectionService.SelectionCount > 1)
			{
				ignoreSelectionChange = true;
				try
				{
					d.SelectElement(target);
				}
				finally
				{
					ignoreSelectionChange = false;
				}
			}
			
			editing = d.ToolboxService.GetSelectedToolboxItem() == null;

			target.Disposed += target_Disposed;
			pointCount = Points.Count;
			d.View.PointAdornmentVisible = true;
			d.View.PointAdornmentUseDesignerPoints = false;
			d.View.PointAdornmentHighlightTwo = true;
			// New points are inserted after Selection, so starting on the last point appends them
			// at the end.
			Selection = pointCount - 1;
			ChangeSubState(SubState.Wait);
		}
		
		/// <summary>
		/// Exit when the toolbox is used.
		/// </summary>
		public override void ToolboxSelectionChanged(ToolboxItem item)
		{
			Exit();
		}
		
		/// <summary>
		/// If we're in editing mode, enable clicking the Struce Drawing mode again to turn off creation.
		/// </summary>
		public override void CommandStatus(CustomCommand command)
		{
			if (editing && command.ControlID == ControlID.RootMode)
			{
				command.Enabled = true;
				return;
			}
			
			base.CommandStatus(command);
		}
		
		/// <summary>
		/// Clicking the Struce Drawing mode again will turn off creation.
		/// </summary>
		public override void ExecuteCommand(CustomCommand command)
		{
			if (command.ControlID == ControlID.RootMode )
			{
				Exit();
				return;
			}
			
			base.ExecuteCommand(command);
		}
		
		public override void MouseDownLeft(Point point)
		{
			base.MouseDownLeft(point);
			transformationReference = target.TransformationReference;
			// For a transformed shape with a non-absolute reference, an absolute reference at the
			// current reference point is used during the drag; the saved one is restored on mouse
			// up, Escape or Exit.
			restoreTransformationReference = transformationReference.Type != TransformationReferenceType.Absolute && target.IsTransformed;
			if (restoreTransformationReference)
			{
				target.TransformationReference = TransformationReference.CreateAbsolute(target.TransformationReferencePoint);
			}
			
			// Capture marks a drag in progress; the move, up, Escape, Delete and Abort handlers
			// test it.
			d.View.Capture = true;

			originalSelection = Selection;
			int selection;
			HitResult result = d.View.HitTestPointAdornment(point, out selection);

			// Pressing on a point handle grabs that point; anywhere else inserts a new point after
			// the selection.
			if (result == HitResult.HandlePoint)
			{
				Selection = selection;
				originalSelection = Selection;
				original = Points[Selection];
				EnterMoveExisting();
			}
			else
			{
				Vector next = DeviceToElement(point);
				// If the press lands exactly on the selected point nothing is inserted yet; the
				// Add sub-state lets MouseMoveLeft insert once the mouse moves off it.
				if (!AddIfValid(next))
				{
					ChangeSubState(AddNewPointsState.SubState.Add);
				}
			}
		}

		public override void MouseMoveLeft(Point point)
		{
			base.MouseMoveLeft(point);

			// Ignores moves with no press in progress or after the edit was undone to Wait.
			if (!d.View.Capture || state == SubState.Wait)
			{
				return;
			}

			Vector next = DeviceToElement(point);

			if (state == SubState.MoveExisting || state == SubState.MoveAdded || state == SubState.MoveDuplicate)
			{
				// Positions equal to a neighbour are skipped, so consecutive points never
				// coincide; Control switches between moving the grabbed point and moving a copy.
				if (IsValidMove(next))
				{
					if (state == SubState.MoveExisting && IsControlDown)
					{
						EnterMoveDuplicateIfValid(next);
					}
					else if (state == SubState.MoveDuplicate && !IsControlDown)
					{
						EnterMoveExisting();
					}

					// Read after the calls above, which may have changed movingIndex.
					Points[movingIndex] = next;
					d.View.InvalidateOverlay();
				}
			}
			else
			{
				if (AddIfValid(next))
				{
					ChangeSubState(SubState.MoveAdded);
				}
			}
		}

		private bool IsControlDown
		{
			get { return (Control.ModifierKeys & Keys.Control) != 0; }
		}

		/// <summary>
		/// UndoChange first removes any inserted copy and restores Selection to the grabbed point,
		/// so movingIndex ends up on it.
		/// </summary>
		private void EnterMoveExisting()
		{
			UndoChange();
			ChangeSubState(SubState.MoveExisting);
			movingIndex = Selection;
			d.View.InvalidateOverlay();
		}

		/// <summary>
		/// Inserts a copy on the side the drag heads toward, by dotting the drag direction with the
		/// vectors to each neighbour. Example: original (0,0), previous (-1,0), next (1,0), drag to
		/// (2,0): beforeDot -2, afterDot 2, so the copy goes after. At an end, the missing side
		/// gets the negated dot of the other, so dragging away from the only neighbour puts the
		/// copy on the open end.
		/// </summary>
		private void EnterMoveDuplicateIfValid(Vector next)
		{
			// No copy while the point has not moved yet or while validDrag is false.
			if (original == next || !validDrag)
			{
				return;
			}

			// Puts the grabbed point back at original, so only the copy follows the mouse.
			UndoChange();

			Vector dir = next - original;
			double beforeDot = 0;
			double afterDot = 0;
			bool beforeValid = false;
			bool afterValid = false;

			if (originalSelection > 0)
			{
				beforeDot = dir.Dot(Points[originalSelection - 1] - original);
				beforeValid = true;
			}

			if (originalSelection < Points.Count - 1)
			{
				afterDot = dir.Dot(Points[originalSelection + 1] - original);
				afterValid = true;
			}

			if (!beforeValid)
			{
				beforeDot = -afterDot;
			}

			if (!afterValid)
			{
				afterDot = -beforeDot;
			}

			int insertOffset = beforeDot > afterDot ? 0 : 1;
			movingIndex = originalSelection + insertOffset;

			Points.Insert(movingIndex, next);
			Selection = movingIndex;
			ChangeSubState(SubState.MoveDuplicate);
		}

		/// <summary>
		/// Returns false without change when next equals the selected point; otherwise the new
		/// point becomes the selection.
		/// </summary>
		private bool AddIfValid(Vector next)
		{
			if (Points[Selection] == next)
			{
				return false;
			}

			movingIndex = Selection + 1;
			Points.Insert(movingIndex, next);
			Selection++;
			d.View.InvalidateOverlay();
			ChangeSubState(SubState.MoveAdded);

			return true;
		}

		/// <summary>
		/// Rejects a position equal to either neighbour of movingIndex, and for existing or
		/// duplicated points also while validDrag is false.
		/// </summary>
		private bool IsValidMove(Vector point)
		{
			if (movingIndex > 0)
			{
				if (Points[movingIndex - 1] == point)
				{
					return false;
				}
			}

			if (movingIndex < Points.Count - 1)
			{
				if (point == Points[movingIndex + 1])
				{
					return false;
				}
			}

			if (state == SubState.MoveExisting || state == SubState.MoveDuplicate)
			{
				if (!validDrag)
				{
					return false;
				}
			}

			return true;
		}

		public override void MouseUpLeft(Point point)
		{
			if (!d.View.Capture || state == SubState.Wait)
			{
				return;
			}

			Vector next = DeviceToElement(point);
			bool valid = IsValidMove(next);

			// The live edit is reverted before ApplyTransaction reapplies it, so the change
			// notifications bracket the whole edit; state is still the move sub-state here and
			// tells ApplyTransaction whether to set or insert.
			if (state == SubState.MoveExisting)
			{
				Points[movingIndex] = original;

				if (valid)
				{
					ApplyTransaction("Move Point", next);
				}
			}
			else if (state == SubState.MoveAdded || state == SubState.MoveDuplicate)
			{
				// Selection is reset for the removal and moved back to the new point only if the
				// add is applied.
				int after = Selection;
				Points.RemoveAt(movingIndex);
				Selection = originalSelection;

				if (valid)
				{
					ApplyTransaction("Add Point", next);
					Selection = after;
				}
			}

			RestoreTransformationReference();
			ChangeSubState(SubState.Wait);
			d.View.Capture = false;
			d.View.InvalidateOverlay();
		}

		/// <summary>
		/// Runs the change with changing/changed notifications in a named transaction, and for a
		/// transformed shape also the designer's apply-transformation verb; any exception ends the
		/// state through Abort.
		/// </summary>
		private void ApplyTransaction(string description, Vector next)
		{
			try
			{
				using (DesignerTransaction transaction = d.CreateTransaction(description))
				{
					d.RaiseComponentChanging(target, "Points");

					if (state == SubState.MoveExisting)
					{
						Points[movingIndex] = next;
					}
					else
					{
						Points.Insert(movingIndex, next);
					}

					d.RaiseComponentChanged(target, "Points", null, null);

					if (target.IsTransformed)
					{
						MultiPointShapeDesigner designer = (MultiPointShapeDesigner)d.DesignerHost.GetDesigner(target);
						designer.VerbApplyTransformation(this, EventArgs.Empty);
					}

					transaction.Commit();
				}
			}
			catch
			{
				Abort();
			}
		}
		
		public override void DoubleClick()
		{
			// this would be annoying to wait for the next normal mouse click
			Exit();
		}
		
		/// <summary>
		/// Snaps in picture coordinates, then maps through the inverse element-to-picture matrix,
		/// so stored points are in the shape's own coordinates.
		/// </summary>
		private Vector DeviceToElement(Point point)
		{
			Vector inPicture = SnapToGridDeviceToPicture(point);
			FMatrix transform = target.GetElementToAncestorMatrix(d.Picture);
			transform = transform.Inverse;
			return transform.TransformPoint(inPicture);
		}

		public override void KeyDownControl()
		{
			// In MoveExisting, Selection equals movingIndex, so this is the grabbed point's
			// current position; if it has not moved, no copy is made yet.
			if (state == SubState.MoveExisting)
			{
				EnterMoveDuplicateIfValid(Points[Selection]);
			}
		}

		public override void KeyUpControl()
		{
			// Drops the copy and moves the grabbed point to where the copy was, so the drag
			// continues without a jump.
			if (state == SubState.MoveDuplicate)
			{
				Vector next = Points[movingIndex];
				EnterMoveExisting();
				Points[movingIndex] = next;
			}
		}

		public override void ActiveDesignerChanged()
		{
			Exit();
		}

		public override void SelectionChanged()
		{
			if (!ignoreSelectionChange)
			{
				Exit();
			}
		}

		public override void KeyDownEscape()
		{
			// During a drag Escape only cancels the current edit and stays in the state; otherwise
			// it leaves.
			if (d.View.Capture)
			{
				UndoChange();
				RestoreTransformationReference();
				d.View.Capture = false;
			}
			else
			{
				Exit();
			}
		}

		public override void KeyDownDelete()
		{
			if (d.View.Capture)
			{
				KeyDownEscape();
			}

			// With fewer than three points the shape itself is destroyed and the root selected,
			// instead of removing the selected point.
			if (Points.Count < 3)
			{
				d.DesignerHost.DestroyComponent(target);
				d.SelectRoot();
			}
			else
			{
				try
				{
					using (DesignerTransaction transaction = d.CreateTransaction("Delete Point"))
					{
						d.RaiseComponentChanging(target, "Points");
						Points.RemoveAt(Selection);
						d.RaiseComponentChanged(target, "Points", null, null);
						transaction.Commit();
					}
				}
				catch
				{
					Abort();
				}
			}
		}

		private void target_Disposed(object sender, EventArgs e)
		{
			// Cleared first so Abort skips UndoChange and Exit skips the shape.
			target = null;
			Abort();
		}

		/// <summary>
		/// Shifts Selection one step back when the target's point count drops and one step forward
		/// when it rises, whatever index changed. Example: Delete Point on five points with
		/// Selection 2 gives count 4 and Selection 1.
		/// </summary>
		public override void ComponentChanged(ComponentChangedEventArgs ce)
		{
			if ((ce.Component != target || ce.Member.Name != "Points") && ce.Component != Points)
			{
				return;
			}

			if (Points.Count == 0)
			{
				return;
			}

			int newCount = Points.Count;
			if (pointCount > newCount)
			{
				Selection--;
			}
			else if (pointCount < newCount)
			{
				Selection++;
			}

			pointCount = newCount;
		}

		protected override void Abort()
		{
			// The live edit is undone only while a drag is in progress and the shape still exists.
			if (target != null && d.View.Capture)
			{
				UndoChange();
			}

			Exit();
		}

		/// <summary>
		/// Reverts only the uncommitted drag edit, chosen by sub-state, and returns to Wait so
		/// later moves are ignored until the next press.
		/// </summary>
		private void UndoChange()
		{
			if (state == SubState.Wait)
			{
				return;
			}

			if (state == SubState.MoveExisting)
			{
				Points[movingIndex] = original;
			}
			else if (state == SubState.MoveAdded || state == SubState.MoveDuplicate)
			{
				Points.RemoveAt(movingIndex);
				Selection = originalSelection;
			}

			ChangeSubState(SubState.Wait);
			d.View.InvalidateOverlay();
		}

		/// <summary>
		/// Picks the next state: object selection when no toolbox item is selected, otherwise
		/// choosing a creation point for another shape.
		/// </summary>
		private void Exit()
		{
			if (target != null)
			{
				RestoreTransformationReference();
				target.Disposed -= target_Disposed;
			}

			target = null;
			d.View.Capture = false;
			ChangeSubState(SubState.Wait);
			d.View.PointAdornmentVisible = false;
			
			// triggers any after refreshes
			if (!editing)
			{
				d.ToolboxService.SelectedToolboxItemUsed();
			}
			
			if (d.ToolboxService.GetSelectedToolboxItem() == null)
			{
				ChangeState(State.ObjectsSelected);

				if (editing)
				{
					d.RefreshCommandStatus();
				}
			}
			else
			{
				ChangeState(State.SelectCreationPoint);
			}
		}

		private void RestoreTransformationReference()
		{
			// The flag is cleared, so further calls do nothing until the next mouse down.
			if (restoreTransformationReference)
			{
				target.TransformationReference = transformationReference;
			}

			restoreTransformationReference = false;
		}

		private void ChangeSubState(AddNewPointsState.SubState newState)
		{
			state = newState;
		}

		public enum SubState
		{
			Wait,	// make sure at least on mouse button is up
			MoveExisting,
			/// <summary>
			/// Pressed on the selected point; waiting for the mouse to move off it before
			/// inserting.
			/// </summary>
			Add,
			MoveAdded,
			/// <summary>
			/// A copy of the grabbed point, inserted beside it, follows the mouse while Control is
			/// held.
			/// </summary>
			MoveDuplicate,
		}
	}
}

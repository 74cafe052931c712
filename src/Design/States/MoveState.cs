/*
 * Moves or duplicates the selected elements through a drag-drop started in Enter; DoDragDrop
 * returns only after the drag ends, so Enter also does the cleanup and returns to object
 * selection. During the drag, ClientIdleDragOver and DragEffectChanged place either the selected
 * elements (Move) or a copy set (Copy) at their saved locations plus a snapped delta.
 * ClientDragDrop commits the result in a "Move" or "Duplicate" transaction. Original locations and
 * reference point are saved first, so a cancelled move or a switch to copying can put them back.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;

namespace TorraNor.Drawing.Design.States
{
    /// <summary>
    /// Move after clicking on selected elements
    /// </summary>
    internal class MoveState : TransformationState
	{
		/// <summary>
		/// True while the drag is copying and the duplicates are shown.
		/// </summary>
		private bool duplicate;
		/// <summary>
		/// Reference bounds location at drag start; every delta is measured from it.
		/// </summary>
		private Vector start;
		/// <summary>
		/// Last applied delta, used to skip repeated drag-over events and to reapply when the
		/// effect changes.
		/// </summary>
		private Vector lastDelta;

		public MoveState(RootDesigner designer) : base(designer)
		{
		}

		private ElementCollection DuplicateElements
		{
			get { return d.View.Duplicates.Elements; }
		}

		protected override void Enter()
		{
			start = (Vector)d.ReferenceBounds.Location;
			lastDelta = Vector.Empty;
			
			d.OriginalLocations.Clear();
			d.DuplicateLocations.Clear();
			
			foreach (Element element in d.SelectedElements)
			{
				d.OriginalLocations.Add(element.Location);
			}

			d.OriginalReferencePoint = d.ReferencePoint;
			
			bool orgSpinVisible = d.View.SpinAdornmentVisible;
			d.View.SpinAdornmentVisible = false;
			
			// drag-drop
			duplicate = false;
			DragDropEffects answer = d.View.DoDragDrop(d, DragDropEffects.Move | DragDropEffects.Copy);
			if (answer == DragDropEffects.Move)
			{
				// dragged out of picture and dropped in desktop
				d.MenuDelete(this, EventArgs.Empty);
			}
			d.View.SpinAdornmentVisible = orgSpinVisible;
			
			// assume that the drag-drop is finished clean up reference to Duplicates
			DuplicateElements.DisposeAll();
			
			ChangeState(State.ObjectsSelected);
		}

		public override void DragLeave()
		{
			if (duplicate)
			{
				UndoDuplicate();
			}
			else
			{
				UndoMove();
			}
		}

		private void UndoMove()
		{
			// Relies on OriginalLocations being in the same order as SelectedElements, as filled
			// in Enter.
			int i = 0;
			foreach (Element element in d.SelectedElements)
			{
				element.Location = d.OriginalLocations[i++];
			}

			d.ReferencePoint = d.OriginalReferencePoint;
			d.View.InvalidateOverlay();
		}

		public override void ClientIdleDragOver(DragEventArgs drgevent, RootDesigner sourceDesigner)
		{
			if (sourceDesigner == null)
			{
				return;
			}

			Vector next = SnappedEnd(drgevent) - start;
			if (next == lastDelta)
			{
				return;
			}

			lastDelta = next;
			DragElements(drgevent.Effect, next);
		}

		private void DragElements(DragDropEffects effect, Vector delta)
		{
			ICollection target;
			PointList targetLocations;
			Picture picture;
			
			if (effect == DragDropEffects.Copy)
			{
				// begin duplicate
				if (!duplicate)
				{
					BeginDuplicate();
				}

				picture = d.View.Duplicates;
				target = DuplicateElements;
				targetLocations = d.DuplicateLocations;
			}
			else if (effect == DragDropEffects.Move)
			{
				// end duplicate
				if (duplicate)
				{
					UndoDuplicate();
				}

				picture = d.Picture;
				target = d.SelectedElements;
				targetLocations = d.OriginalLocations;
			}
			else
			{
				return;
			}

			// update location of duplicates
			int i = 0;
			// Each element is reset to its saved location and then offset by the whole delta, so
			// deltas never add up across events.
			foreach (Element element in target)
			{
				element.Location = targetLocations[i++];
				element.ChangeRelativeLocation(delta, picture);
			}

			d.ReferencePoint = d.OriginalReferencePoint + delta;
			d.View.InvalidateOverlay();
		}

		private Vector SnappedEnd(DragEventArgs drgevent)
		{
			// Mouse travel in picture coordinates is added to start and the sum snapped, so the
			// reference corner lands on the grid. Example: start (10,10) and 7 units of travel
			// right give (17,10) before snapping.
			return SnapToGrid(start + d.PointDeviceToPicture(new Vector(drgevent.X, drgevent.Y)) - d.PointDeviceToPicture((Vector)d.MouseBegin));
		}

		public override void DragEffectChanged(DragDropEffects newEffect)
		{
			// Nothing to redo when the effect already matches the current mode.
			if (newEffect == DragDropEffects.Copy && duplicate ||
				newEffect == DragDropEffects.Move && !duplicate)
			{
				return;
			}

			DragElements(newEffect, lastDelta);
		}
		
		private void BeginDuplicate()
		{
			UndoMove();
			d.InitializeDuplicates();
			d.View.Duplicates.Visible = true;
			duplicate = true;
		}

		private void UndoDuplicate()
		{
			d.View.Duplicates.Visible = false;
			duplicate = false;
		}

		public override void ClientDragDrop(DragEventArgs drgevent, RootDesigner sourceDesigner)
		{
			Check.Argument(ReferenceEquals(sourceDesigner, d), "sourceDesigner", "Must be equal to target.");
			ICollection elements;
			string description;
			PointList oldlocations;
			if (duplicate)
			{
				elements = DuplicateElements;
				oldlocations = d.DuplicateLocations;
				description = "Duplicate";
			}
			else
			{
				elements = d.SelectedElements;
				oldlocations = d.OriginalLocations;
				description = "Move";
			}

			using (DesignerTransaction transaction = d.CreateTransaction(description))
			{
				Vector end = SnappedEnd(drgevent);

				// A plain move is cancelled when FinishMove returns false; a duplicate is
				// committed regardless.
				if (!ActiveState.FinishMove(elements, oldlocations, start, end, d, d) && !duplicate)
				{
					transaction.Cancel();
				}
				else
				{
					if (duplicate)
					{
						// include elements for selection rect
						// a little wasteful, but we're operating in the dragover state so there's no way around it
						foreach (Element element in elements)
						{
							d.Duplicates.Add(element);
						}

						try
						{
							// Each element from the iterator is added to the container before the
							// duplicates become the selection; d.Duplicates is emptied even if
							// that fails.
							foreach (Element element in new RecursiveElementIterator(d.Duplicates))
							{
								d.DesignerHost.Container.Add(element);
							}

							d.SelectionService.SetSelectedComponents(d.Duplicates, SelectionTypes.Replace);
							}
						finally
						{
							d.Duplicates.Clear();
						}

					}
					transaction.Commit();
				}
			}

			// DoDragDrop then returns None, so Enter does not take the Move branch that deletes
			// the elements.
			drgevent.Effect = DragDropEffects.None;
			d.View.InvalidateOverlay();
		}
	}
}

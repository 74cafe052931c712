/*
 * Handles the designer's idle mode while elements are selected: it reports and runs the grouping,
 * point and z-order commands, snaps bounds to the grid, and turns left presses into switches to
 * the move, resize, rotate, shear or lasso states. Mouse input goes through HitAndUpdateCursor,
 * which hit-tests the view and picks a cursor, and HitAndSelect, which also adjusts the selection
 * before the caller picks a state. A left press on an element only arms checkDrag; the switch to
 * the move state happens later in MouseMoveLeft, and a left release, leaving the view, a hover
 * move or an abort disarms it. Edits run inside designer transactions and raise change
 * notifications on each parent whose element list changes. The parents list is scratch storage
 * shared by CreateGroup and UnGroup.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel.Design;
using System.Collections;
using TorraNor.Drawing.CommandBarAddIn;

namespace TorraNor.Drawing.Design.States
{
	// A non-resizing, non-rotating mode with objects selected
	internal class ObjectSelectedState : ModifyState
	{
		// Indicates whether we just need to check the element for a bounds move
		bool checkDrag = false;
		/// <summary>
		/// Scratch list holding the distinct parents in CreateGroup and the selected groups in
		/// UnGroup; both methods empty it before use, so nothing carries over between calls.
		/// </summary>
		ElementList parents;

		public ObjectSelectedState(RootDesigner designer)
			: base(designer)
		{
			parents = new ElementList();
		}

		/*
		 * The most recently selected element, or null if the root selected.
		 */
		Element PrimaryLeafSelection
		{
			get
			{
				// A primary selection that is not an Element, or is the picture itself, yields
				// null, so callers treat a root selection like having no leaf selected.
				Element primary = d.SelectionService.PrimarySelection as Element;
				return (primary != d.Picture) ? primary : null;
			}
		}

		int SelectionCount
		{
			get
			{
				return d.SelectionService.SelectionCount;
			}
		}

		bool RootSelected
		{
			get
			{
				// Checks whether the root is among the selected components, not whether it is the
				// primary one.
				return d.SelectionService.GetComponentSelected(d.Picture);
			}
		}

		// Element state implementation
		protected override void Enter()
		{
			checkDrag = false;
			d.View.Cursor = RootDesignerView.DefaultCursor;
			// Selecting the root when nothing is selected means the state always starts with at
			// least one selected component.
			if (d.SelectedComponents.Count == 0)
				d.SelectRoot();
		}

		/*
		 * Group EditCommand methods
		 */
		public override void CommandStatus(CustomCommand command)
		{
			switch (command.ControlID)
			{
				case ControlID.AddNewPoints:
					{
						// Only the primary selection is tested here, so other selected elements do
						// not matter; snapping below also requires exactly one selected component.
						command.Enabled =
							PrimaryLeafSelection is MultiPointShape;
						break;
					}

				case ControlID.SnapPointsToGrid:
					{
						command.Enabled = (SelectionCount == 1) &&
							(PrimaryLeafSelection is MultiPointShape);
						break;
					}

				case ControlID.CreateGroup:
					{
						// Grouping needs at least two selected components, the root not among
						// them, and no selected child of a group.
						command.Enabled = !RootSelected
							&& !d.GroupChildSelected && SelectionCount > 1;
						break;
					}

				case ControlID.UnGroup:
					{
						// Ungrouping needs exactly one selected component, which must be a Group
						// that is not itself inside a selected group.
						command.Enabled = !d.GroupChildSelected
							&& SelectionCount == 1 && PrimaryLeafSelection is Group;
						break;
					}

				default:
				{
					base.CommandStatus (command);
					break;
				}
			}

			// Set after every branch, including the base fallback, so every command queried in
			// this state reports unchecked.
			command.Checked = false;
		}

		public override void ExecuteCommand(CustomCommand command)
		{
			switch (command.ControlID)
			{
				case ControlID.AddNewPoints:
					{
						// The checked mark is set as the state changes; the next CommandStatus
						// call in this state clears it again.
						command.Checked = true;
						ChangeState (State.AddNewPoints);
						break;
					}

				case ControlID.SnapPointsToGrid:
					{
						MultiPointShapeDesigner designer =
							d.DesignerHost.GetDesigner(PrimaryLeafSelection) as
							MultiPointShapeDesigner;
						// If the primary selection has no MultiPointShapeDesigner, the command
						// does nothing.
						if (designer != null)
							designer.VerbSnapPointsToGrid(
								this, EventArgs.Empty);
						break;
					}

				case ControlID.CreateGroup:
					{
						CreateGroup();
						break;
					}

				case ControlID.UnGroup:
					{
						UnGroup();
						break;
					}

				default:
				{
					base.ExecuteCommand(command);
					break;
				}
			}
		}

		/// <summary>
		/// Adds each element of OrderedSelection, in that order, to a new Group, then sites the
		/// group in the designer container and selects it. Each distinct parent is announced as
		/// changing before its first child is taken and as changed once after all children are
		/// added, so every parent gets exactly one pair of notifications. The finally block empties
		/// parents even when a step throws; the transaction is then disposed without Commit.
		/// </summary>
		void CreateGroup()
		{
			Composite parent;
			try
			{
				using (DesignerTransaction t = d.CreateTransaction("Create Group"))
				{
					parents.Clear();

					Group group = new Group();

					foreach (Element e in d.OrderedSelection)
					{
						parent = e.Parent;
						Check.Operation(parent != null,
							"No Parent can be null");
						if (!parents.Contains(parent))
						{
							parents.Add(parent);
							d.RaiseComponentChanging(parent, "Elements");
						}

						group.Elements.Add(e);
					}

					foreach (Element p in parents)
						d.RaiseComponentChanged(p, "Elements");

					d.DesignerHost.Container.Add(group);
					d.SelectElement(group);

					t.Commit();
				}
			}
			finally
			{
				parents.Clear();
			}
		}

		/// <summary>
		/// Collects the selected Groups, opens no transaction when there are none, dissolves each
		/// through its GroupDesigner, and then replaces the whole selection with the former
		/// children, so any selected non-group elements drop out of the selection.
		/// </summary>
		void UnGroup()
		{
			Group group;
			GroupDesigner designer;

			parents.Clear();
			foreach (Element element in d.OrderedSelection)
			{
				group = element as Group;
				if (group != null)
					parents.Add(element);
			}

			if (parents.Count == 0)
				return;

			using (DesignerTransaction t = d.CreateTransaction("UnGroup"))
			{
				ArrayList newSelected = new ArrayList();

				foreach (Group g in parents)
				{
					// The children are read before designer.UnGroup runs, so the new selection is
					// built from the group's contents as they were before it was dissolved.
					newSelected.AddRange(g.Elements);

					designer = d.DesignerHost.GetDesigner(g) as GroupDesigner;
					designer.UnGroup();
				}

				parents.Clear();

				d.SelectionService.SetSelectedComponents(
					newSelected, SelectionTypes.Replace);

				t.Commit();
			}
		}

		/*
		 * Group common format information
		 */
		public override void FormatStatus(MenuCommand command)
		{
			// Format commands are off with an empty selection or whenever the root is selected;
			// otherwise they are on, and front/back are narrowed further by ZOrderStatus.
			if (SelectionCount == 0 || RootSelected)
				command.Enabled = false;
			else
			{
				command.Enabled = true;

				if (command.CommandID == StandardCommands.BringToFront ||
					command.CommandID == StandardCommands.SendToBack)
					ZOrderStatus(command);
			}
		}

		void ZOrderStatus(MenuCommand command)
		{
			// Only a single leaf selection is narrowed; with several selected elements front/back
			// stay enabled.
			if (SelectionCount > 1 || PrimaryLeafSelection == null)
				return;

			ElementCollection elements = PrimaryLeafSelection.Parent.Elements;
			int index = elements.IndexOf(PrimaryLeafSelection);

			// Example: in a parent holding 3 elements, the one at index 2 cannot come forward (2 <
			// 2 fails) and the one at index 0 cannot go back.
			if (command.CommandID == StandardCommands.BringToFront)
				command.Enabled = index < elements.Count - 1;
			else
				command.Enabled = index > 0;
		}

		public override void BringToFront()
		{
			ChangeZOrder("Bring to Front", true);
		}

		public override void BringForward()
		{
			MoveOneStep("Bring Forward", 1);
		}

		/// <summary>
		/// Uses the primary selection's index in its parent as the target, moving every selected
		/// element under that same parent to index + step; selected elements under other parents
		/// stay put. Example: primary at index 1 of 4 with step 1 targets index 2; at index 3 with
		/// step 1 the target equals Count, and at index 0 with step -1 it is negative, so nothing
		/// happens.
		/// </summary>
		void MoveOneStep(string description, int step)
		{
			if (PrimaryLeafSelection == null)
				return;

			Composite parent = PrimaryLeafSelection.Parent;
			if (parent == null)
				return;

			ElementCollection elements = parent.Elements;
			int index = elements.IndexOf(PrimaryLeafSelection);
			if (index == -1 || index + step < 0 || index + step == elements.Count)
				return;

			using (DesignerTransaction t = d.CreateTransaction(description))
			{
				for(int i = 0; i < d.OrderedSelection.Count; ++i)
				{
					Element element = (Element) d.OrderedSelection[i];
					if (parent == element.Parent)
					{
						d.RaiseComponentChanging(parent, "Elements");
						parent.Elements.MoveToIndex(element, index + step);
						d.RaiseComponentChanged(parent, "Elements", null, null);
					}
				}

				t.Commit();
			}
		}

		public override void SendToBack()
		{
			ChangeZOrder("Send to Back", false);
		}

		public override void SendBackward()
		{
			MoveOneStep("Send Backward", -1);
		}

		/// <summary>
		/// Bringing to front walks OrderedSelection forwards and moves each element to the tail;
		/// sending to back walks it backwards and moves each to the head. Either way the selected
		/// elements end up in their OrderedSelection order: for A then B, front gives ..., A, B and
		/// back gives A, B, ....
		/// </summary>
		void ChangeZOrder(string description, bool front)
		{
			using (DesignerTransaction t = d.CreateTransaction(description))
			{
				for(int i = 0; i < d.OrderedSelection.Count; ++i)
				{
					Element element;
					if (front)
						element = (Element) d.OrderedSelection[i];
					else
						element = (Element) d.OrderedSelection[
							d.OrderedSelection.Count - 1 - i];

					Composite parent = element.Parent;
					d.RaiseComponentChanging(parent, "Elements");
					if (front)
						parent.Elements.MoveToTail(element);
					else
						parent.Elements.MoveToHead(element);
					d.RaiseComponentChanged(parent, "Elements", null, null);
				}

				t.Commit();
			}
		}

		public override void AlignToGrid()
		{
			SnapBounds("Align to Grid", false);
		}

		public override void SizeToGrid()
		{
			SnapBounds("Size to Grid", true);
		}

		/// <summary>
		/// For each selected element, multi-point shapes first run VerbApplyTransformation, then
		/// the bounds relative to the picture have their top-left corner (and, when sizing, also
		/// their bottom-right corner) forced onto the grid. The transaction is committed only if at
		/// least one element changed and no checkout failed.
		/// </summary>
		void SnapBounds(string description, bool snapBottomRight)
		{
			bool changed = false;
			using (DesignerTransaction t = d.CreateTransaction(description))
			{
				foreach (Element element in d.SelectedElements)
				{
					try
					{
						MultiPointShapeDesigner designer =
							d.DesignerHost.GetDesigner(element) as MultiPointShapeDesigner;
						if (designer != null)
							designer.VerbApplyTransformation(this, EventArgs.Empty);

						// Bounds are taken relative to the picture so that nested elements are
						// snapped in the same coordinates as the grid.
						RectangleF bounds = element.GetRelativeBounds(d.Picture);

						Vector topLeft = d.Grid.ForceSnapPoint(bounds.Location);
						SizeF size;

						if (snapBottomRight)
						{
							Vector bottomRight = d.Grid.ForceSnapPoint(
								bounds.Location + new Vector(bounds.Size));

							size = new SizeF((PointF) (bottomRight - topLeft));

							// If both corners snap to the same grid line on an axis, the size
							// would be zero on that axis, so the unsnapped size is kept instead.
							if (size.Width == 0 || size.Height == 0)
								size = bounds.Size;
						}
						else
							size = bounds.Size;

						// An element for which SetRelativeBounds reports false is not counted as a
						// change.
						if (!SetRelativeBounds(element,
							bounds, new RectangleF(topLeft, size)))
							continue;

						changed = true;
					}
					catch (CheckoutException)
					{
						// A checkout failure stops the loop and clears changed, so the transaction
						// is disposed without Commit even if earlier elements were already
						// changed.
						changed = false;
						break;
					}
				}

				if (changed)
					t.Commit();
			}
		}

		// MouseHandler implementation
		public override void MouseDownLeft(Point point)
		{
			Element hitElement;
			Adornment hitAdornment;
			bool moveAllowed;
			// Selection is updated first, then the hit chooses the next step: an element, or a
			// selection frame that allows moving, arms checkDrag and stays here; a grab handle,
			// rotation or shear adornment stores its reference and switches state; anything else,
			// or a LastSelectionCount of zero, starts a lasso.
			HitResult hit = HitAndSelect(point,
				out hitElement, out hitAdornment, out moveAllowed);

			d.MouseBegin = point;
			if (d.LastSelectionCount > 0)
			{
				if (hit == HitResult.Element)
				{
					checkDrag = true;
					return;
				}
				else if (hit == HitResult.SelectionFrame)
				{
					// A selection frame only arms a drag when the adornment under it allows
					// moving.
					checkDrag = moveAllowed;
					return;
				}
				else if (hit.Type == HitType.GrabHandle)
				{
					d.GrabHandle = hit.Handle;
					SizableAdornment sizable = hitAdornment as SizableAdornment;
					Check.Operation(d.GrabHandle != GrabHandle.None
						&& sizable != null);
					// The sizable adornment's bounds become the rectangle the resize state scales
					// from.
					d.ReferenceBounds = sizable.Bounds;
					ChangeState(State.Resize);
					return;
				}
				else if (hit.Type == HitType.RotationAdornment)
				{
					SpinAdornment spin = hitAdornment as SpinAdornment;
					Check.Operation(spin != null);
					// The rotate state starts from the adornment's current angle.
					d.ReferenceAngle = spin.RotationAngle;
					ChangeState(State.Rotate);
					return;
				}
				else if (hit.Type == HitType.ShearAdornment)
				{
					SpinAdornment shear = hitAdornment as SpinAdornment;
					Check.Operation(shear != null);
					ChangeState(State.Shear);
					return;
				}
			}

			ChangeState(State.Lasso);
		}

		public override void MouseMoveLeft(Point point)
		{
			// The move state starts only once IsValidDeviceDrag accepts the pointer position;
			// until then the press has only selected.
			if (checkDrag && IsValidDeviceDrag(point))
			{
				// The current selection bounds become the reference rectangle for the move state.
				d.ReferenceBounds = d.View.SelectionBounds;
				checkDrag = false;
				ChangeState(State.Move);
			}
		}

		public override void MouseLeave()
		{
			checkDrag = false;
		}

		public override void MouseUpLeft(Point point)
		{
			checkDrag = false;
		}

		public override void MouseUpRight(Point point)
		{
			// A right click selects under the pointer the same way a left click does, so the
			// context menu opens for the clicked element.
			Element hitElement;
			Adornment hitAdornment;
			bool moveAllowed;
			HitAndSelect(point,
				out hitElement, out hitAdornment, out moveAllowed);

			// Set the cursor back before showing the popup.
			d.View.Cursor = RootDesignerView.DefaultCursor;

			// Show the popup context menu
			Point screenPoint = d.View.PointToScreen(point);
			CommandBarUtility.ShowPopUp(screenPoint.X, screenPoint.Y);
		}

		// Return the hit result after selecting
		HitResult HitAndSelect(Point point,
			out Element hitElement, out Adornment hitAdornment,
			out bool moveAllowed)
		{
			// A miss selects the root. A hit on an element or its frame makes that element
			// primary; if it was already selected among several, its selected descendants are
			// replaced by it, and if any ancestor up to the picture is selected, SelectElement is
			// called on it.
			HitResult hit = HitAndUpdateCursor(point,
				out hitElement, out hitAdornment, out moveAllowed);

			if (hit == HitResult.None)
				d.SelectRoot();
			else if (hitElement != null)
			{
				/* clicked on an element */
				if (hit.Type == HitType.Element ||
					hit.Type == HitType.SelectionFrame)
				{
					d.ClickedElement = true;

					d.SelectionService.SetSelectedComponents(
						new Object[] {hitElement}, SelectionTypes.Primary);

					/* clicked on an already-selected element */
					if (d.SelectionService.SelectionCount > 1
						&& Selected(hitElement))
					{
						/* my children are selected -> select me */
						Composite parent = hitElement as Composite;
						if (parent != null)
						{
							RecursiveElementIterator iterator =
								new RecursiveElementIterator(parent.Elements, false);
							
							// The walk through descendants stops once the number found equals the
							// selection count.
							int remaining = d.SelectionService.SelectionCount;
							ArrayList notSelected = null;
							foreach (Element element in iterator)
							{
								if (Selected(element))
								{
									if (notSelected == null)
										notSelected = new ArrayList();

									// Despite its name, notSelected gathers the descendants that
									// are selected; these are the ones left out of the new
									// selection.
									notSelected.Add(element);
									if (--remaining == 0)
										break;
								}
							}

							if (notSelected != null)
							{
								// The clicked element is placed first, followed by the selected
								// elements not found among its descendants.
								ArrayList newSelection = new ArrayList(
									d.SelectionService.SelectionCount - notSelected.Count);
								newSelection.Add(hitElement);

								foreach (Element element in d.SelectedElements)
									if (!notSelected.Contains(element))
										newSelection.Add(element);

								d.SelectionService.SetSelectedComponents(
									newSelection, SelectionTypes.Replace);
							}
						}

						/* if parents are selected, select me too */
						bool parentSelected = false;
						Composite p = hitElement.Parent;
						while (p != null)
						{
							if (Selected(p))
							{
								parentSelected = true;
								break;
							}

							// The picture is tested before the walk stops, so a selected root
							// counts as a selected ancestor.
							if (p == d.Picture)
								break;

							p = p.Parent;
						}

						if (parentSelected)
							d.SelectElement(hitElement);
					}
				}
			}

			return hit;
		}

		bool Selected(Element e)
		{
			return d.SelectionService.GetComponentSelected(e);
		}

		public override void MouseMoveNone(Point point)
		{
			// Hovering with no button pressed only updates the cursor and never the selection.
			checkDrag = false;

			Element hitElement;
			Adornment hitAdornment;
			bool moveAllowed;
			HitAndUpdateCursor(point,
				out hitElement, out hitAdornment, out moveAllowed);
		}

		// Return the hit result and set the cursor according to what was hit.
		HitResult HitAndUpdateCursor(Point point,
			out Element hitElement, out Adornment hitAdornment,
			out bool moveAllowed)
		{
			// Starts from the default cursor and replaces it by hit type; a permitted move
			// overrides everything with SizeAll. Moves are allowed on an element body whose
			// rectangular adornment permits it, or on a selected hot spot whose designer allows
			// Move.
			moveAllowed = false; // return value

			Cursor cursor = RootDesignerView.DefaultCursor; // Start out with something in mind
			HitResult hit = d.View.HitTest(point,
				out hitElement, out hitAdornment);

			if (hit.Type == HitType.Element)
			{
				RectangularAdornment r = hitAdornment as RectangularAdornment;
				moveAllowed = r != null ? r.MoveAllowed : false;
			}
			else if (hit.Type == HitType.GrabHandle)
			{
				// Set cursor to resize arrow
				switch (hit.Handle)
				{
					// Diagonal handles share cursors by direction: top-left and bottom-right use
					// NW-SE, top-right and bottom-left use NE-SW; any other handle value keeps the
					// default.
					case GrabHandle.LeftTop:
					case GrabHandle.RightBottom:
					{
						cursor = Cursors.SizeNWSE;
						break;
					}

					case GrabHandle.CenterTop:
					case GrabHandle.CenterBottom:
					{
						cursor = Cursors.SizeNS;
						break;
					}

					case GrabHandle.RightTop:
					case GrabHandle.LeftBottom:
					{
						cursor = Cursors.SizeNESW;
						break;
					}

					case GrabHandle.LeftCenter:
					case GrabHandle.RightCenter:
					{
						cursor = Cursors.SizeWE;
						break;
					}
				}
			}
			else if (hit.Type == HitType.RotationAdornment)
			{
				// Set cursor to rotate arrows
				cursor = RootDesignerView.RotateCursor;
			}
			else if (hit.Type == HitType.ShearAdornment)
			{
				// Set cursor to shear arrows
				cursor = RootDesignerView.ShearCursor;
			}
			else if (hit.Type == HitType.HotSpot)
			{
				if (d.SelectionService.GetComponentSelected(hitElement))
					moveAllowed = (ElementDesigner.AllowedOperations(hitElement)
						& DesignerOperations.Move) != DesignerOperations.None;
				else
					cursor = RootDesignerView.SelectCursor;
			}

			if (moveAllowed)
				cursor = Cursors.SizeAll;

			d.View.Cursor = cursor;

			return hit;
		}

		protected override void Abort()
		{
			// Disarms a pending drag before the base class undoes the rest.
			checkDrag = false;
			base.Abort ();
		}
	}
}

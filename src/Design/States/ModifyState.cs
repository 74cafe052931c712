using System;
using System.Windows.Forms;
using System.ComponentModel.Design;
using PointF = System.Drawing.PointF;
using System.Drawing;
using System.Drawing.Design;

using System.ComponentModel;

namespace TorraNor.Drawing.Design.States
{
    /// <summary>
    /// Defines states where there are selected <see cref="Element"/> and where the transformations (move, copy) of these is possible. 
    /// </summary>
	internal abstract class ModifyState : ActiveState {
		// transition commands
		// any clearing of edit mode so a complexity can be transformed
		// (since we may use the mouse to click off of that sub-area)
		// and override methods specific to each state

        /// <summary>
        /// Initializes a new instance of the <see cref="ModifyState"/>.
        /// </summary>
        /// <param name="designer">The corresponding <see cref="RootDesigner"/>.</param>
        public ModifyState(RootDesigner designer) : base(designer) {
		}

		#region Virtual Methods

        /// <summary>
        /// Handles a change of the selected toolbox item.
        /// </summary>
        public sealed override void ToolboxSelectionChanged(ToolboxItem item) {
			// A null item is ignored. A non-null item aborts the current modification before
			// switching to picking a creation point.
			if (item != null) {
				Abort();
				ChangeState(State.SelectCreationPoint);
			}
		}

		#endregion

		#region Non-Public Methods

        /// <summary>
        /// Sets the relative bounds of the <see cref="ElementDesigner"/> corresponding to the specified element.
        /// </summary>
        /// <param name="e">An element.</param>
        /// <param name="oldBounds">Old bounds.</param>
        /// <param name="newBounds">New bounds.</param>
        /// <returns><c>true</c> if new relative bounds are set; otherwise, <c>false</c>.</returns>
        protected bool SetRelativeBounds(Element e, RectangleF oldBounds, RectangleF newBounds) {
			// Equal bounds leave the designer untouched and return false, so callers can skip
			// counting the element as changed.
			if (oldBounds == newBounds)
				return false;

			// The element's designer must be an ElementDesigner.
			ElementDesigner ed = d.DesignerHost.GetDesigner(e) as ElementDesigner;
			ed.RelativeBounds = newBounds;

			return true;
		}

		#endregion
	}

    /// <summary>
    /// Defines states where the move hit area is pressed and locations of the element is changed.
    /// </summary>
	internal abstract class TransformationState : ModifyState {
		// for moving PointAdornment (ResizeState) to different Element in pick mode

        /// <summary>
        /// Initializes a new instance of the <see cref="TransformationState"/>.
        /// </summary>
        /// <param name="designer">The corresponding <see cref="RootDesigner"/>.</param>
		public TransformationState(RootDesigner designer) : base(designer) {
		}

		#region Virtual Properties

        /// <summary>
        /// Gets a value indicating if the transformation portion of the states is active.
        /// </summary>
        /// <remarks>
        /// The transformation portion of the state means the rotation, scaling and shear values.
        /// </remarks>
		public override bool IsTransformation {
			get {
				return true;
			}
		}

		#endregion
	}

    /// <summary>
    /// Defines commonly used states where element transformations (scaling, rotation and shearing) are possible.
    /// </summary>
	internal abstract class CommonTransformationState : TransformationState {
        /// <summary>
        /// Gets the description of the current transaction on <see cref="RootDesigner.DesignerHost"/>.
        /// </summary>
        protected abstract string TransactionDescription { get; }
        
        /// <summary>
        /// Gets a value indicating that <see cref="ComponentChanging"/> and <see cref="ComponentChanged"/> should be generated
        /// by <see cref="RestoreAndFinalChange"/> method.
        /// </summary>
        protected abstract bool Changing { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommonTransformationState"/>.
        /// </summary>
        /// <param name="designer">The corresponding <see cref="RootDesigner"/>.</param>
        public CommonTransformationState(RootDesigner designer) : base(designer) {
		}

        /// <summary>
        /// Handles the <see cref="State"/> object that has been entered.
        /// </summary>
        protected override void Enter() {
			// OriginalTransforms is filled in SelectedElements order. MouseUpLeft, Abort and
			// RestoreAndFinalChange index it by that same position.
			ClearSavedProperties();
			foreach (Element e in d.SelectedElements)
				SaveProperties(e);

			// Capture keeps mouse-up and move events coming when the pointer leaves the view
			// during a drag.
			d.View.Capture = true;
		}
        /// <summary>
        /// Clears saved properties.
        /// </summary>
		protected virtual void ClearSavedProperties() {
			d.OriginalTransforms.Clear();
		}

        /// <summary>
        /// Saves the specified properties.
        /// </summary>
        /// <param name="e">An element.</param>
		protected virtual void SaveProperties(Element e) {
			d.OriginalTransforms.Add(e.Transformation);
		}

		public override void MouseMoveNone(Point point) {
			if (!d.DesignerHost.InTransaction)
				// This situation occurs when the user is modifying a Shape and presses Ctrl+Z.
				Abort();
		}

		public override void MouseLeave() {
			if (!d.DesignerHost.InTransaction)
				// This situation occurs when the user is modifying a Shape and presses Ctrl+Z.
				Abort();
		}

		public override void MouseUpLeft(Point point) {
			try {
				// Drags change transformations outside any transaction. On release, each element
				// is reset to its saved transform and the final change is replayed inside one
				// transaction, so undo records a single step. On an exception the uncommitted
				// transaction is cancelled when disposed, and Abort restores the saved transforms.
				using(DesignerTransaction dt = d.CreateTransaction(TransactionDescription)) {
					// The index pairs each selected element with the OriginalTransforms entry
					// saved in Enter. SelectedElements must enumerate in the same order as it did
					// then.
					int i = 0;
					foreach (Element element in d.SelectedElements)
						RestoreAndFinalChange(element, i++);
					dt.Commit();
				}
			} catch {
				Abort();
			}
			Exit();
		}

		protected virtual void RestoreAndFinalChange(Element e, int index) {
			Transformation original = d.OriginalTransforms[index];
			e.Transformation = original;

			// When Changing is false, the element is left at its saved transform and no change
			// events are raised.
			if (!Changing)
				return;

			// This is read after the restore, so it holds the location before the drag.
			Vector oldLocation = e.Location;
			d.RaiseComponentChanging(e, null);
			FinalChange(e, original);
			// Offset is put back and the difference is replayed through the designer. For example,
			// an original offset of (10,5) and a final offset of (14,5) give a translation of
			// (4,0), and the offset is reset to (10,5).
			Vector translation = e.Offset - original.Offset;
			e.Offset = original.Offset;

			ElementDesigner ed = d.DesignerHost.GetDesigner(e) as ElementDesigner;
			// Note that this is not setting Location directly but is overridden in the SettingsDesigner
			ed.ChangeTransformedLocation(translation);
			if (original.Scaling != e.Scaling)
				d.RaiseComponentChanged(e, "Scaling", original.Scaling, e.Scaling);
			if (original.Shearing != e.Shearing)
				d.RaiseComponentChanged(e, "Shearing", original.Shearing, e.Shearing);
			if (original.Rotation != e.Rotation)
				d.RaiseComponentChanged(e, "Rotation", original.Rotation, e.Rotation);
			// A location change is reported instead of an offset change. Offset is reported only
			// when the location ends up the same.
			if (oldLocation != e.Location)
				d.RaiseComponentChanged(e, "Location", oldLocation, e.Location);
			else if (original.Offset != e.Offset)
				d.RaiseComponentChanged(e, "Offset", original.Offset, e.Offset);
		}

        /// <summary>
        /// Raises the final change after restoring the prevoiusly saved value.
        /// </summary>
        /// <remarks>
        /// This method is called only if <see cref="Changing"/> value is <c>true</c>.
        /// Precudere flow:
        /// 1. ComponentChanging, 2. Restore, 3. FinalChange, 4. ComponentChanged
        /// </remarks>
		protected virtual void FinalChange(Element element, Transformation original) {
		}

		protected override void Abort() {
			// When nothing is saved (Exit already cleared the list), no element is restored, so
			// the empty list is never indexed.
			if (d.OriginalTransforms.Count > 0) {
				int i = 0;
				foreach (Element element in d.SelectedElements)
					RestoreProperties(element, i++);
				d.View.InvalidateOverlay();
			}
			Exit();
		}

		protected virtual void RestoreProperties(Element e, int index) {
			e.Transformation = d.OriginalTransforms[index];
		}

		/// <summary>
		/// Exit runs after both commit and abort. It releases capture and clears saved transforms
		/// before returning to ObjectsSelected.
		/// </summary>
		protected virtual void Exit() {
			d.View.Capture = false;
			ClearSavedProperties();
			ChangeState(State.ObjectsSelected);
		}
	}

    /// <summary>
    /// Defines states where a new element is created and is being shaped with the point adornment.
    /// </summary>
	internal abstract class CreateState : ActiveState {
		// for creating an object is being modified with the PointAdornment

        /// <summary>
        /// Initializes an instance of the <see cref="CreateState"/>.
        /// </summary>
        /// <param name="designer">The corresponding <see cref="RootDesigner"/>.</param>
        public CreateState(RootDesigner designer) : base(designer) {
		}

		#region Virtual Methods

        /// <summary>
        /// Handles a change of the selected toolbox item.
        /// </summary>
        public override void ToolboxSelectionChanged(ToolboxItem item) {
			// Only a cleared toolbox selection aborts creation.
			if (item == null)
				Abort();
		}

		#endregion

		#region Non-Public Methods

        /// <summary>
        /// Creates the unsited element described by the currently selected toolbox item.
        /// </summary>
        /// <param name="elementItem">Corresponding toolbox item.</param>
        /// <returns>Newly created unsited element.</returns>
		protected Element CreateUnsitedElement(out ElementToolboxItem elementItem) {
			Element element;

			ToolboxItem currentItem = d.ToolboxService.GetSelectedToolboxItem();
			Check.Operation(currentItem != null, "Expected selected toolbox item.");

			elementItem = currentItem as ElementToolboxItem;
			Check.Operation(elementItem != null, "Toolbox item is not type ElementToolboxItem. The ToolboxItemAttribute may be incorrect on the class you wish to create.");

			try {
				element = elementItem.CreateUnsitedElement(d.DesignerHost);
				Check.Operation(element != null, string.Format("Failed to create Element using Toolbox item {0}.", elementItem.DisplayName));

				Shape shape = element as Shape;
                if (shape != null)
                {
                    // Filled selects Fill over Edge. Closed is copied only onto multi-point
                    // shapes.
                    shape.DrawAction = elementItem.Filled ? ShapeDrawAction.Fill : ShapeDrawAction.Edge;
					if (shape is MultiPointShape)
						((MultiPointShape)shape).Closed = elementItem.Closed;
				}
			} catch (Exception ex) {
				// On failure the toolbox item is marked used, the state is aborted and the error
				// is shown. Callers must handle the null result.
				d.ToolboxService.SelectedToolboxItemUsed();
				Abort();	// Clean-up the pointing device capture, etc.
				d.DisplayError(ex);
				return null;
			}

			// Must hide the element until about to be sited, otherwise
			// cannot fix it (using the Tool Window).

			element.Visible = false;
			// The element is only added to the picture's element list here. It joins the designer
			// container later, inside the creation transaction.
			d.Picture.Elements.Add(element);
			
			return element;
		}
		#endregion
	}

    /// <summary>
    /// Defines states where initially a multi point element is created and the points are added.
    /// </summary>
	internal abstract class CreateMultiPointState : CreateState {

		protected MultiPointShape target;
		protected bool validDrag;

        /// <summary>
        /// Initializes a new instance of the <see cref="CreateMultiPointState"/>.
        /// </summary>
        /// <param name="designer">The corresponding <see cref="RootDesigner"/>.</param>
        public CreateMultiPointState(RootDesigner designer) : base(designer) {
		}

		protected PointList Points {
			get {return target.Points;}
		}

		// this accounts for the start value of selection (0) while
		// actually returning -1 since the adornment is not valid in this state
		protected int Selection {
			// With a target, the adornment selection is clamped to 0..Count-1. For example, with 2
			// points and a selection of 5, the result is 1.
			get {
				if (target == null)
					return -1;	// consistent with others

				int selection = d.View.PointAdornmentSelection;
				if (selection < 0)
					return 0;

				if (selection >= Points.Count) 
					return Points.Count - 1;
				else
					return selection;
			}
			set {
				// With an empty point list, any value becomes -1.
				if (value >= Points.Count)
					value = Points.Count - 1;
				else if (value < 0)
					value = 0;
				
				d.View.PointAdornmentSelection = value;
			}

		}

		public override void MouseDownLeft(Point point) {
			// Each press starts a new drag test. Once the threshold is passed, validDrag stays
			// true until the next press.
			validDrag = false;
		}

		public override void MouseMoveLeft(Point point) {
			if (!validDrag)
				validDrag = IsValidDeviceDrag(point);
		}

		public override void MouseMoveNone(Point point) {
			int instance;
			HitResult hit = d.View.HitTestPointAdornment(point, out instance);
			if (hit == HitResult.HandlePoint) {
				d.View.Cursor = RootDesignerView.MovePointCursor;
			} else
				d.View.Cursor = Cursors.Cross;
		}
	}

    /// <summary>
    /// Defines states where the user creates and shapes the first segment of a new multi point element.
    /// </summary>
	internal class SelectInitialSegmentState : CreateMultiPointState {
		// MouseDown - set first segment
		// MouseMove - update second point; if length is 0, set visible false
		// MouseUp - make visible if invisible, else move to MouseDownLeft
		// MouseDownLeft - start drag; make visible if invisible
		// MouseMoveLeft - update last segment
		// MouseUpLeft - generate action and go to AddPointsState

		// MouseDown - start on first point, start on second point only if End mouse up (ignore MouseLeave & MouseMove)

		private Vector start;
		private bool movingFirst;
		private bool movingSecond;


        public SelectInitialSegmentState(RootDesigner designer) : base(designer) {
		}

		protected override void Enter() {
            ElementToolboxItem item;
			// A null target means creation failed or the item is not a multi-point shape. Nothing
			// else is set up in that case.
			target = CreateUnsitedElement(out item) as MultiPointShape;

			if (target == null)
				return;

			start = SnapToGridDeviceToPicture(d.MouseBegin);

			Points.Add(start);
			d.GrabPoints.Clear();
			// GrabPoints holds a single entry at index 0, which tracks the end being dragged.
			d.GrabPoints.Add(start);
			d.View.Capture = true;

			d.View.PointAdornmentVisible = true;
			d.View.PointAdornmentUseDesignerPoints = true;
			movingSecond = false;
			movingFirst = false;
			Selection = 0;
		}

		public override void MouseDownLeft(Point point) {
			base.MouseDownLeft(point);

			// test for Selection
			int index;
			// A press on the handle moves the first point. A press elsewhere aborts before the
			// second point is being placed, and drags the segment after that.
			HitResult hit = d.View.HitTestPointAdornment(point, out index);
			if (hit == HitResult.HandlePoint) {
				movingFirst = true;
				Selection = 0;
			} else if (!movingSecond) {
				Abort();
			} else
				DragSegment(point);
		}

		public override void MouseMoveLeft(Point point) {
			base.MouseMoveLeft(point);
			DragSegment(point);
		}

		private void DragSegment(Point point) {
			Vector end = SnapToGridDeviceToPicture(point);
			// A zero-length segment is ignored, so the shape stays invisible until the pointer
			// leaves the start point.
			if (start == end)
				return;

			// The first real move shows the shape and appends the second point. Later moves
			// replace the last point.
			if (!movingFirst && !target.Visible) {
				target.Visible = true;
				Points.Add(end);
				Selection = 1;
			} else
				Points.Last = end;

			d.GrabPoints[0] = end;
			d.View.InvalidateOverlay();
		}
	
		public override void MouseLeave() {
			if (movingFirst) {
				// Leaving the view while moving the first point resets the grab point to the
				// unmoved start.
				d.GrabPoints[0] = start;
				d.View.InvalidateOverlay();
				movingFirst = false;
			}
		}

		public override void MouseUpLeft(Point point) {
			if (movingFirst) {
				// The start is only moved when the press passed the drag threshold.
				if (validDrag)
					 start = SnapToGridDeviceToPicture(point);
				movingFirst = false;
				StartMovingSecond();
			} else if (!target.Visible)
				StartMovingSecond();
			else {
				try {
					// The shape is taken out of the element list and added to the container in one
					// transaction, so creation is a single undo step.
					d.Picture.Elements.Remove(target);
					string transactionDescription = "Create " + target.GetType().Name;
					using(DesignerTransaction dt = d.CreateTransaction(transactionDescription)) {
						d.DesignerHost.Container.Add(target);
						d.SelectElement(target);
						dt.Commit();
					}
				} catch {
					Abort();
					return;
				}

				Exit();
			}
			
		}

		private void StartMovingSecond() {
			movingSecond = true;
		}

		// Non-adornment transition commands.

		public sealed override void ToolboxSelectionChanged(ToolboxItem item) {
			Abort();	// in the case of creating a new surface, we also need to redo the adornment
		}

		public override void ActiveDesignerChanged() {
			Abort();
		}

		protected override void Abort() {
			// Only an unsited target is disposed here. Exit keeps the sited shape.
			if (target != null)
				target.Dispose();
			CleanUp();
			// The next state depends on whether a creation tool is still selected.
			if (d.ToolboxService.GetSelectedToolboxItem() == null)
				ChangeState(State.ObjectsSelected);
			else
				ChangeState(State.SelectCreationPoint);
		}

		private void Exit() {
			CleanUp();
			ChangeState(State.AddNewPoints);
		}

		private void CleanUp() {
			target = null;
			d.GrabPoints.Clear();
			d.View.Capture = false;
			d.View.PointAdornmentVisible = false;
			d.View.PointAdornmentUseDesignerPoints = false;
		}
	}
}

using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;

using TorraNor.Drawing.CommandBarAddIn;

namespace TorraNor.Drawing.Design.States
{
    /// <summary>
    /// Defines a state that a RootDesigner can be in, and implements events for that state.
    /// </summary>
	internal abstract class State {
		// Use this class to define a state machine.
		// In the designer, do not modify its state directly.
		// Instead call RootDesigner.ChangeState().

		// Each subclass of this class implements one state.

        protected RootDesigner d;

        /// <summary>
        /// Initializes an instance of the <see cref="State"/>.
        /// </summary>
        /// <param name="designer">The corresponding <see cref="RootDesigner"/>.</param>
        public State(RootDesigner designer) {
            d = designer;
        }

		#region Static Methods and Fields

        /// <summary>
        /// Initializes static fields.
        /// </summary>
        /// <param name="designer">The designer whose states are created.</param>
		public static void Initialize(RootDesigner designer) {
			// Keys are consecutive from zero, so nextKey equals the number of states. Every key
			// field needs an entry here, or its slot stays null.
			State[] states = new State[nextKey];
			states[Null] = new NullState(designer);
			states[ObjectsSelected] = new ObjectSelectedState(designer);
			states[Lasso] = new LassoState(designer);
			states[Move] = new MoveState(designer);
			states[Resize] = new ResizeState(designer);
			states[Rotate] = new RotateState(designer);
			states[Shear] = new ShearState(designer);
			states[SelectCreationPoint] = new SelectCreationPointState(designer);
			states[SizeNewObject] = new SizeNewObjectState(designer);
			states[SelectInitialSegment] = new SelectInitialSegmentState(designer);
			states[AddNewPoints] = new AddNewPointsState(designer);

			designer.States = states;
			// The designer always starts in Null. Enter runs because no state is current yet.
			ChangeState(designer, Null);
		}
        
        private static void ChangeState(RootDesigner d, int stateKey) {
            State state = d.States[stateKey];
            // Choosing the current state again is a no-op, and Enter is not called twice.
            if (d.CurrentState == state)
                return;
            d.CurrentState = state;
            state.Enter();
        }

        #endregion

        #region Static Variables

        /// <summary>
        /// Static initializers run in text order, so this must stay above the key fields. Placed
        /// after them, it would reset the count to 0 once the keys were assigned.
        /// </summary>
        private static int nextKey = 0;

        /// <summary>
        /// Null is key 0, and every later key is one more than the previous field's.
        /// </summary>
        public static readonly int Null = nextKey++;

        /// <summary>
        /// Selection State - zero or more objects are selected on the design surface.
        /// </summary>
        public static readonly int ObjectsSelected = nextKey++;

        /// <summary>
        /// State when the user is dragging an selection lasso.
        /// </summary>
        public static readonly int Lasso = nextKey++;

        /// <summary>
        /// State when the user is moving or rotating an object or objects.
        /// </summary>
        public static readonly int Move = nextKey++;

        /// <summary>
        /// State when the user is resizing an object or objects.
        /// </summary>
        public static readonly int Resize = nextKey++;

        /// <summary>
        /// State when the user is rotating an object or objects.
        /// </summary>
        public static readonly int Rotate = nextKey++;

        /// <summary>
        /// State when the user is shearing an object or objects.
        /// </summary>
        public static readonly int Shear = nextKey++;

        /// <summary>
        /// State where the user is selecting a point on the surface to place a new object.
        /// </summary>
        public static readonly int SelectCreationPoint = nextKey++;
        
        /// <summary>
        /// State when the user is resizing a new object.
        /// </summary>
		public static readonly int SizeNewObject = nextKey++;
        
        /// <summary>
        /// State when the user is specifying the first segment of a new BoundedShape-derived object.
        /// </summary>
		public static readonly int SelectInitialSegment = nextKey++;

        /// <summary>
        /// State when the user is adding points to a new multi-point object.
        /// </summary>
		public static readonly int AddNewPoints = nextKey++;

		#endregion

		#region Virtual Properties

        /// <summary>
        /// Gets a value indicating if the transformation portion of the states is active.
        /// </summary>
        /// <remarks>
        /// The transformation portion of the state means the rotation, scaling and shear values.
        /// </remarks>
        public virtual bool IsTransformation {
			// Transformation states override this to report true.
			get {return false;}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Instance form, so a state can switch the designer it belongs to.
		/// </summary>
		public void ChangeState(int stateKey) {
			ChangeState(d, stateKey);
		}

		public bool Matches(int stateKey) {
			// Compares by reference against this designer's state table.
			return this == d.States[stateKey];
		}

		#endregion

		#region Non-Public Virtual Methods

        /// <summary>
        /// Handles the <see cref="State"/> object that has been entered.
        /// </summary>
        protected virtual void Enter() {
		}

        #endregion

        #region Virtual Methods

        /// <summary>
        /// Raises the <see cref="IDesignerEventService.ActiveDesignerChanged"/> event.
        /// </summary>
        public virtual void ActiveDesignerChanged() {
        }

        /// <summary>
        /// Raises the <see cref="IComponentChangeService.ComponentChanged"/> event.
        /// </summary>
        public virtual void ComponentChanged(ComponentChangedEventArgs ce) {
		}

        /// <summary>
        /// Raises the <see cref="CustomCommand.CommandStatus"/> event.
        /// </summary>
        public virtual void CommandStatus(CustomCommand command) {
            // Commands are disabled by default. A state that supports a command must override this
            // and enable it.
            command.Enabled = false;
        }

        /// <summary>
        /// Raises the <see cref="CustomCommand.CommandExec"/> event.
        /// </summary>
        public virtual void ExecuteCommand(CustomCommand command) {
        }

        /// <summary>
        /// Raises the <see cref="CustomCommand.FormatStatus"/> event.
        /// </summary>
		public virtual void FormatStatus(MenuCommand command) {
			// Format commands are disabled unless a state overrides this.
			command.Enabled = false;
		}
        
		// Keyboard and Keyboard-Event-Triggerable Commands

		public virtual void ToolboxSelectionChanged(ToolboxItem item) {
		}

        public virtual void ToolPicked(ElementToolboxItem item) {
		}

		public virtual void SelectionChanged() {
		}
        
		// keyboard

		public virtual bool IsInputKey(Keys keyData) {
			// By default no key is handled as an input key by the state.
			return false;
		}

		public virtual void KeyDownEscape() {
		}

		public virtual void KeyDownDelete() {
		}

		public virtual void KeyDownControl() {
		}

		public virtual void KeyUpEscape() {
		}

		public virtual void KeyUpDelete() {
		}

		public virtual void KeyUpControl() {
		}

		public virtual void MouseDownLeft(Point point) {
		}

		public virtual void MouseUpLeft(Point point) {
		}

		public virtual void MouseDownRight(Point point) {
		}

		public virtual void MouseUpRight(Point point) {
		}

		public virtual void MouseMoveNone(Point point) {
		}

		public virtual void MouseMoveLeft(Point point) {
		}

		public virtual void MouseLeave() {
		}

		public virtual void DoubleClick() {
		}

		// Drag and Drop (Self, Internal, External)

		public virtual void DragEnter(DragEventArgs drgevent) {
		}

		public virtual void DragLeave() {
		}

		public virtual void ClientDragOver(DragEventArgs drgevent) {
		}

        public virtual void ClientIdleDragOver(DragEventArgs drgevent, RootDesigner sourceDesigner) {
		}

        public virtual void ClientDragDrop(DragEventArgs drgevent, RootDesigner sourceDesigner) {
		}

        #endregion

        #region Commands

        public virtual void BringToFront() {
		}

		public virtual void BringForward() {
		}

		public virtual void SendToBack() {
		}

		public virtual void SendBackward() {
		}

		public virtual void AlignToGrid() {
		}

		public virtual void SizeToGrid() {
		}

		#endregion
    }
}

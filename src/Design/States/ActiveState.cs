using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;

// Drag and drop within the designer closely follows the .Net explorer drag and drop human interface guidelines:
//
// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/dnexpgen/html/windowsxpdraganddrop.asp

namespace TorraNor.Drawing.Design.States
{
    /// <summary>
    /// Defines states that provides the default behavior for Drag, Drop and Toolbar selection changed.
    /// </summary>
	internal abstract class ActiveState : State {
		// Provides the default behavior for:
		//		Drag
		//		Drop (overridden by ObjectsSelectedState)
		//		tool selection changed

        /// <summary>
        /// Initializes a new instance of the <see cref="ActiveState"/>.
        /// </summary>
        /// <param name="designer">The corresponding <see cref="RootDesigner"/>.</param>
        public ActiveState(RootDesigner designer) : base(designer) {
		}

		#region Non-Public Static Properties

        /// <summary>
        /// Gets the default size of a new shape for the current page unit, snapped to the grid.
        /// </summary>
		protected FSize DefaultShapeSize {
			// Each unit's default is divided by PageScale, so a new shape is about the same size
			// on screen. For example, Millimeter at PageScale 2 gives 10x10 before snapping. Other
			// units use the pixel bounds unscaled.
			get {
				FSize size;
				switch(d.PageUnit) {
					case GraphicsUnit.Pixel:
						size = (FSize)BoundedShape.DefaultBounds.Size/d.PageScale;
						break;

					case GraphicsUnit.Document:
						size = (new FSize(400, 400))/d.PageScale;
						break;

					case GraphicsUnit.Inch:
						size = new FSize(1, 1)/d.PageScale;
						break;

					case GraphicsUnit.Millimeter:
						size = new FSize(20, 20)/d.PageScale;
						break;

					case GraphicsUnit.Point:
						size = new FSize(100, 100)/d.PageScale;
						break;

					default:
						size = (FSize)BoundedShape.DefaultBounds.Size;
						break;
				}
				return SnapToGrid(size);
			}
		}

        /// <summary>
        /// Gets the default location of a new element.
        /// </summary>
		protected Vector DefaultLocation {
			// The new element is placed one default size in from the origin.
			get {
				FSize size = DefaultShapeSize;
				return new Vector(size.Width, size.Height);
			}
		}

		#endregion

		#region Non-Public Methods

        /// <summary>
        /// Determines if the specified point is the valid drag location.
        /// </summary>
        /// <returns><c>true</c> if specified point is the valid drag location; otherwise, <c>false</c>.</returns>
        protected bool IsValidDeviceDrag(Point point)
        {
            // Offsets are measured from the mouse-down point, in device pixels.
            return IsValidDragOffset(Math.Abs(point.X - d.MouseBegin.X), Math.Abs(point.Y - d.MouseBegin.Y));
        }

        /// <summary>
        /// Determines if the specified offset is the valid drag location.
        /// </summary>
        /// <param name="p1">The original reference point.</param>
        /// <param name="p2">The pointer postition.</param>
        /// <returns><c>true</c> if specified offset is the valid drag; otherwise, <c>false</c>.</returns>
        protected bool IsValidPictureDrag(Vector p1, Vector p2)
        {
            // Both points are compared in device pixels, so the threshold does not depend on zoom.
            Vector offset = d.PointPictureToDevice(p2) - d.PointPictureToDevice(p1);
            return IsValidDragOffset(Math.Abs(offset.X), Math.Abs(offset.Y));
        }

        private bool IsValidDragOffset(float dx, float dy)
        {
            Size dragSize = SystemInformation.DragSize;
            // The threshold is half the system drag size on either axis, using integer division. A
            // DragSize of 4x4 needs more than 2 pixels.
            return dx > dragSize.Width / 2 || dy > dragSize.Height / 2;
        }

        /// <summary>
        /// Snaps to grid the corresponding <see cref="IPictureService"/> point of the specified device point.
        /// </summary>
        /// <returns>Resulting <see cref="IPictureService"/> point.</returns>
        protected Vector SnapToGridDeviceToPicture(Point dcPoint)
        {
            return d.Grid.SnapPoint(d.PointDeviceToPicture(dcPoint));
        }

        /// <summary>
        /// Snaps to grid the specified point.
        /// </summary>
        /// <returns>Resulting <see cref="Vector"/>.</returns>
        protected Vector SnapToGrid(Vector point)
        {
            return d.Grid.SnapPoint(point);
        }

        /// <summary>
        /// Snaps to grid the specified <see cref="FSize"/>.
        /// </summary>
        /// <returns>Resulting <see cref="FSize"/>.</returns>
        private FSize SnapToGrid(FSize size)
        {
            return d.Grid.SnapSize(size);
        }

		#endregion

		#region Non-Public Virtual Methods

        protected virtual void Abort() {
		}

        /// <summary>
        /// This is compiled only in DEBUG builds; in other builds the calls are removed and nothing
        /// is thrown.
        /// </summary>
        [Conditional("DEBUG")]
		private void UnexpectedEvent(string name) {
			throw new InvalidOperationException(
				string.Format("Unexpected event: {0} in state: {1}", name, d.CurrentState.GetType().Name));
		}

		#endregion

		#region Virtual Methods

		public override void KeyDownEscape() {
			Abort();
		}

        /// <summary>
        /// Called when the user has selected a tool from the Toolbox while in the ObjectsSelected state.
        /// <para>The selected tool must be of type ElementToolboxItem.</para>
        /// <para>Also used for double-click action (airbrush), so items must be ElementToolboxItem type.</para>
        /// </summary>
        /// <param name="item">Item to use when invoking the Element designer's CreateTool method.</param>
        public override void ToolPicked(ElementToolboxItem item) {
			InvokeTool(item, DefaultLocation);
		}

		protected void InvokeTool(ElementToolboxItem item, Vector location) {
			string name = "Create " + RootDesigner.ShortTypeName(item.TypeName);
			// All creation happens in one transaction. Any exception cancels it instead of
			// committing and shows the error.
			using(DesignerTransaction dt = d.CreateTransaction(name)) {
				try {
					IComponent[] components = item.CreateComponents(d.DesignerHost);
					d.SelectionService.SetSelectedComponents(components);

                    foreach (object o in components)
                    {
                        Element element = o as Element;
						if (element != null) {
                            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(element);
							// Values are set through property descriptors so the designer's change
							// notifications are raised inside the transaction.
							properties["Location"].SetValue(element, location);

							if (element is Shape)
								properties["Size"].SetValue(element, DefaultShapeSize);

							if (element is RectangleShape && item.Rounded)
								properties["Rounded"].SetValue(element, true);

							// set the fill attribute
							if (element is Shape && !item.Filled) {
                                properties["DrawAction"].SetValue(element, ShapeDrawAction.Edge);
							}
						}
					}
					// The state is left only after the commit. If a toolbox item is still selected
					// after being marked used, another creation point is awaited.
					dt.Commit();
					Abort();

					// the tool is marked as used to clear the SelectedToolboxItem
					d.ToolboxService.SelectedToolboxItemUsed();

					if (d.ToolboxService.GetSelectedToolboxItem() == null)
						ChangeState(State.ObjectsSelected);
					else
						ChangeState(State.SelectCreationPoint);
				} catch (Exception ex) {
					dt.Cancel();
					d.DisplayError(ex);
				}
			}
		}

        public override void DragEnter(DragEventArgs drgevent) {
			// Data of the designer's own type comes from a designer drag and may be copied or
			// moved. Toolbox items can only be copied.
			if (drgevent.Data.GetDataPresent(d.GetType()))
				drgevent.Effect = DragDropEffects.Copy | DragDropEffects.Move;
			else if (d.ToolboxService.IsToolboxItem(drgevent.Data, d.DesignerHost))
				drgevent.Effect = DragDropEffects.Copy;
			else
				drgevent.Effect = DragDropEffects.None;
		}

        public override void ClientDragOver(DragEventArgs drgevent) {
			if (!drgevent.Data.GetDataPresent(d.GetType())) {
				if (d.ToolboxService.IsToolboxItem(drgevent.Data, d.DesignerHost))
					drgevent.Effect = DragDropEffects.Copy;
				else
					drgevent.Effect = DragDropEffects.None;
			} else if ((drgevent.Effect & (DragDropEffects.Copy | DragDropEffects.Move)) != 0) {
				// 8 is the state of the CTRL key
				if ((drgevent.KeyState & KeyState.Control) != 0)
					SetDragEffect(drgevent, DragDropEffects.Copy);
				else
					SetDragEffect(drgevent, DragDropEffects.Move);
			}
		}

        /// <summary>
        /// DragEffectChanged fires only when the effect actually changes.
        /// </summary>
        private void SetDragEffect(DragEventArgs drgevent, DragDropEffects newEffect) {
			if (drgevent.Effect == newEffect)
				return;
			drgevent.Effect = newEffect;
			DragEffectChanged(newEffect);
		}

		public virtual void DragEffectChanged(DragDropEffects newEffect) {
		}

		public override void ClientIdleDragOver(DragEventArgs drgevent, RootDesigner sourceDesigner) {
		}

        public override void ClientDragDrop(DragEventArgs drgevent, RootDesigner sourceDesigner) {
			if (sourceDesigner == null) {
				// new from toolbox
				if (d.ToolboxService.IsToolboxItem(drgevent.Data, d.DesignerHost)) {
					ElementToolboxItem item = d.ToolboxService.DeserializeToolboxItem(drgevent.Data, d.DesignerHost) as ElementToolboxItem;
					// Multi-point items cannot be built from a single drop point, so they are
					// ignored here.
					if (item != null && !item.MultiPoint)
						InvokeTool(item, SnapToGridDeviceToPicture(new Point(drgevent.X, drgevent.Y)));
				}
			} else {
				ElementList movingElements;
				PointList startPoints;
				sourceDesigner.GetDropDuplicates(out movingElements, out startPoints);
				// An empty drop returns before any transaction is opened.
				if (movingElements.Count == 0)
					return;

				using(DesignerTransaction dt = d.CreateTransaction("Drop")) {
					Abort();
					try {
						d.Duplicates.AddRange(movingElements);

						// Duplicates are detached from their source parents, and then every
						// element, children included, is sited in this container.
						foreach (Element element in d.Duplicates)
							element.RemoveFromParent();
					
					    // use enumerable class to guarantee that disposable enumerator is disposed
					    foreach (Element element in new RecursiveElementIterator(d.Duplicates))
					        d.DesignerHost.Container.Add(element);

						Vector startLocation = (Vector)sourceDesigner.ReferenceBounds.Location;

						Vector dragStart = sourceDesigner.PointDeviceToPicture(sourceDesigner.MouseBegin);
						Vector dragEnd = d.PointDeviceToPicture(new Vector(drgevent.X, drgevent.Y));
						// The offset runs from the mouse-down point in the source picture to the
						// drop point in this picture. Snapping applies to the moved reference
						// location, not to the pointer.
						Vector dragOffset = dragEnd - dragStart;
						Vector endLocation = SnapToGrid(startLocation + dragOffset);

						FinishMove(d.Duplicates, sourceDesigner.DuplicateLocations, startLocation, endLocation, sourceDesigner, d);

						d.SelectionService.SetSelectedComponents(d.Duplicates, SelectionTypes.Replace);
					} finally {
						// Duplicates are cleared even on failure. An exception skips the commit,
						// so the transaction is disposed uncommitted.
						d.Duplicates.Clear();
					}

					dt.Commit();
				}
			}
		}

        /// <summary>
        /// Resets each element to its start location, then moves it by end - start converted into
        /// its own coordinates. startLocations must follow the enumeration order of elements.
        /// Returns false when there is no translation or a checkout is refused.
        /// </summary>
        protected static bool FinishMove(ICollection elements, PointList startLocations, Vector start, Vector end, RootDesigner source, RootDesigner destination) {
			Vector translation = end - start;
			bool changed = true;
			if (translation.IsEmpty)
				changed = false;

			int i = 0;
            foreach (Element element in elements)
            {
                element.Location = startLocations[i++];
            }

			// if the moving elements are moved again (to get totalTranslate) it generates this error:
			// "Could not create the designer 'TorraNor.Drawing.Design.RootDesigner' for the component 'line2'. The exception message was 'Input string was not in a correct format.' at System.Type.DoInvokeMember"
			// although one would still expect the component to accept positions ... (approx to these)
			// seems you can't set a value through a collection 'components' of the map (with parents of the map)
			
			if (changed) {
				Picture picture = null;
	            IDesignerHost host = destination.DesignerHost;
				bool isSited = true;
	            foreach (Element element in elements)
	            {
					if (picture == null)
						picture = element.PictureParent;		// assume all transform to the same picture - should be true anyway
					try {
						FMatrix matrix;
						// The inverse matrix maps the picture translation into the element's
						// location space. For example, under a 2x scale, a translation of (10, 0)
						// changes the location by (5, 0).
						if (element.TransformationReference.Type == TransformationReferenceType.Absolute)
							matrix = element.GetElementToAncestorMatrix(picture);
						else
							matrix = element.GetParentToAncestorMatrix(picture);
						Vector newLocation = element.Location + matrix.Inverse.TransformVector(translation);
			
						// Designers set Location while every element has one. From the first
						// element without a designer onward, locations are set directly.
						if (isSited) {
	                        ElementDesigner designer = host.GetDesigner(element) as ElementDesigner;
							if (designer == null)
								isSited = false;
							else
	                            designer.Location = newLocation;
						}

						if (!isSited)
							element.Location = newLocation;
					} catch (CheckoutException) {
						changed = false;
						break;
					}
				}
			}
			
			return changed;
		}

		#endregion
	}
}

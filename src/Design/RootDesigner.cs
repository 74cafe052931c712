/*
 * Runs the design surface for a Picture component. It links the designer host's selection,
 * component-change, toolbox and menu-command services to a RootDesignerView, and passes keyboard,
 * mouse, drag and command input to the current State object, which decides what each input means.
 * Data shared during editing (original locations, bounds, transforms, reference point and angles,
 * grab points, duplicates) lives here, and the states read and write it through internal
 * properties. Initialize must run first to get the services and hook events; LoadComplete then
 * enters the ObjectsSelected state, fills the toolbox and selects the root, and Dispose unhooks
 * the same handlers. Clipboard commands serialize the ordered selection under a private format and
 * paste by deserializing into the host container inside a transaction.
 */
using System;
using System.Collections;
using System.Text;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using EnvDTE;
using TorraNor.Drawing.CommandBarAddIn;
using TorraNor.Drawing.Design.States;

namespace TorraNor.Drawing.Design
{
	/// <summary>
	/// Designer for the Picture component.
	/// </summary>
	[ToolboxItemFilter(Picture.ToolboxFilter, ToolboxItemFilterType.Require)]
	public class RootDesigner : ComponentDesigner, IRootDesigner, IToolboxUser
	{
		/// <summary>
		/// Toolbox tab that receives the shape tools and the linked Picture item; LoadComplete also
		/// makes it the selected category.
		/// </summary>
		const string ToolboxCategory = "Drawing";
		/// <summary>
		/// Private clipboard data format used by copy, paste and drag duplicates; the static
		/// constructor also uses it as the trace switch name.
		/// </summary>
		const string ClipboardFormat = "TorraNor.Drawing";
		/// <summary>
		/// ZoomIn multiplies the view zoom by this factor and ZoomOut divides by it, so 1.0 goes to
		/// 1.25 and back to 1.0.
		/// </summary>
		const double zoomFactor = 1.25;

		/// <summary>
		/// Static, so the flag is shared by every designer instance in the process.
		/// </summary>
		internal static bool TraceStates = false;
		/// <summary>
		/// Number of live designers across all instances; the constructor raises it and Dispose
		/// lowers it, hiding the command bar when it reaches zero.
		/// </summary>
		static int designerCount;
		/// <summary>
		/// Created once in the static constructor; its level decides whether a log file listener is
		/// added and whether TraceVerbose writes anything.
		/// </summary>
		static TraceSwitch traceSwitch;

		/// <summary>
		/// IRootDesigner.GetView creates a new view if this field is null.
		/// </summary>
		RootDesignerView view; // null when not loaded
		IDesignerHost designerHost;
		ISelectionService selectionService;
		IComponentChangeService componentChangeService;
		IToolboxService toolboxService;
		IUIService uiService;
		IMenuCommandService menuCommandService;
		/// <summary>
		/// Kept so Dispose can remove exactly the commands that Initialize added; set to null after
		/// removal.
		/// </summary>
		MenuCommand[] menuCommands;
		/// <summary>
		/// Live, element-only wrapper over the selection service, created in Initialize.
		/// </summary>
		SelectedElementList selectedElements;
		/// <summary>
		/// Cache for OrderedSelection, refilled only when computeOrderedSelection is true.
		/// </summary>
		ArrayList orderedSelection;
		/// <summary>
		/// Set by SelectionChanged and cleared after OrderedSelection rebuilds the cache.
		/// </summary>
		bool computeOrderedSelection;
		/// <summary>
		/// Read and reset to false by SelectionChanged, where it chooses PrimarySelection as the
		/// reference type.
		/// </summary>
		bool clickedElement;   // true when the selection changed because the user
		// clicked on an element
		int lastSelectionCount;
		/// <summary>
		/// Cached result of GroupChildSelected; recomputed only when updateGroupChildSelected is
		/// set.
		/// </summary>
		bool groupChildSelected;
		/// <summary>
		/// Set by SelectionChanged and by changes to any ElementCollection, so GroupChildSelected
		/// rescans on its next read.
		/// </summary>
		bool updateGroupChildSelected;

		/// <summary>
		/// Backing field for the SerializeNames property shown in the Properties window.
		/// </summary>
		bool serializeNames = false;
		/// <summary>
		/// Linked toolbox item for the root class; UpdateRootToolboxItem removes the old one before
		/// creating a replacement.
		/// </summary>
		PictureToolboxItem toolboxItem;

		// states
		State currentState;
		/// <summary>
		/// Only stored here; it is assigned and read through the States property.
		/// </summary>
		State[] states;
		ToolboxItem lastToolboxItem;   // used to detect changes made inside Visual Studio

		// duplicate
		Point mouseBegin;                   // Where a drag-drop began.
		/// <summary>
		/// Filled and read by the states during drags; this class only creates the list.
		/// </summary>
		PointList originalLocations;         // Original locations of dragged objects.
		/// <summary>
		/// DuplicateLocations runs parallel to the duplicate elements: index i holds the starting
		/// Location of duplicate i.
		/// </summary>
		PointList duplicateLocations;        // For preview only, used to send dragged locations to client.
		/// <summary>
		/// Snapshots taken before a transformation, kept here so the states can compare against or
		/// restore them.
		/// </summary>
		RectangleFList originalBounds;
		TransformationList originalTransforms;
		TransformationReferenceList originalReferences;

		// Transformations
		RectangleF referenceBounds;          // Reference bounds for resizing and rotating.
		/// <summary>
		/// Current reference point, separate from originalReferencePoint so a gesture can start
		/// from the saved value.
		/// </summary>
		Vector referencePoint;               // Reference point for rotating.
		Vector originalReferencePoint;
		/// <summary>
		/// Starts as Center; SelectionChanged and ComponentChanged switch it back to Center under
		/// the conditions they test.
		/// </summary>
		ReferenceType referenceType;
		float referenceAngle;                // Angle of initial mouse down.
		float shearAngle;
		bool constantSpinLength;
		float rotationAngle;
		/// <summary>
		/// None until a state records a grabbed handle through the GrabHandle property.
		/// </summary>
		GrabHandle grabHandle = GrabHandle.None;

		// Grab points
		PointList grabPoints;

		// Enclosed
		Picture.EnclosedTestResult enclosedResult;

		// To help duplicate
		ElementList duplicates;


		/// <summary>
		/// Runs once per process: it creates the trace switch and, unless tracing is off, adds a
		/// file listener and writes a log header.
		/// </summary>
		static RootDesigner()
		{
			traceSwitch = new TraceSwitch(ClipboardFormat, "Controls VG.net designer tracing");
			if (traceSwitch.Level != TraceLevel.Off)
			{
				// The log file is added only when the switch level is not Off, so normal runs
				// create no file.
				Trace.Listeners.Add(new TextWriterTraceListener("vgdotnet.log", "VgDotNetLog"));
				Trace.WriteLine("");
				Trace.WriteLine("---- Begin log " + DateTime.Now + " ----");
			}
		}


		/// <summary>
		/// Returns the text after the last dot, so "A.B.Picture1" gives "Picture1"; a name with no
		/// dot comes back unchanged.
		/// </summary>
		internal static string ShortTypeName(string fullName)
		{
			int i = fullName.LastIndexOf('.');
			if (i != -1)
				return fullName.Substring(i + 1);
			else
				return fullName;
		}


		// Loads an embedded bitmap resource of the designing assembly.
		static Bitmap LoadBitmap(string name)
		{
			// Builds the manifest resource name from a fixed namespace prefix, the given name and
			// ".bmp"; AddToolboxItem passes names such as "Closed" plus a shape type name.
			string resName = "TorraNor.Drawing." + name + ".bmp";
			Stream s = null;
			Bitmap bitmap = null;
			// Any failure, including a missing resource, is caught and the caller gets null.
			try
			{
				s = typeof(RootDesigner).Assembly.GetManifestResourceStream(resName);
				bitmap = new Bitmap(s);
			}
			catch
			{
				// The stream is closed only on the failure path.
				if (s != null)
					s.Close();
			}

			return bitmap;
		}

		/// <summary>
		/// Traces the specified exception.
		/// </summary>
		/// <param name="e">The e.</param>
		/// <remarks>
		/// Traces the full details of the exception in the "VgDotNetLog" file.
		/// </remarks>
		internal static void TraceException(Exception e)
		{
			// Writes the full exception under the "Exceptions" category, then flushes.
			Trace.WriteLine(e, "Exceptions");
			Trace.Flush();
			Trace.WriteLine("");
			// Turns on AutoFlush for all later trace output, so entries after an exception are not
			// lost in a buffer.
			Trace.AutoFlush = true;
			Trace.Flush();
		}


		/// <summary>Traces text that summarizes the execution of the program</summary>
		/// <param name="text"></param>
		/// <remarks>
		/// The text is written to an output file called "VgDotNetLog".
		/// </remarks>
		internal static void TraceVerbose(string text)
		{
			// Writes only when the switch level is Verbose.
			Trace.WriteLineIf(traceSwitch.TraceVerbose, text);
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="RootDesigner"/> class.
		/// </summary>
		public RootDesigner()
		{
			TraceVerbose("RootDesigner: constructor begin");
			// The view is created now because Initialize hooks its events before the host asks for
			// it through GetView.
			view = new RootDesignerView(this);
			originalLocations = new PointList();
			duplicateLocations = new PointList();
			grabPoints = new PointList();
			originalBounds = new RectangleFList();
			originalTransforms = new TransformationList();
			originalReferences = new TransformationReferenceList();
			enclosedResult = new Picture.EnclosedTestResult();
			orderedSelection = new ArrayList();
			// Forces the first read of OrderedSelection to build the list.
			computeOrderedSelection = true;
			duplicates = new ElementList();
			referenceType = ReferenceType.Center;
			constantSpinLength = false;
			// Forces the first read of GroupChildSelected to scan the selection.
			updateGroupChildSelected = true;
			// Hands this designer to the state machinery before any service or view event can
			// reach currentState.
			State.Initialize(this);
			// Counted here and decremented once in Dispose, guarded by the disposed flag.
			designerCount++;
			disposed = false;
			TraceVerbose("RootDesigner: constructor end");
		}


		/// <summary>
		/// Initialize this designer.
		/// </summary>
		/// <remarks>
		/// <para>Initialization continues after the designer is first loaded.  Some services
		/// are unavailable during initialization.
		/// </para>
		/// </remarks>
		public override void Initialize(IComponent component)
		{
			TraceVerbose("RootDesigner: Initialize begin");
			try
			{
				// If base initialization throws, the error is shown and the method returns,
				// leaving every service unset and no event hooked.
				base.Initialize(component);
			}
			catch (Exception e)
			{
				DisplayError(e);
				return;
			}
			
			// Used without a null check at the end of this method, where LoadComplete is hooked.
			designerHost = (IDesignerHost)GetService(typeof(IDesignerHost));
			
			// DesignerEventService fetches the service on every access; Dispose removes this same
			// handler.
			DesignerEventService.ActiveDesignerChanged += new ActiveDesignerEventHandler(ActiveDesignerChanged);

			selectionService = (ISelectionService)GetService(typeof(ISelectionService));
			if (selectionService != null)
			{
				// The handler is attached before SelectRoot, so selecting the root already goes
				// through SelectionChanged.
				selectionService.SelectionChanged += new EventHandler(SelectionChanged);
				SelectRoot();
			}
			// Created even when the selection service is null.
			selectedElements = new SelectedElementList(selectionService);

			componentChangeService = (IComponentChangeService)GetService(typeof(IComponentChangeService));
			if (componentChangeService != null)
			{
				// These five handlers are removed one for one in Dispose.
				componentChangeService.ComponentAdded += new ComponentEventHandler(ComponentAdded);
				componentChangeService.ComponentRemoving += new ComponentEventHandler(ComponentRemoving);
				componentChangeService.ComponentRemoved += new ComponentEventHandler(ComponentRemoved);
				componentChangeService.ComponentChanged += new ComponentChangedEventHandler(ComponentChanged);
				componentChangeService.ComponentRename += new ComponentRenameEventHandler(ComponentRename);
			}

			toolboxService = (IToolboxService)GetService(typeof(IToolboxService));
			uiService = (IUIService)GetService(typeof(IUIService));

			// standard items for VS
			menuCommandService = (IMenuCommandService)GetService(typeof(IMenuCommandService));
			if (menuCommandService != null)
			{
				// Cut, Copy, Paste and Delete share one status handler, which tells them apart by
				// CommandID.
				StatusHandler clipStatus = new StatusHandler(ClipboardStatus);
				StatusHandler formatStatus = new StatusHandler(FormatStatus);
				// Each command pairs a status handler, which sets Enabled or Checked, with an
				// invoke handler; the frame-order and grid commands defer to the current state.
				menuCommands = 
					new MenuCommand[]
							  {
								  new ImmediateMenuCommand(new StatusHandler(SelectAllStatus),
														   new EventHandler(SelectAll),
														   StandardCommands.SelectAll),

								  new ImmediateMenuCommand(clipStatus,
														   new EventHandler(MenuCut),
														   StandardCommands.Cut),

								  new ImmediateMenuCommand(clipStatus,
														   new EventHandler(MenuCopy),
														   StandardCommands.Copy),

								  new ImmediateMenuCommand(clipStatus,
														   new EventHandler(MenuPaste),
														   StandardCommands.Paste),

								  new ImmediateMenuCommand(clipStatus,
														   new EventHandler(MenuDelete),
														   StandardCommands.Delete),

								  new ImmediateMenuCommand(new StatusHandler(GridStatus),
														   new EventHandler(ShowGrid),
														   new CommandID(new Guid("{1496A755-94DE-11D0-8C3F-00C04FC2AAE2}"), 277)),

								  new ImmediateMenuCommand(formatStatus,
														   new EventHandler(BringToFront),
														   StandardCommands.BringToFront),

								  new ImmediateMenuCommand(formatStatus,
														   new EventHandler(BringForward),
														   StandardCommands.BringForward),

								  new ImmediateMenuCommand(formatStatus,
														   new EventHandler(SendToBack),
														   StandardCommands.SendToBack),

								  new ImmediateMenuCommand(formatStatus,
														   new EventHandler(SendBackward),
														   StandardCommands.SendBackward),

								  new ImmediateMenuCommand(new StatusHandler(FormatStatus),
														   new EventHandler(AlignToGrid),
														   StandardCommands.AlignToGrid),

								  new ImmediateMenuCommand(new StatusHandler(FormatStatus),
														   new EventHandler(SizeToGrid),
														   StandardCommands.SizeToGrid)
							  };

				// Registers every command; Dispose removes the same instances.
				foreach (MenuCommand command in menuCommands)
				{
					menuCommandService.AddCommand(command);
				}
			}

			// initialize the view
			view.Initialize(Picture);

			// Every view event is forwarded to a handler that hands it to the current state;
			// Dispose unhooks each one.
			view.KeyDown += new KeyEventHandler(KeyDown);
			view.KeyUp += new KeyEventHandler(KeyUp);
			view.MouseDown += new MouseEventHandler(MouseDown);
			view.MouseUp += new MouseEventHandler(MouseUp);
			view.IdleMouseMove += new MouseEventHandler(IdleMouseMove);
			view.MouseLeave += new EventHandler(MouseLeave);
			view.DoubleClick += new EventHandler(DoubleClick);
			view.DragEnter += new DragEventHandler(DragEnter);
			view.DragLeave += new EventHandler(DragLeave);
			view.ClientDragOver += new DragEventHandler(ClientDragOver);
			view.ClientIdleDragOver += new DragEventHandler(ClientIdleDragOver);
			view.ClientDragDrop += new DragEventHandler(ClientDragDrop);
			// LoadComplete unsubscribes itself on its first run, so the work that needs a loaded
			// document runs once.
			designerHost.LoadComplete += new EventHandler(LoadComplete);
			TraceVerbose("RootDesigner: Initialize end");
		}


		/// <summary>
		/// Finishes setup that needs a fully loaded document: it enters the ObjectsSelected state,
		/// shows the command bar, adds the shape tools and the linked root item, and selects the
		/// root.
		/// </summary>
		void LoadComplete(object sender, EventArgs e)
		{

			// Removes this handler first, so a later load event does not repeat the setup.
			DesignerHost.LoadComplete -= new EventHandler(LoadComplete);
			TraceVerbose("RootDesigner: LoadComplete begin");
			currentState.ChangeState(State.ObjectsSelected);
			TraceVerbose("RootDesigner: LoadComplete: ShowCommandBar");
			AddInHook.Initialize(this);

			// A failure to show the command bar is only traced, so the rest of the load work still
			// runs.
			try
			{
				CommandBarUtility.ShowCommandBar();
			}
			catch (Exception e2)
			{
				TraceException(e2);
			}

			// Always scale the picture on a page change.
			Picture.AlwaysScaleOnPageChange = true;

			// Without a toolbox service, tool registration and the final SelectRoot are skipped.
			if (toolboxService == null)
			{
				return;
			}

			// Existing items in the category let AddToolboxItem keep matching entries instead of
			// adding duplicates.
			ToolboxItemCollection toolboxItems = toolboxService.GetToolboxItems(ToolboxCategory);

			// The four flags are rounded, closed, filled and multiPoint; Rounded Rectangle is the
			// only rounded tool, and Polygon and Closed Spline are the only closed ones.
			AddToolboxItem(toolboxItems, typeof(RectangleShape), "Rectangle", false, false, true, false);
			AddToolboxItem(toolboxItems, typeof(RectangleShape), "Rounded Rectangle", true, false, true, false);
			AddToolboxItem(toolboxItems, typeof(EllipseShape), "Ellipse", false, false, true, false);
			AddToolboxItem(toolboxItems, typeof(PolylineShape), "Polygon", false, true, true, true);
			AddToolboxItem(toolboxItems, typeof(PolylineShape), "Polyline", false, false, false, true);
			AddToolboxItem(toolboxItems, typeof(SplineShape), "Closed Spline", false, true, true, true);
			AddToolboxItem(toolboxItems, typeof(SplineShape), "Spline", false, false, false, true);
			AddToolboxItem(toolboxItems, typeof(PieShape), "Pie", false, false, true, false);
			AddToolboxItem(toolboxItems, typeof(ArcShape), "Arc", false, false, false, false);

			UpdateRootToolboxItem();
			toolboxService.SelectedCategory = ToolboxCategory;
			SelectRoot();
			TraceVerbose("RootDesigner: LoadComplete end");
		}


		/// <summary>
		/// Adds a shape tool unless one with the same display name already points at the same type
		/// and assembly. A same-named item for a different type or assembly is removed and
		/// replaced. Only the first item with a matching name is examined.
		/// </summary>
		void AddToolboxItem(ToolboxItemCollection items, Type type, string name, bool rounded, bool closed, bool filled, bool multiPoint)
		{
			// See whether one already exists in the toolbox.
			foreach (ToolboxItem item in items)
			{
				if (item.DisplayName == name)
				{
					// See whether the item already matches the supplied definition.
					if (item.TypeName == type.FullName &&
						item.AssemblyName.FullName == type.Assembly.FullName)
					{
						// Type name and assembly already match, so the existing item stays as it
						// is.
						return;
					}

					toolboxService.RemoveToolboxItem(item, ToolboxCategory);
					break;
				}
			}

			ElementToolboxItem elementItem = new ElementToolboxItem(type, name);
			elementItem.Filled = filled;
			elementItem.MultiPoint = multiPoint;

			// A rounded tool loads "Rounded" plus the type name, so Rounded Rectangle asks for
			// "RoundedRectangleShape".
			if (rounded)
			{
				elementItem.Rounded = true;
				elementItem.Bitmap = LoadBitmap("Rounded" + type.Name);
			}

			// A closed tool loads "Closed" plus the type name, so Polygon asks for
			// "ClosedPolylineShape"; tools with neither flag keep the bitmap ElementToolboxItem
			// provides.
			if (closed)
			{
				elementItem.Closed = true;
				elementItem.Bitmap = LoadBitmap("Closed" + type.Name);
			}

			toolboxService.AddToolboxItem(elementItem, ToolboxCategory);
		}


		/// <summary>
		/// Rebuilds the linked toolbox item for the root class after load and after a rename of the
		/// root, removing the previous item first so only one exists.
		/// </summary>
		void UpdateRootToolboxItem()
		{
			if (this.toolboxItem != null)
			{
				toolboxService.RemoveToolboxItem(this.toolboxItem);
			}
			this.toolboxItem = new PictureToolboxItem(DesignerHost.RootComponentClassName);
			try
			{
				// Linked to this designer host; any exception from the toolbox service is
				// swallowed.
				toolboxService.AddLinkedToolboxItem(this.toolboxItem, ToolboxCategory, DesignerHost);
			}
			catch (Exception)
			{
				// Don't care
			}
		}

		/// <summary>
		/// Guards the teardown in Dispose so it runs once even if Dispose is called twice.
		/// </summary>
		bool disposed = false;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{

			if (disposing)
			{
				if (!disposed)
				{

					// Only the last remaining designer hides the shared command bar.
					if (--designerCount == 0)
					{
						CommandBarUtility.HideCommandBar();
					}

					// Moves to the Null state before handlers are removed, so the outgoing state
					// can finish its work while services are still attached.
					currentState.ChangeState(State.Null);
					DesignerEventService.ActiveDesignerChanged -= new ActiveDesignerEventHandler(ActiveDesignerChanged);
					if (componentChangeService != null)
					{
						componentChangeService.ComponentAdded -= new ComponentEventHandler(ComponentAdded);
						componentChangeService.ComponentRemoving -= new ComponentEventHandler(ComponentRemoving);
						componentChangeService.ComponentRemoved -= new ComponentEventHandler(ComponentRemoved);
						componentChangeService.ComponentChanged -= new ComponentChangedEventHandler(ComponentChanged);
						componentChangeService.ComponentRename -= new ComponentRenameEventHandler(ComponentRename);
					}
					if (selectionService != null)
					{
						selectionService.SelectionChanged -= new EventHandler(SelectionChanged);
					}
					if (menuCommands != null && menuCommandService != null)
					{
						foreach (MenuCommand command in menuCommands)
						{
							menuCommandService.RemoveCommand(command);
						}
						// Cleared so a later pass does not remove the commands again.
						menuCommands = null;
					}
					view.KeyDown -= new KeyEventHandler(KeyDown);
					view.KeyUp -= new KeyEventHandler(KeyUp);
					view.MouseDown -= new MouseEventHandler(MouseDown);
					view.MouseUp -= new MouseEventHandler(MouseUp);
					view.MouseLeave -= new EventHandler(MouseLeave);
					view.IdleMouseMove -= new MouseEventHandler(IdleMouseMove);
					view.DoubleClick -= new EventHandler(DoubleClick);
					view.DragEnter -= new DragEventHandler(DragEnter);
					view.DragLeave -= new EventHandler(DragLeave);
					view.ClientDragOver -= new DragEventHandler(ClientDragOver);
					view.ClientIdleDragOver -= new DragEventHandler(ClientIdleDragOver);
					view.ClientDragDrop -= new DragEventHandler(ClientDragDrop);
					// The view is disposed but the field keeps its reference.
					view.Dispose();
					disposed = true;
				}
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Displays the virtual components.
		/// </summary>
		public override string ToString()
		{
			// Text shown by the Dump verb: the site name followed by the Picture's own
			// description.
			StringBuilder sb = new StringBuilder(Component.Site.Name + " ");
			sb.AppendFormat("picture: {0}", Picture.ToString());
			return sb.ToString();
		}


		#region Properties

		/// <summary>
		/// Reports the Picture's top-level elements as the components this designer owns.
		/// </summary>
		public override ICollection AssociatedComponents
		{
			get
			{
				return Picture.Elements;
			}
		}


		/// <summary>
		/// Set once in Initialize; null if base initialization failed.
		/// </summary>
		internal IDesignerHost DesignerHost
		{
			get
			{
				return designerHost;
			}
		}


		internal ISelectionService SelectionService
		{
			get
			{
				return selectionService;
			}
		}

		internal ICollection SelectedComponents
		{
			get
			{
				// Raw selection, which can include the root component and non-element objects.
				return selectionService.GetSelectedComponents();
			}
		}

		internal SelectedElementList SelectedElements
		{
			get
			{
				return selectedElements;
			}
		}

		/// <summary>
		/// Returns the selected elements in tree order rather than selection order, rebuilding the
		/// cache only after a selection change. Counting down lets the walk stop early: with the
		/// Picture and two shapes selected the target is 2, and the walk stops at the second match.
		/// </summary>
		internal ArrayList OrderedSelection
		{
			get
			{
				if (computeOrderedSelection)
				{
					int selectedCount = selectionService.SelectionCount;
					// The Picture is not inside its own element tree, so it is taken out of the
					// count the walk must find.
					if (selectionService.GetComponentSelected(Picture))
					{
						selectedCount--;
					}

					orderedSelection.Clear();
					foreach (Element element in new RecursiveElementIterator(Picture.Elements, false))
					{
						if (selectionService.GetComponentSelected(element))
						{
							orderedSelection.Add(element);
							// When only the Picture is selected the target starts at zero, the
							// decrement never reaches zero again, and the walk covers the whole
							// tree finding nothing.
							if (--selectedCount == 0)
								break;
						}
					}


					// Stays cached until SelectionChanged sets the flag again.
					computeOrderedSelection = false;
				}
				return orderedSelection;
			}
		}

		internal IDesignerSerializationService DesignerSerializationService
		{
			get
			{
				// Fetched on every access and may be null; paste and InitializeDuplicates check
				// for that.
				return (IDesignerSerializationService)GetService(typeof(IDesignerSerializationService));
			}
		}

		internal IDesignerEventService DesignerEventService
		{
			get
			{
				return (IDesignerEventService)GetService(typeof(IDesignerEventService));
			}
		}

		internal IToolboxService ToolboxService
		{
			get
			{
				return toolboxService;
			}
		}

		internal EnvDTE.DTE DTE
		{
			get
			{
				// Fetched from the service provider on each access; SelectionChanged checks it for
				// null before clearing the status bar.
				return (EnvDTE.DTE)GetService(typeof(EnvDTE.DTE));
			}
		}

		internal State[] States
		{
			get
			{
				return states;
			}
			set
			{
				states = value;
			}
		}

		internal State CurrentState
		{
			get
			{
				return currentState;
			}
			set
			{
				currentState = value;
			}
		}


		/// <summary>
		/// The designed component cast to Picture; throws if the component is another type.
		/// </summary>
		public Picture Picture
		{
			get
			{
				return (Picture)Component;
			}
		}

		internal RootDesignerView View
		{
			get
			{
				return view;
			}
		}

		internal ElementList Duplicates
		{
			get
			{
				return duplicates;
			}
		}

		internal PointList DuplicateLocations
		{
			get
			{
				return duplicateLocations;
			}
		}

		internal Picture.EnclosedTestResult EnclosedResult
		{
			get
			{
				return enclosedResult;
			}
			set
			{
				enclosedResult = value;
			}
		}

		internal Point MouseBegin
		{
			get
			{
				return mouseBegin;
			}
			set
			{
				mouseBegin = value;
			}
		}

		internal GrabHandle GrabHandle
		{
			get
			{
				return grabHandle;
			}
			set
			{
				grabHandle = value;
			}
		}

		internal PointList OriginalLocations
		{
			get
			{
				return originalLocations;
			}
		}

		internal RectangleFList OriginalBounds
		{
			get
			{
				return originalBounds;
			}
		}

		internal TransformationList OriginalTransforms
		{
			get
			{
				return this.originalTransforms;
			}
		}

		internal TransformationReferenceList OriginalReferences
		{
			get
			{
				return this.originalReferences;
			}
		}

		internal int LastSelectionCount
		{
			get
			{
				return lastSelectionCount;
			}
		}


		/// <summary>
		/// True when any selected element has a parent other than the Picture, meaning it sits
		/// inside a group. The scan follows the selection service's order and stops at the Picture
		/// itself, so an entry after the Picture is not examined. The result is cached until a
		/// selection or collection change.
		/// </summary>
		internal bool GroupChildSelected
		{
			get
			{
				if (updateGroupChildSelected)
				{
					groupChildSelected = false;
					foreach (Element element in SelectedElements)
					{
						if (element == Picture)
							break;
						if (element.Parent != Picture)
						{
							groupChildSelected = true;
							break;
						}
					}
					updateGroupChildSelected = false;
				}
				return groupChildSelected;
			}
		}

		internal bool ClickedElement
		{
			get
			{
				return clickedElement;
			}
			set
			{
				clickedElement = value;
			}
		}

		internal Vector ReferencePoint
		{
			get
			{
				return referencePoint;
			}
			set
			{
				referencePoint = value;
			}
		}

		internal Vector OriginalReferencePoint
		{
			get
			{
				return originalReferencePoint;
			}
			set
			{
				originalReferencePoint = value;
			}
		}


		internal ReferenceType ReferenceType
		{
			get
			{
				return referenceType;
			}
			set
			{
				referenceType = value;
			}
		}


		internal RectangleF ReferenceBounds
		{
			get
			{
				return referenceBounds;
			}
			set
			{
				referenceBounds = value;
			}
		}


		internal float ReferenceAngle
		{
			get
			{
				return referenceAngle;
			}
			set
			{
				referenceAngle = value;
			}
		}


		internal float ShearAngle
		{
			get
			{
				return shearAngle;
			}
			set
			{
				shearAngle = value;
			}
		}


		internal bool ConstantSpinLength
		{
			get
			{
				return constantSpinLength;
			}
			set
			{
				constantSpinLength = value;
			}
		}


		internal float RotationAngle
		{
			get
			{
				return rotationAngle;
			}
			set
			{
				rotationAngle = value;
			}
		}

		internal PointList GrabPoints
		{
			get
			{
				return grabPoints;
			}
		}
		#endregion


		/// <summary>
		/// DesignerTransaction groups the changes made until Commit or Cancel into one unit in the
		/// host.
		/// </summary>
		internal DesignerTransaction CreateTransaction(string description)
		{
			return DesignerHost.CreateTransaction(description);
		}

		#region Handle service notifications

		/// <summary>
		/// The linked toolbox item is keyed on the root class name, so renaming the root rebuilds
		/// it.
		/// </summary>
		private void ComponentRename(object sender, ComponentRenameEventArgs e)
		{
			if (e.Component == Component)
			{
				UpdateRootToolboxItem();
			}
		}


		/// <summary>
		/// Only Windows Forms views are offered; any other technology throws ArgumentException.
		/// </summary>
		object IRootDesigner.GetView(ViewTechnology technology)
		{
			if (technology != ViewTechnology.WindowsForms)
			{
				throw new ArgumentException("Not a supported view technology", "technology");
			}
			// Recreates the view when the field is null.
			if (view == null)
				view = new RootDesignerView(this);
			return view;
		}


		ViewTechnology[] IRootDesigner.SupportedTechnologies
		{
			get
			{
				return new ViewTechnology[] { ViewTechnology.WindowsForms };
			}
		}

		/// <summary>
		/// Only element tools reach the state; other toolbox items are ignored here.
		/// </summary>
		void IToolboxUser.ToolPicked(ToolboxItem tool)
		{
			ElementToolboxItem elementTool = tool as ElementToolboxItem;
			if (elementTool != null)
			{
				currentState.ToolPicked(elementTool);
			}

		}

		/// <summary>
		/// Rejects a tool whose type is the root class being designed, so a Picture cannot be
		/// placed inside itself; every other tool is accepted.
		/// </summary>
		bool IToolboxUser.GetToolSupported(ToolboxItem tool)
		{
			if (tool.TypeName == DesignerHost.RootComponentClassName)
			{
				return false;
			}
			return true;
		}

		#endregion
		#region Verbs

		/// <summary>
		/// Gets the designer action list supported by this picture designer.
		/// </summary>
		public override DesignerVerbCollection Verbs
		{
			get
			{
				// A new verb array is built on every read.
				DesignerVerb[] verbs = 
					new DesignerVerb[] { new DesignerVerb("Dump", new EventHandler(OnVerbDump)) };
				return new DesignerVerbCollection(verbs);
			}
		}

		/// <summary>
		/// Handles the Dump verb.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void OnVerbDump(object sender, EventArgs e)
		{
			// Does nothing when no UI service is available.
			IUIService uiService = (IUIService)GetService(typeof(IUIService));
			if (uiService != null)
				uiService.ShowMessage("RootDesigner: " + ToString());
		}

		#endregion
		#region Properties auto-appearing in Properties window

		/// <summary>
		/// Exposed in the Properties window through PreFilterProperties rather than through the
		/// component itself.
		/// </summary>
		[Category("Design")]
		[Description("Specifies whether Element Name property values will be serialized at design-time, making them available at run-time.")]
		[DesignOnly(true)]
		[DefaultValue(false)]
		public bool SerializeNames
		{
			get
			{
				return serializeNames;
			}
			set
			{
				serializeNames = value;
			}
		}


		/// <summary>
		/// Every grid property below reads and writes the view's Grid, so they fail if the view is
		/// not yet initialized.
		/// </summary>
		internal Grid Grid
		{
			get
			{
				return view.Grid;
			}
		}

		[Category("Grid")]
		[Description("Vertical and horizontal space between minor grid lines.")]
		[DesignOnly(true)]
		public FSize GridSpacing
		{
			get
			{
				return Grid.Spacing;
			}
			set
			{
				Grid.Spacing = value;
			}
		}

		/// <summary>
		/// By the TypeDescriptor convention, ShouldSerializeX and ResetX pair with property X; this
		/// one persists GridSpacing only when it differs from the default.
		/// </summary>
		private bool ShouldSerializeGridSpacing()
		{
			return Grid.Spacing != Grid.DefaultSpacing;
		}

		// The name is derived from the property name.
		private void ResetGridSpacing()
		{
			Grid.Spacing = Grid.DefaultSpacing;
		}

		/// <summary>
		/// Per its description, a value of 5 gives four minor lines between major lines.
		/// </summary>
		[DesignOnly(true)]
		[Category("Grid")]
		[Description("Number of minor grid lines between each major line, plus one.")]
		[DefaultValue(Grid.DefaultMinorLineCount)]
		public int MinorLineCount
		{
			get
			{
				return Grid.MinorLineCount;
			}
			set
			{
				Grid.MinorLineCount = value;
			}
		}

		[DesignOnly(true)]
		[Category("Grid")]
		[Description("Specifies whether the grid is drawn.")]
		[DefaultValue(true)]
		public bool GridVisible
		{
			get
			{
				return Grid.Visible;
			}
			set
			{
				Grid.Visible = value;
			}
		}


		[DesignOnly(true)]
		[Description("The color of the grid lines.")]
		[Category("Grid")]
		public Color GridColor
		{
			get
			{
				return Grid.Color;
			}
			set
			{
				Grid.Color = value;
			}
		}

		private bool ShouldSerializeGridColor()
		{
			return Grid.Color != Grid.DefaultColor;
		}

		private void ResetGridColor()
		{
			Grid.Color = Grid.DefaultColor;
		}

		[DefaultValue(true)]
		[DesignOnly(true)]
		[Description("If true, points selected with the mouse will be snapped to the Grid.")]
		[Category("Grid")]
		public bool GridSnap
		{
			get
			{
				return Grid.Snap;
			}
			set
			{
				Grid.Snap = value;
			}
		}

		/// <summary>
		/// Design-time colour only; the description states that the Picture has no background
		/// colour at run time.
		/// </summary>
		[DesignOnly(true)]
		[Category("Design")]
		[Description("The background color of the Picture at design-time. At run-time, the Picture has no background color.")]
		public Color BackColor
		{
			get
			{
				return Grid.BackColor;
			}
			set
			{
				Grid.BackColor = value;
			}
		}

		private bool ShouldSerializeBackColor()
		{
			return Grid.BackColor != Grid.DefaultBackColor;
		}

		private void ResetBackColor()
		{
			Grid.BackColor = Grid.DefaultBackColor;
		}

		/// <summary>
		/// PageUnit and PageScale forward to the view and replace the component's descriptors of
		/// the same names in PreFilterProperties.
		/// </summary>
		public GraphicsUnit PageUnit
		{
			get
			{
				return view.PageUnit;
			}
			set
			{
				view.PageUnit = value;
			}
		}

		public float PageScale
		{
			get
			{
				return view.PageScale;
			}
			set
			{
				view.PageScale = value;
			}
		}
		/// <summary>
		/// Determine which properties to auto-expose in the Properties window.
		/// </summary>
		/// <remarks>
		/// <para>Refilter or redescribe properties that we want to expose.  Compared to 
		/// making properties with similar attributes, this approach let's us define the
		/// exposed properties next to the method that supports them.
		/// </para>
		/// </remarks>
		protected override void PreFilterProperties(IDictionary properties)
		{
			// Runs the base filter first, then overwrites entries so the Properties window edits
			// this designer's values.
			base.PreFilterProperties(properties);

			Type type = typeof(RootDesigner);
			// Descriptors are read from the designer type, so SerializeNames and the grid settings
			// come from these designer properties.
			PropertyDescriptorCollection designerProperties = TypeDescriptor.GetProperties(type);
			string[] names =
				new string[] { "SerializeNames", "BackColor", "GridVisible", "GridColor", "GridSpacing", "MinorLineCount", "GridSnap" };

			foreach (string name in names)
			{
				// CreateProperty bound to the designer type adds the entry or replaces any
				// component property of the same name.
				properties[name] = TypeDescriptor.CreateProperty(type, designerProperties[name]);
			}

			string[] pageNames = new string[] { "PageUnit", "PageScale" };

			foreach (string name in pageNames)
			{
				// Re-homes the component's existing PageUnit and PageScale descriptors onto the
				// designer type, so the designer's forwarding properties serve those entries.
				properties[name] = TypeDescriptor.CreateProperty(type, (PropertyDescriptor)properties[name]);
			}
		}


		/// <summary>
		/// Which visible properties to automatically delete in the property window.
		/// </summary>
		protected override void PostFilterProperties(IDictionary properties)
		{
			// Geometry and style-reference properties make no sense for the root, so they are
			// hidden from its property grid.
			string[] names = new string[]
			{
				"Location", "Size", "Scaling", "Shearing", "Rotation", "Offset",
				"StyleReference"
			};
			foreach (string name in names)
			{
				if (properties.Contains(name))
					properties.Remove(name);
			}

			// The base filter runs after the removals.
			base.PostFilterProperties(properties);
		}
		#endregion
		#region Service event handlers

		void ActiveDesignerChanged(object sender, ActiveDesignerEventArgs e)
		{
			// Switching to another designer is passed to the state as is.
			currentState.ActiveDesignerChanged();
		}

		/// <summary>
		/// A null propertyName reports a change to the whole component rather than to one member.
		/// </summary>
		internal void RaiseComponentChanging(object component, string propertyName)
		{
			PropertyDescriptor property = null;
			if (propertyName != null)
			{
				property = TypeDescriptor.GetProperties(component)[propertyName];
			}
			// Throws if the component change service was not available in Initialize.
			componentChangeService.OnComponentChanging(component, property);
		}

		internal void RaiseComponentChanged(object component, string propertyName, object oldValue, object newValue)
		{
			PropertyDescriptorCollection collection = TypeDescriptor.GetProperties(component);
			// An unknown property name gives a null member descriptor.
			componentChangeService.OnComponentChanged(component, collection[propertyName], oldValue, newValue);
		}

		/// <summary>Use this when something not serialized changes, to get items to repaint.  (Location is not serialized)</summary>
		/// <param name="component"></param>
		/// <param name="propertyName"></param>
		internal void RaiseComponentChanged(object component, string propertyName)
		{
			RaiseComponentChanged(component, propertyName, null, null);
		}


		/// <summary>
		/// Appends new elements to the Picture's top level. Additions of the root itself, additions
		/// during load and elements already parented by a Group are left alone.
		/// </summary>
		void ComponentAdded(object sender, ComponentEventArgs ce)
		{
			if (ce.Component == Component || DesignerHost.Loading)
				return;

			Element element = ce.Component as Element;
			if (element == null || element.Parent is Group)
				return;

			// Appended at the end of the collection, so a new element starts at the top of the
			// drawing order if later elements draw above earlier ones.
			Picture.Elements.Add(element);
		}

		/// <summary>
		/// Lets a group's designer act before the group is removed; components that are not groups
		/// are ignored.
		/// </summary>
		private void ComponentRemoving(object sender, ComponentEventArgs ce)
		{
			Group group = ce.Component as Group;
			if (group == null)
				return;

			GroupDesigner designer =
				DesignerHost.GetDesigner(group) as GroupDesigner;
			if (designer != null)
			{
				designer.ComponentRemoving();
			}
		}

		/// <summary>
		/// Detaches a destroyed element from its parent, bracketed by Changing and Changed
		/// notifications on the parent's Elements property.
		/// </summary>
		void ComponentRemoved(object sender, ComponentEventArgs ce)
		{
			if (ce.Component == Component)
				return;

			Element element = ce.Component as Element;
			// Unsited or parentless elements need no detaching.
			if (element == null || element.Parent == null)
				return;

			// Remove it from its parent.

			Composite parent = element.Parent;
			RaiseComponentChanging(parent, "Elements");
			parent.Elements.Remove(element);

			RaiseComponentChanged(parent, "Elements");
		}


		void ComponentChanged(object sender, ComponentChangedEventArgs ce)
		{
			// A change to any element collection can move selected elements in or out of groups,
			// so the group-child cache is invalidated.
			if (ce.Component is ElementCollection)
			{
				updateGroupChildSelected = true;
			}

			// Change from absolute mode on some transformation.
			else if (referenceType == ReferenceType.Absolute && !currentState.IsTransformation && ce.Member != null)
			{
				switch (ce.Member.Name)
				{
					case "Location":
					case "Size":
					case "Bounds":
					case "Scale":
					case "Rotation":
					case "Shear":
					case "Offset":
						referenceType = ReferenceType.Center;
						break;
				}
			}

			// The state sees every change, including ones that reset the reference type.
			currentState.ComponentChanged(ce);
			// The overlay is repainted after every component change.
			view.InvalidateOverlay();
		}


		/// <summary>
		/// Invalidates cached selection data and picks the reference type. A count of one or less,
		/// or a count that differs from the last one, selects Center; an unchanged count of two or
		/// more selects PrimarySelection when a click caused the change. For example, clicking one
		/// of three selected shapes keeps the count at 3 and selects PrimarySelection, while adding
		/// a fourth shape selects Center.
		/// </summary>
		void SelectionChanged(object sender, EventArgs e)
		{
			// The ordered selection is cached.
			if (!computeOrderedSelection)
			{
				// Clears the cached list only when it holds a result.
				computeOrderedSelection = true;
				orderedSelection.Clear();
			}

			int count = selectionService.SelectionCount;
			if (count <= 1 || count != lastSelectionCount)
			{
				referenceType = ReferenceType.Center;
			}
			else if (clickedElement)
			{
				referenceType = ReferenceType.PrimarySelection;
			}
			// The click flag applies to one selection change only.
			clickedElement = false;
			lastSelectionCount = count;
			view.InvalidateOverlay();

			if (DTE != null)
			{
				// Clears any status-bar text left from the previous selection.
				DTE.StatusBar.Clear();
			}

			updateGroupChildSelected = true;
			currentState.SelectionChanged();
		}

		/// <summary>
		/// Selects the root and then restores the previous selection, so SelectionChanged, and with
		/// it the state's command handling, runs twice.
		/// </summary>
		internal void RefreshCommandStatus()
		{
			ICollection elements = SelectedComponents;
			SelectRoot();
			SelectionService.SetSelectedComponents(elements, SelectionTypes.Replace);
		}
		#endregion

		#region Command bar interaction

		/// <summary>
		/// Updates the command appearances.
		/// </summary>
		/// <param name="command">The command.</param>
		internal void CommandStatus(CustomCommand command)
		{
			// Zoom controls are always enabled; every other control's status is decided by the
			// current state.
			switch (command.ControlID)
			{
				case ControlID.ZoomIn:
				case ControlID.ZoomOut:
				case ControlID.ZoomBox:
					command.Enabled = true;
					break;
				default:
					currentState.CommandStatus(command);
					break;
			}
		}
		#endregion
		#region Options

		internal void UpdateComboStatus()
		{
			// Nothing to update until a view exists.
			if (view == null)
				return;

			view.UpdateZoomDisplay();
		}
		#endregion

		/// <summary>
		/// Handles zoom controls here and passes every other command to the current state. For the
		/// zoom box, "150%" has the percent sign stripped, parses as 150 and sets a scaling of 1.5;
		/// "-50" gives 0.5 through Math.Abs; zero or unparsable text leaves the zoom unchanged.
		/// </summary>
		internal void ExecuteCommand(CustomCommand command, string parameter)
		{
			switch (command.ControlID)
			{
				case ControlID.ZoomIn:
					view.Zoom *= zoomFactor;
					break;
				case ControlID.ZoomOut:
					view.Zoom /= zoomFactor;
					break;
				case ControlID.ZoomBox:
					// The fit and selected keywords are checked before any attempt to parse the
					// text as a number.
					if (parameter == CommandBarUtility.ZoomToFit)
					{
						// Converts the Picture's pixel bounds to element coordinates and zooms to
						// show all of them.
						view.ZoomTo(Picture.RectangleDeviceToElement(Picture.PixelBounds));
					}
					else if (parameter == CommandBarUtility.ZoomToSelected)
					{
						view.ZoomToSelected();
					}
					else
					{
						parameter = parameter.Replace("%", "");

						double zoom;
						// Parsed with the current culture and NumberStyles.Any, so grouping and
						// decimal separators follow the user's locale.
						if (double.TryParse(parameter, NumberStyles.Any, NumberFormatInfo.CurrentInfo, out zoom) && zoom != 0)
						{
							view.Zoom = new Scaling((float)Math.Abs(zoom / 100.0));
						}
					}
					break;
				default:
					currentState.ExecuteCommand(command);
					break;
			}
		}

		#region Grid
		/// <summary>
		/// The grid command is always enabled and shows a check mark while the grid is visible.
		/// </summary>
		private void GridStatus(MenuCommand command)
		{
			command.Enabled = true;
			command.Checked = GridVisible;
		}

		/// <summary>
		/// Toggles grid visibility through the descriptor named "GridVisible" on the Picture, the
		/// same path an edit in the Properties window takes, then syncs the menu check mark.
		/// </summary>
		private void ShowGrid(object sender, EventArgs e)
		{
			PropertyDescriptorCollection properties =
				TypeDescriptor.GetProperties(Picture);
			PropertyDescriptor property = properties["GridVisible"];

			property.SetValue(Picture, !this.GridVisible);

			MenuCommand menuCommand = (MenuCommand)sender;
			menuCommand.Checked = GridVisible;
		}
		#endregion


		/// <summary>
		/// Gets the drop duplicates.
		/// </summary>
		/// <param name="duplicates">The duplicates.</param>
		/// <param name="locations">The locations.</param>
		/// <remarks>
		/// Copy and paste the selection to get the duplicates, then get a list of the locations.
		/// </remarks>
		public void GetDropDuplicates(out ElementList duplicates, out PointList locations)
		{
			// Fills the duplicate list only when it is empty, then hands out the view's list and
			// the parallel location list.
			InitializeDuplicates();

			duplicates = view.Duplicates.Elements;
			locations = duplicateLocations;
		}

		/// <summary>
		/// Builds drag duplicates once. It copies the selection to the clipboard, deserializes it,
		/// and keeps only top-level elements, so children stay inside their deserialized groups. As
		/// a side effect the clipboard holds the copied selection afterwards.
		/// </summary>
		internal void InitializeDuplicates()
		{
			ElementCollection duplicates = view.Duplicates.Elements;

			// A non-empty list means duplicates already exist for this drag, so they are reused.
			if (duplicates.Count > 0)
				return;

			// Copy the selection to make duplicates.  Then get the
			// initial locations of each element (child) to a PointList.
			// Get copied styles into the root's duplicate collection.

			MenuCopy(this, EventArgs.Empty);

			IDesignerSerializationService service = this.DesignerSerializationService;
			System.Windows.Forms.IDataObject data = Clipboard.GetDataObject();

			if (service == null || data == null ||
				!data.GetDataPresent(RootDesigner.ClipboardFormat))
				return;

			ICollection deserialized = service.Deserialize(data.GetData(RootDesigner.ClipboardFormat));
			foreach (Element element in deserialized)
			{
				if (element.Parent == null)
				{
					duplicates.Add(element);
					// Each location is added with its element, keeping both lists in the same
					// order.
					duplicateLocations.Add(element.Location);
				}
			}

			// Copy the Picture's styles to the duplicates.
			Picture.CopyStylesTo(view.Duplicates);
		}


		#region Standard commands
		/// <summary>
		/// Select All is enabled only in the ObjectsSelected state and when the Picture has at
		/// least one element.
		/// </summary>
		private void SelectAllStatus(MenuCommand cmd)
		{
			if (!currentState.Matches(State.ObjectsSelected) ||
				Picture.Elements.Count == 0)
			{
				cmd.Enabled = false;
			}
			else
			{
				cmd.Enabled = true;
			}
		}

		private void SelectAll(object sender, EventArgs e)
		{
			// Selects only the top-level elements; children inside groups are not added one by
			// one.
			selectionService.SetSelectedComponents(Picture.Elements,
				SelectionTypes.Replace);
		}

		/// <summary>
		/// Replaces the whole selection with the root component alone; Initialize, LoadComplete,
		/// delete and RefreshCommandStatus use it.
		/// </summary>
		internal void SelectRoot()
		{
			SelectionService.SetSelectedComponents(new object[] { Component }, SelectionTypes.Replace);
		}

		internal void SelectElement(Element element)
		{
			SelectionService.SetSelectedComponents(new object[] { element }, SelectionTypes.Replace);
		}

		/// <summary>
		/// Re-entrancy guard: a status query that arrives while one is running reports the command
		/// disabled.
		/// </summary>
		bool inClipboardStatus = false;

		private void ClipboardStatus(MenuCommand cmd)
		{
			if (inClipboardStatus)
			{
				cmd.Enabled = false;
				return;
			}
			inClipboardStatus = true;
			try
			{
				if (!currentState.Matches(State.ObjectsSelected))
				{
					cmd.Enabled = false;
					return;
				}

				CommandID id = cmd.CommandID;
				if (id == StandardCommands.Cut ||
					id == StandardCommands.Copy ||
					id == StandardCommands.Delete)
				{
					ICollection selection = SelectedComponents;
					// Nothing selected, or only the root selected, leaves cut, copy and delete
					// disabled.
					if (selection.Count == 0 ||
						(selection.Count == 1 && SelectionService.GetComponentSelected(Component)))
					{
						cmd.Enabled = false;
					}
					else
					{
						cmd.Enabled = true;
					}
				}
				else if (id == StandardCommands.Paste)
				{
					System.Windows.Forms.IDataObject dataObject = Clipboard.GetDataObject();
					// Paste is enabled only when the clipboard holds data in this designer's own
					// format.
					cmd.Enabled = dataObject != null && dataObject.GetDataPresent(ClipboardFormat);
				}
			}
			finally
			{
				inClipboardStatus = false;
			}
		}

		/// <summary>
		/// Serializes the ordered selection plus every descendant of each selected group. Selecting
		/// group G with children a and b, and shape s, serializes G, a, b, s. The duplicates list
		/// is only scratch space here and is emptied again after serializing.
		/// </summary>
		private void MenuCopy(object sender, EventArgs e)
		{
			if (OrderedSelection.Count == 0)
				return;

			duplicates.Clear();
			foreach (Element element in OrderedSelection)
			{
				duplicates.Add(element);
				Group group = element as Group;
				if (group != null)
				{
					foreach (Element child in new RecursiveElementIterator(group.Elements, false))
					{
						duplicates.Add(child);
					}
				}
			}

			IDesignerSerializationService service = DesignerSerializationService;
			object data = service.Serialize(duplicates);
			duplicates.Clear();

			System.Windows.Forms.DataObject dataObject = new System.Windows.Forms.DataObject(ClipboardFormat, data);
			// Passing true keeps the data on the clipboard after the process exits.
			Clipboard.SetDataObject(dataObject, true);
		}

		/// <summary>
		/// Deserializes clipboard data into the host container inside one "Paste" transaction, then
		/// selects what was pasted. A component keeps its old site name when that name is free in
		/// the container; otherwise, or when it has no site, the container names it.
		/// </summary>
		private void MenuPaste(object sender, EventArgs e)
		{
			if (DesignerHost == null)
				return;
			using (DesignerTransaction transaction = CreateTransaction("Paste"))
			{
				IDesignerSerializationService service = DesignerSerializationService;
				System.Windows.Forms.IDataObject dataObject = Clipboard.GetDataObject();

				if (service == null || dataObject == null ||
					!dataObject.GetDataPresent(ClipboardFormat))
				{
					// Cancelling leaves nothing half-applied when there is no service or matching
					// clipboard data.
					transaction.Cancel();
					return;
				}

				ICollection objects = service.Deserialize(dataObject.GetData(ClipboardFormat));
				IContainer container = DesignerHost.Container;

				foreach (object obj in objects)
				{
					IComponent comp = obj as IComponent;
					if (comp != null)
					{
						string name = null;
						ISite site = comp.Site;
						if (site != null)
						{
							name = comp.Site.Name;
						}
						if (name != null && container.Components[name] == null)
						{
							container.Add(comp, name);
						}
						else
						{
							container.Add(comp);
						}
					}
				}

				// The selection is replaced with every deserialized object, not only the ones
				// added above.
				SelectionService.SetSelectedComponents(objects, SelectionTypes.Replace);

				transaction.Commit();
			}
		}

		/// <summary>
		/// Destroys every element of the ordered selection inside one transaction, then selects the
		/// root; an empty selection cancels the transaction.
		/// </summary>
		internal void MenuDelete(object sender, EventArgs e)
		{
			using (DesignerTransaction transaction = CreateTransaction("Delete component(s)"))
			{
				if (OrderedSelection.Count == 0)
				{
					transaction.Cancel();
					return;
				}

				foreach (Element element in OrderedSelection)
				{
					// DestroyComponent triggers ComponentRemoving and ComponentRemoved, which
					// detach each element from its parent.
					DesignerHost.DestroyComponent(element);
				}

				SelectRoot();

				transaction.Commit();
			}
		}

		/// <summary>
		/// Copies and then deletes inside an outer "Cut" transaction, so the host records one unit
		/// even though MenuDelete opens its own transaction.
		/// </summary>
		private void MenuCut(object sender, EventArgs e)
		{
			// Checked before the transaction opens, so an empty selection starts no transaction.
			if (OrderedSelection.Count == 0)
				return;
			using (DesignerTransaction transaction = CreateTransaction("Cut component(s)"))
			{
				MenuCopy(sender, e);
				MenuDelete(sender, e);

				transaction.Commit();
			}
		}

		/// <summary>
		/// The frame-order and grid-alignment commands are enabled or disabled entirely by the
		/// current state.
		/// </summary>
		private void FormatStatus(MenuCommand cmd)
		{
			currentState.FormatStatus(cmd);
		}

		private void BringToFront(object sender, System.EventArgs e)
		{
			currentState.BringToFront();
		}

		private void BringForward(object sender, EventArgs e)
		{
			currentState.BringForward();
		}

		private void SendToBack(object sender, EventArgs e)
		{
			currentState.SendToBack();
		}

		private void SendBackward(object sender, EventArgs e)
		{
			currentState.SendBackward();
		}

		private void AlignToGrid(object sender, EventArgs e)
		{
			currentState.AlignToGrid();
		}

		private void SizeToGrid(object sender, EventArgs e)
		{
			currentState.SizeToGrid();
		}

		#endregion

		#region View event handlers

		/// <summary> Implements IRootDesigner.IsInputKey.
		/// </summary>
		internal bool IsInputKey(Keys keyData)
		{
			// Whether the view treats a key as input depends on the current state.
			return currentState.IsInputKey(keyData);
		}

		/// <summary>
		/// Processes a keyboard event from outside the view for styles and duplicates.
		/// </summary>
		private void KeyDown(object sender, KeyEventArgs e)
		{
			// Only Escape, Delete and the Control key reach the state; all other keys are ignored
			// here.
			switch (e.KeyCode)
			{
				case Keys.Escape:
					currentState.KeyDownEscape();
					break;
				case Keys.Delete:
					currentState.KeyDownDelete();
					break;
				case Keys.ControlKey:
				case Keys.Control:
					currentState.KeyDownControl();
					break;
			}
		}

		private void KeyUp(object sender, KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.Escape:
					currentState.KeyUpEscape();
					break;
				case Keys.Delete:
					currentState.KeyUpDelete();
					break;
				case Keys.ControlKey:
				case Keys.Control:
					currentState.KeyUpControl();
					break;
			}
		}

		/// <summary>
		/// Handles a mouse-down from a mouse-capturing view.
		/// </summary>
		/// <remarks>
		/// <para>Detects when the tool has changed and proceeds into it, because
		/// ToolPicked is not called in all cases.
		/// </para>
		/// </remarks>
		private void MouseDown(object sender, MouseEventArgs e)
		{
			// The tool check runs before the click is forwarded, so the state has already switched
			// to any newly picked tool.
			DetectSelectedToolChange();
			// Coordinates are in the view's device space; PointDeviceToPicture converts them when
			// needed.
			Point p = new Point(e.X, e.Y);
			if (e.Button == MouseButtons.Left)
			{
				currentState.MouseDownLeft(p);
			}
			else if (e.Button == MouseButtons.Right)
			{
				currentState.MouseDownRight(p);
			}
		}


		/// <summary>
		/// Handles a mouse-up from a mouse-capturing view.
		/// </summary>
		/// <remarks>
		/// <para>Detects when the tool has changed and proceeds into it, because
		/// ToolPicked is not called in all cases.
		/// </para>
		/// </remarks>
		private void MouseUp(object sender, MouseEventArgs e)
		{
			DetectSelectedToolChange();
			Point p = new Point(e.X, e.Y);
			if (e.Button == MouseButtons.Left)
			{
				currentState.MouseUpLeft(p);
			}
			else if (e.Button == MouseButtons.Right)
			{
				currentState.MouseUpRight(p);
			}
		}


		/// <summary>
		/// Handles an idle mouse move from a non-mouse-capturing view.
		/// </summary>
		/// <remarks>
		/// <para>Detects when the tool has changed and proceeds into it, because
		/// ToolPicked is not called in all cases.
		/// </para>
		/// </remarks>
		private void IdleMouseMove(object sender, MouseEventArgs e)
		{
			DetectSelectedToolChange();
			Point p = new Point(e.X, e.Y);
			// Only left-button drags and button-free moves are forwarded; moves with other buttons
			// are dropped.
			if (e.Button == MouseButtons.Left)
			{
				currentState.MouseMoveLeft(p);
			}
			else if (e.Button == MouseButtons.None)
			{
				currentState.MouseMoveNone(p);
			}
		}

		private void MouseLeave(object sender, EventArgs e)
		{
			currentState.MouseLeave();
		}

		private void DoubleClick(object sender, EventArgs e)
		{
			currentState.DoubleClick();
		}


		/// <summary>
		/// Compares the toolbox selection with the item seen last and notifies the state only when
		/// it differs, including a change to null when the tool is cleared.
		/// </summary>
		private void DetectSelectedToolChange()
		{
			// This routine is needed because when the selected toolbox item
			// changes, IToolboxUser.ToolPicked is not always called on the
			// root designer.
			ToolboxItem item = toolboxService.GetSelectedToolboxItem(DesignerHost);
			if (item != lastToolboxItem)
			{
				currentState.ToolboxSelectionChanged(item);
				lastToolboxItem = item;
			}

		}


		#endregion

		#region Drag and drop

		private void DragEnter(object sender, DragEventArgs drgevent)
		{
			currentState.DragEnter(drgevent);
		}

		private void DragLeave(object sender, EventArgs e)
		{
			currentState.DragLeave();
		}

		private void ClientDragOver(object sender, DragEventArgs drgevent)
		{
			currentState.ClientDragOver(drgevent);
		}

		private void ClientIdleDragOver(object sender, DragEventArgs drgevent)
		{
			// The designer that started the drag, if its data carries one; the state receives it
			// along with the drag event.
			RootDesigner other = (RootDesigner)drgevent.Data.GetData(typeof(RootDesigner));
			currentState.ClientIdleDragOver(drgevent, other);
		}

		private void ClientDragDrop(object sender, DragEventArgs drgevent)
		{
			RootDesigner other = (RootDesigner)drgevent.Data.GetData(typeof(RootDesigner));
			currentState.ClientDragDrop(drgevent, other);
		}
		#endregion

		/// <summary>
		/// Traces the exception, then shows it through the UI service if there is one. Otherwise it
		/// falls back to a message box showing the message, or the full exception text when the
		/// message is empty.
		/// </summary>
		internal void DisplayError(Exception e)
		{
			TraceException(e);
			IUIService uiService = (IUIService)GetService(typeof(IUIService));
			if (uiService != null)
			{
				uiService.ShowError(e);
			}
			else
			{
				string message = e.Message;
				if (message == null || message.Length == 0)
				{
					message = e.ToString();
				}
				MessageBox.Show(view, message, null, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		/// <summary> Converts a point in device coordinates to the corresponding point in
		/// Picture coordinates.</summary>
		internal Vector PointDeviceToPicture(Vector point)
		{
			// Delegates to the Picture's own device-to-child conversion.
			return Picture.PointDeviceToChild(point);
		}

		internal Vector PointPictureToDevice(Vector point)
		{
			return Picture.PointChildToDevice(point);
		}

		#region Nested classes

		/// <summary>
		/// Live, element-only view of the selection service: every call queries the service again,
		/// so no copy of the selection is held.
		/// </summary>
		internal class SelectedElementList : ICollection
		{
			public SelectedElementList(ISelectionService service)
			{
				this.service = service;
			}

			public int Count
			{
				get
				{
					// Counts only Element instances, so a selection holding the root and two
					// shapes gives 3 if the root is an Element.
					ICollection selection = service.GetSelectedComponents();
					int count = 0;
					foreach (object obj in selection)
					{
						if (obj is Element)
							count++;
					}
					return count;
				}
			}
			bool ICollection.IsSynchronized
			{
				get
				{
					return false;
				}
			}

			void ICollection.CopyTo(Array array, int index)
			{
				// Copies the raw selection, without the Element filter that Count and the
				// enumerator apply.
				service.GetSelectedComponents().CopyTo(array, index);
			}

			object ICollection.SyncRoot
			{
				get
				{
					return this;
				}
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			public Enumerator GetEnumerator()
			{
				return new Enumerator(service.GetSelectedComponents());
			}

			/// <summary>
			/// Struct enumerator, so foreach over the list does not box it.
			/// </summary>
			public struct Enumerator : IEnumerator
			{
				IEnumerator enumerator;

				public Enumerator(ICollection selection)
				{
					enumerator = selection.GetEnumerator();
				}

				public void Reset()
				{
					enumerator.Reset();
				}

				public Element Current
				{
					get
					{
						// Returns null for a non-Element entry, though MoveNext never stops on
						// one.
						return enumerator.Current as Element;
					}
				}

				object IEnumerator.Current
				{
					get
					{
						return Current;
					}
				}

				/// <summary>
				/// Skips entries that are not Elements. With the selection [x, e1], where x is not
				/// an Element, the first call passes over x and stops on e1; it returns false once
				/// the underlying selection is exhausted.
				/// </summary>
				public bool MoveNext()
				{
					bool res = false;
					do
					{
						res = enumerator.MoveNext();
					} while (res && (enumerator.Current as Element == null));
					return res;
				}

			}


			ISelectionService service;
		}

		#endregion

		/// <remarks>
		/// The root designer uses "TorraNor.Drawing.Picture" instead of
		/// the true rootClass name so that when the attribute on the root designer is checked in the property grid we
		/// get a true answer.  (The true name won't have a toolbox item.)
		/// </remarks>
		[ToolboxItemFilter(Picture.ToolboxFilter, ToolboxItemFilterType.Custom)]
		[Serializable]
		private class PictureToolboxItem : ElementToolboxItem
		{
			/// <summary>
			/// Serialization constructor, used when the item is restored from a serialized toolbox.
			/// </summary>
			private PictureToolboxItem(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
			}

			/// <summary>
			/// Builds a locked item whose TypeName is the full root class name and whose display
			/// name is its last segment, so "A.B.Picture1" shows as "Picture1".
			/// </summary>
			public PictureToolboxItem(string className)
				: base()
			{
				TypeName = className;
				DisplayName = RootDesigner.ShortTypeName(className);
				// Loads the "Picture.bmp" resource next to the Picture type and makes green pixels
				// transparent.
				Bitmap bitmap = new Bitmap(typeof(Picture), "Picture.bmp");
				bitmap.MakeTransparent(Color.Green);
				Bitmap = bitmap;
				// Lock makes the item read-only, so its properties cannot change after
				// construction.
				Lock();
			}

			/// <summary>
			/// An empty or null result raises an exception explaining that the Picture's library
			/// must be built and referenced.
			/// </summary>
			protected override IComponent[] CreateComponentsCore(IDesignerHost host)
			{
				IComponent[] comps = base.CreateComponentsCore(host);
				if (comps == null || comps.Length == 0)
					CreateFailed();
				return comps;
			}

			/// <summary>
			/// A null element is reported by the same exception as a failed component creation.
			/// </summary>
			protected internal override Element CreateUnsitedElement(IDesignerHost host)
			{
				Element element = base.CreateUnsitedElement(host);
				if (element == null)
				{
					CreateFailed();
				}
				return element;
			}

			/// <summary>
			/// Always throws; the message names the TypeName that could not be loaded.
			/// </summary>
			private void CreateFailed()
			{
				string message = String.Format("The Picture '{0}' could not be loaded.  Ensure that the library containing the Picture has been built and a project reference has been made to the library containing the Picture.  If you have changed the name of the Picture, close and re-open the Picture's designer to update the toolbox item.", TypeName);
				throw new Exception(message);
			}

		}

	}

}

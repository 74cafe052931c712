// A stand-in for Visual Studio's forms designer host: a DesignSurface loading a Picture as its
// root component (so that RootDesigner and its view fill the form), with the services Visual Studio
// gives (toolbox, menu commands, designer events, component names, designer serialization for the
// clipboard, a selection service that behaves as Visual Studio's), a property grid on the selection,
// a menu of the standard commands with Visual Studio's keys, and a tool strip standing in for Visual
// Studio's command bar, which calls the add-in's Connect. Not part of the library; it plays the
// host's part and no more.

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;

using EnvDTE;
using TorraNor.Drawing.CommandBarAddIn;
using TorraNor.Drawing.Design;

namespace TorraNor.Drawing.Example
{
	/// <summary>
	/// The designer host's form: toolbox on the left, the designer view in the middle, the
	/// property grid on the right, the standard commands in the menu and the add-in's commands
	/// in the tool strip.
	/// </summary>
	public class DesignHost : Form
	{
		// Visual Studio has one designer event service for all its designers.
		static readonly DesignSurfaceManager manager = new DesignSurfaceManager();

		/// <summary>
		/// The command bar's buttons, in order. Each button keeps its ControlID in Tag, which
		/// UpdateCommandBar reads back to ask Connect for the button's status.
		/// </summary>
		static readonly ControlID[] barCommands = {
			ControlID.RootMode, ControlID.AddNewPoints, ControlID.SnapPointsToGrid,
			ControlID.CreateGroup, ControlID.UnGroup, ControlID.ZoomIn, ControlID.ZoomOut };

		// The entries of the add-in's zoom box.
		static readonly string[] zoomEntries = {
			"Zoom to Fit", "Zoom to Selected", "25%", "50%", "100%", "200%", "400%" };

		// Visual Studio's Show Grid command, which the designer handles.
		static readonly CommandID showGrid = new CommandID(new Guid("{1496A755-94DE-11D0-8C3F-00C04FC2AAE2}"), 277);

		/// <summary>
		/// The surface's parent provider. Services added here after CreateDesignSurface are still
		/// found, because the surface passes on requests it cannot answer itself.
		/// </summary>
		readonly ServiceContainer services = new ServiceContainer();
		readonly DesignSurface surface;
		readonly ToolboxService toolbox = new ToolboxService();
		readonly MenuCommandService menuCommands;
		readonly Connect connect = new Connect();
		readonly ListBox toolboxList = new ListBox();
		readonly PropertyGrid propertyGrid = new PropertyGrid();
		readonly MenuStrip menu = new MenuStrip();
		readonly ToolStrip commandBar = new ToolStrip();
		readonly ToolStripComboBox zoomBox = new ToolStripComboBox();
		readonly Dictionary<Keys, CommandID> shortcuts = new Dictionary<Keys, CommandID>();
		/// <summary>
		/// This is set while ToolboxChanged refills the list, so that the list's passing selections
		/// are not written back to the toolbox.
		/// </summary>
		bool updatingToolbox;

		/// <summary>
		/// Builds the form and loads a new Picture into the designer.
		/// </summary>
		public DesignHost()
		{
			Text = "TorraNor.Drawing designer";
			ClientSize = new Size(900, 600);

			surface = manager.CreateDesignSurface(services);
			services.AddService(typeof(IToolboxService), toolbox);
			services.AddService(typeof(INameCreationService), new NameCreationService());
			services.AddService(typeof(IDesignerSerializationService), new DesignerSerializationService());
			// MenuCommandService takes the surface as its provider, so it can only be made once
			// the surface exists.
			menuCommands = new MenuCommandService(surface);
			services.AddService(typeof(IMenuCommandService), menuCommands);
			// The surface's selection service, made to behave as Visual Studio's (see SelectionService).
			IServiceContainer surfaceServices = (IServiceContainer)surface.GetService(typeof(IServiceContainer));
			ISelectionService selection = (ISelectionService)surfaceServices.GetService(typeof(ISelectionService));
			// ServiceContainer.AddService throws if the type is already there, so the surface's
			// own service is removed first. The wrapper keeps it and passes calls on to it.
			surfaceServices.RemoveService(typeof(ISelectionService));
			surfaceServices.AddService(typeof(ISelectionService), new SelectionService(selection, DesignerHost));
			// Loading comes after every service is in place, so the root designer and the
			// components find them while they load.
			surface.BeginLoad(typeof(Picture));
			// This makes the manager's designer event service report this surface as the active
			// one.
			manager.ActiveDesignSurface = surface;

			Control view = (Control)surface.View;
			view.Dock = DockStyle.Fill;

			toolboxList.Dock = DockStyle.Left;
			toolboxList.Width = 130;
			toolboxList.SelectedIndexChanged += new EventHandler(ToolboxListSelected);
			toolboxList.DoubleClick += new EventHandler(ToolboxListDoubleClick);
			toolbox.Changed += new EventHandler(ToolboxChanged);
			// This fills the list once now. Later fills come from the toolbox's Changed event.
			ToolboxChanged(null, EventArgs.Empty);

			propertyGrid.Dock = DockStyle.Right;
			propertyGrid.Width = 250;
			Selection.SelectionChanged += new EventHandler(SelectionChanged);
			// This shows the initial selection, since no SelectionChanged is raised for it.
			SelectionChanged(null, EventArgs.Empty);
			IComponentChangeService changes = (IComponentChangeService)surface.GetService(typeof(IComponentChangeService));
			// The grid shows changes made outside it, such as moving an element in the view.
			changes.ComponentChanged += delegate { propertyGrid.Refresh(); };

			BuildMenu();
			BuildCommandBar();

			// Docking runs from the last control added to the first. The menu and command bar take
			// the top edge, the grid and toolbox take their sides, and the view fills what
			// remains.
			Controls.Add(view);
			Controls.Add(toolboxList);
			Controls.Add(propertyGrid);
			Controls.Add(commandBar);
			Controls.Add(menu);
			MainMenuStrip = menu;

			// Command status is polled on idle. Application.Idle is static, so Dispose unhooks
			// this handler.
			Application.Idle += new EventHandler(UpdateCommandBar);
		}

		/// <summary>Gets the design surface.</summary>
		public DesignSurface Surface
		{
			get { return surface; }
		}

		/// <summary>Gets the designer host of the surface.</summary>
		public IDesignerHost DesignerHost
		{
			get { return (IDesignerHost)surface.GetService(typeof(IDesignerHost)); }
		}

		/// <summary>Gets the Picture being designed.</summary>
		public Picture Picture
		{
			get { return (Picture)DesignerHost.RootComponent; }
		}

		/// <summary>Gets the designer of the Picture.</summary>
		public RootDesigner RootDesigner
		{
			get { return (RootDesigner)DesignerHost.GetDesigner(Picture); }
		}

		/// <summary>Gets the designer's view.</summary>
		public Control View
		{
			get { return (Control)surface.View; }
		}

		/// <summary>Gets the selection service.</summary>
		public ISelectionService Selection
		{
			get { return (ISelectionService)surface.GetService(typeof(ISelectionService)); }
		}

		/// <summary>Gets the toolbox.</summary>
		public ToolboxService Toolbox
		{
			get { return toolbox; }
		}

		/// <summary>Gets the menu command service.</summary>
		public IMenuCommandService MenuCommands
		{
			get { return menuCommands; }
		}

		/// <summary>Gets the property grid.</summary>
		public PropertyGrid PropertyGrid
		{
			get { return propertyGrid; }
		}

		/// <summary>Gets the tool strip standing in for Visual Studio's command bar.</summary>
		public ToolStrip CommandBar
		{
			get { return commandBar; }
		}

		/// <summary>
		/// Makes the toolbox item with the display name the current tool (null: the pointer).
		/// </summary>
		public void SelectTool(string displayName)
		{
			// If no item matches, found stays null, which selects the pointer. If several items
			// share the name, the last one wins.
			ToolboxItem found = null;
			foreach (ToolboxItem item in toolbox.Items)
			{
				if (item.DisplayName == displayName)
					found = item;
			}
			toolbox.SetSelectedToolboxItem(found);
		}

		/// <summary>
		/// Executes an add-in command through Connect, as Visual Studio's command bar does;
		/// <paramref name="text"/> is the zoom box's text.
		/// </summary>
		public bool Exec(ControlID controlID, string text)
		{
			object varIn = text;
			object varOut = null;
			bool handled = false;
			// The command name is the ProgID plus the enum name. For example, ControlID.ZoomIn is
			// sent as Connect.ProgID + ".ZoomIn".
			connect.Exec(Connect.ProgID + "." + controlID, vsCommandExecOption.vsCommandExecOptionDoDefault,
				ref varIn, ref varOut, ref handled);
			return handled;
		}

		/// <summary>
		/// Asks Connect for the status of an add-in command, as Visual Studio's command bar does.
		/// </summary>
		public vsCommandStatus QueryStatus(ControlID controlID)
		{
			// If Connect leaves the status untouched, the command counts as unsupported.
			vsCommandStatus status = vsCommandStatus.vsCommandStatusUnsupported;
			object text = null;
			connect.QueryStatus(Connect.ProgID + "." + controlID,
				vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
			return status;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// A new delegate on the same method and target equals the one added, so this
				// removes it.
				Application.Idle -= new EventHandler(UpdateCommandBar);
				// Mono's designer host fails when a component leaves while it unloads, as the
				// elements do when the Picture is disposed: take them out first.
				IContainer container = DesignerHost.Container;
				// The components are copied first, because removing them changes the collection
				// being enumerated.
				foreach (IComponent component in container.Components.Cast<IComponent>().ToArray())
				{
					// The Picture is the root component and leaves with the surface.
					if (component != Picture)
						container.Remove(component);
				}
				try
				{
					surface.Dispose();
				}
				catch (NullReferenceException)
				{
					// Mono's DesignSurfaceManager asks the surface it made for its host after the
					// surface has let go of its services.
				}
			}
			base.Dispose(disposing);
		}

		// Like Visual Studio's toolbox, the list shows the tools the root designer supports.
		void ToolboxChanged(object sender, EventArgs e)
		{
			// Before loading there is no root designer to ask, so every tool is listed.
			IToolboxUser user = surface.IsLoaded ? RootDesigner as IToolboxUser : null;
			updatingToolbox = true;
			toolboxList.BeginUpdate();
			toolboxList.Items.Clear();
			// Index 0 stands for no tool. Its item is a string, so ToolboxListSelected passes null
			// for it.
			toolboxList.Items.Add("Pointer");
			foreach (ToolboxItem item in toolbox.Items)
			{
				if (user == null || user.GetToolSupported(item))
					toolboxList.Items.Add(item);
			}
			ToolboxItem selected = toolbox.GetSelectedToolboxItem();
			// IndexOf gives -1 when the selected tool has been filtered out. In that case the list
			// falls back to the pointer at 0.
			toolboxList.SelectedIndex = Math.Max(0, toolboxList.Items.IndexOf(selected == null ? (object)"Pointer" : selected));
			toolboxList.EndUpdate();
			updatingToolbox = false;
		}

		void ToolboxListSelected(object sender, EventArgs e)
		{
			if (!updatingToolbox)
				toolbox.SetSelectedToolboxItem(toolboxList.SelectedItem as ToolboxItem);
		}

		// Visual Studio hands a double-clicked tool to the root designer.
		void ToolboxListDoubleClick(object sender, EventArgs e)
		{
			ToolboxItem item = toolbox.GetSelectedToolboxItem();
			IToolboxUser user = RootDesigner as IToolboxUser;
			// The list's filter is not applied to a double-click, so support is checked again
			// here.
			if (item != null && user != null && user.GetToolSupported(item))
				user.ToolPicked(item);
		}

		void SelectionChanged(object sender, EventArgs e)
		{
			ICollection selected = Selection.GetSelectedComponents();
			object[] objects = new object[selected.Count];
			selected.CopyTo(objects, 0);
			propertyGrid.SelectedObjects = objects;
			// The bar is updated at once rather than waiting for the next idle.
			UpdateCommandBar(null, EventArgs.Empty);
		}

		void BuildMenu()
		{
			ToolStripMenuItem edit = new ToolStripMenuItem("Edit");
			AddMenuCommand(edit, "Select All", StandardCommands.SelectAll, Keys.Control | Keys.A);
			AddMenuCommand(edit, "Cut", StandardCommands.Cut, Keys.Control | Keys.X);
			AddMenuCommand(edit, "Copy", StandardCommands.Copy, Keys.Control | Keys.C);
			AddMenuCommand(edit, "Paste", StandardCommands.Paste, Keys.Control | Keys.V);
			AddMenuCommand(edit, "Delete", StandardCommands.Delete, Keys.Delete);
			ToolStripMenuItem format = new ToolStripMenuItem("Format");
			AddMenuCommand(format, "Bring to Front", StandardCommands.BringToFront);
			AddMenuCommand(format, "Bring Forward", StandardCommands.BringForward);
			AddMenuCommand(format, "Send Backward", StandardCommands.SendBackward);
			AddMenuCommand(format, "Send to Back", StandardCommands.SendToBack);
			AddMenuCommand(format, "Align to Grid", StandardCommands.AlignToGrid);
			AddMenuCommand(format, "Size to Grid", StandardCommands.SizeToGrid);
			ToolStripMenuItem view = new ToolStripMenuItem("View");
			AddMenuCommand(view, "Show Grid", showGrid);
			menu.Items.AddRange(new ToolStripItem[] { edit, format, view });
		}

		void AddMenuCommand(ToolStripMenuItem parent, string text, CommandID id, Keys shortcut = Keys.None)
		{
			ToolStripMenuItem item = new ToolStripMenuItem(text);
			if (shortcut != Keys.None)
			{
				// A key bound twice goes to the command added last.
				shortcuts[shortcut] = id;
				// This shows the key as its converter writes it, such as "Ctrl+A".
				item.ShortcutKeyDisplayString = TypeDescriptor.GetConverter(typeof(Keys)).ConvertToString(shortcut);
			}
			// The command is looked up by ID at click time, so it reaches commands that a designer
			// adds after the menu is built.
			item.Click += delegate { menuCommands.GlobalInvoke(id); };
			parent.DropDownItems.Add(item);
			// Like Visual Studio, the menu asks a command for its OleStatus, which updates it.
			parent.DropDownOpening += delegate
			{
				MenuCommand command = menuCommands.FindCommand(id);
				// A missing command counts as status 0. Both results then short-circuit before
				// command is used, leaving the item disabled and unchecked.
				int status = command == null ? 0 : command.OleStatus;
				item.Enabled = status != 0 && command.Enabled;
				item.Checked = status != 0 && command.Checked;
			};
		}

		/// <summary>
		/// Like Visual Studio, sends a key bound to a standard command (Delete, Ctrl+X, ...) pressed in
		/// the designer view to the designer's command when that is enabled; otherwise the view gets it.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			CommandID id;
			// Keys go to commands only while the view has focus, so Delete or Ctrl+C in the
			// property grid or the zoom box stay with those controls.
			if (View.ContainsFocus && shortcuts.TryGetValue(keyData, out id))
			{
				MenuCommand command = menuCommands.FindCommand(id);
				if (command != null && command.OleStatus != 0 && command.Enabled)
				{
					command.Invoke();
					return true;
				}
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}

		void BuildCommandBar()
		{
			foreach (ControlID id in barCommands)
			{
				ToolStripButton button = new ToolStripButton(id.ToString());
				button.Tag = id;
				button.Click += delegate { Exec(id, null); };
				commandBar.Items.Add(button);
			}
			zoomBox.Items.AddRange(zoomEntries);
			// Picking an entry executes it at once. Typed text executes on Enter.
			zoomBox.SelectedIndexChanged += delegate { ExecZoomBox(); };
			zoomBox.KeyDown += delegate(object sender, KeyEventArgs e)
			{
				if (e.KeyCode == Keys.Enter)
					ExecZoomBox();
			};
			commandBar.Items.Add(new ToolStripLabel("Zoom"));
			commandBar.Items.Add(zoomBox);
		}

		// The zoom box executes its text, then shows the zoom level that resulted.
		void ExecZoomBox()
		{
			// Empty text is not executed.
			if (zoomBox.Text.Length == 0)
				return;
			Exec(ControlID.ZoomBox, zoomBox.Text);
			string level = ZoomLevel;
			// The text is posted, so it is set after the combo box has finished with the event
			// that called this.
			BeginInvoke(new MethodInvoker(delegate { zoomBox.Text = level; }));
		}

		/// <summary>
		/// Gets the zoom level, e.g. "100.00%": the zoom box's command given no text answers it.
		/// </summary>
		public string ZoomLevel
		{
			get
			{
				object varIn = null;
				object varOut = null;
				bool handled = false;
				connect.Exec(Connect.ProgID + "." + ControlID.ZoomBox, vsCommandExecOption.vsCommandExecOptionDoDefault,
					ref varIn, ref varOut, ref handled);
				// With no input, the command writes the level string into varOut.
				return (string)varOut;
			}
		}

		void UpdateCommandBar(object sender, EventArgs e)
		{
			foreach (ToolStripItem item in commandBar.Items)
			{
				ToolStripButton button = item as ToolStripButton;
				if (button == null)
					continue;
				vsCommandStatus status = QueryStatus((ControlID)button.Tag);
				button.Enabled = (status & vsCommandStatus.vsCommandStatusEnabled) != 0;
				button.Checked = (status & vsCommandStatus.vsCommandStatusLatched) != 0;
			}
			string level = ZoomLevel;
			// The text is not replaced while the box has focus, so text being typed is kept.
			if (!zoomBox.Focused && zoomBox.Text != level)
				zoomBox.Text = level;
		}
	}
}

using System;
using System.Runtime.InteropServices;

using EnvDTE;
using Microsoft.VisualStudio.CommandBars;

namespace TorraNor.Drawing.CommandBarAddIn
{
	/// <summary>
	/// Drives the drawing designer's command bar, its pop-up menu and its zoom box
	/// in Visual Studio. Until <see cref="Initialize"/> is given a DTE every member
	/// returns quietly.
	/// </summary>
	internal static class CommandBarUtility
	{
		/// <summary>
		/// The zoom box entry that fits the picture into the view.
		/// </summary>
		public const string ZoomToFit = "Zoom to Fit";

		/// <summary>
		/// The zoom box entry that fits the selected elements into the view.
		/// </summary>
		public const string ZoomToSelected = "Zoom to Selected";

		/// <summary>
		/// The name of the command bar.
		/// </summary>
		internal const string CommandBarName = "TorraNor.Drawing";

		/// <summary>
		/// The name of the pop-up (context) menu.
		/// </summary>
		internal const string PopUpName = "TorraNor.Drawing.PopUp";

		/// <summary>
		/// The order here is the order of the buttons on a newly made bar.
		/// </summary>
		private static readonly ControlID[] barCommands = {
			ControlID.RootMode, ControlID.AddNewPoints, ControlID.SnapPointsToGrid,
			ControlID.CreateGroup, ControlID.UnGroup, ControlID.ZoomIn, ControlID.ZoomOut };

		private static readonly ControlID[] popUpCommands = {
			ControlID.AddNewPoints, ControlID.SnapPointsToGrid,
			ControlID.CreateGroup, ControlID.UnGroup };

		private static readonly string[] zoomEntries = {
			ZoomToFit, ZoomToSelected, "25%", "50%", "75%", "100%", "150%", "200%", "400%", "800%" };

		private static DTE dte;
		private static CommandBar commandBar;
		private static CommandBar popUp;
		private static CommandBarComboBox zoomBox;
		private static string zoomLevel = string.Empty;

		/// <summary>
		/// Gets the zoom level last shown, e.g. "100.00%".
		/// </summary>
		internal static string ZoomLevel
		{
			get { return zoomLevel; }
		}

		/// <summary>
		/// Finds (or makes) the command bar and the pop-up menu in the Visual Studio of
		/// <paramref name="dte"/>. Does nothing when <paramref name="dte"/> is null or
		/// when already initialised.
		/// </summary>
		public static void Initialize(DTE dte)
		{
			// Only the first DTE is kept. Later calls return at once, so the Change handler is
			// attached only once.
			if (dte == null || CommandBarUtility.dte != null)
				return;

			// Without CommandBars the DTE is not stored, so a later call can try again.
			CommandBars bars = dte.CommandBars as CommandBars;
			if (bars == null)
				return;

			// This is stored before the bars are filled, because AddCommandControls looks up the
			// commands through this field.
			CommandBarUtility.dte = dte;

			// A bar that already exists keeps its controls; only a newly made bar is filled. The
			// same rule applies to the command bar below.
			popUp = FindBar(bars, PopUpName);
			if (popUp == null)
			{
				// The last argument asks for a temporary bar.
				popUp = bars.Add(PopUpName, MsoBarPosition.msoBarPopup, Type.Missing, true);
				AddCommandControls(popUp, popUpCommands);
			}

			commandBar = FindBar(bars, CommandBarName);
			if (commandBar == null)
			{
				commandBar = bars.Add(CommandBarName, MsoBarPosition.msoBarTop, Type.Missing, true);
				AddCommandControls(commandBar, barCommands);
			}

			// The zoom box is found by its Tag, which AddZoomBox sets to this same text.
			zoomBox = commandBar.FindControl(Type.Missing, Type.Missing, CommandBarName + ".ZoomBox", Type.Missing, Type.Missing)
				as CommandBarComboBox;
			if (zoomBox == null)
				zoomBox = AddZoomBox(commandBar);
			// This shows a level sent through UpdateZoomLevel before initialisation, or an empty
			// text.
			zoomBox.Text = zoomLevel;
			zoomBox.Change += new _CommandBarComboBoxEvents_ChangeEventHandler(ZoomBoxChange);
		}

		/// <summary>
		/// Shows the command bar.
		/// </summary>
		public static void ShowCommandBar()
		{
			if (commandBar != null)
				commandBar.Visible = true;
		}

		/// <summary>
		/// Hides the command bar.
		/// </summary>
		public static void HideCommandBar()
		{
			try
			{
				if (commandBar != null)
					commandBar.Visible = false;
			}
			catch (COMException)
			{
				// The bar is gone already.
			}
		}

		/// <summary>
		/// Shows the pop-up menu at a point on the screen.
		/// </summary>
		public static void ShowPopUp(int x, int y)
		{
			try
			{
				if (popUp != null)
					popUp.ShowPopup(x, y);
			}
			catch (COMException)
			{
				// The menu is gone; nothing to show.
			}
		}

		/// <summary>
		/// Shows the zoom level, e.g. "100.00%", in the zoom box.
		/// </summary>
		public static void UpdateZoomLevel(string text)
		{
			// The level is kept even without a box, so Initialize and ZoomBoxChange can show it
			// later.
			zoomLevel = text;
			try
			{
				if (zoomBox != null)
					zoomBox.Text = text;
			}
			catch (COMException)
			{
				// The zoom box is gone.
			}
		}

		/// <summary>
		/// Gets the caption of the button of a command.
		/// </summary>
		internal static string ButtonText(ControlID controlID)
		{
			switch (controlID)
			{
				case ControlID.RootMode:
					return "Drawing Mode";
				case ControlID.AddNewPoints:
					return "Add Points";
				case ControlID.SnapPointsToGrid:
					return "Snap Points to Grid";
				case ControlID.CreateGroup:
					return "Group";
				case ControlID.UnGroup:
					return "Ungroup";
				case ControlID.ZoomIn:
					return "Zoom In";
				case ControlID.ZoomOut:
					return "Zoom Out";
				// ZoomBox and any value without a case of its own get "Zoom".
				default:
					return "Zoom";
			}
		}

		/// <summary>
		/// Finds the Visual Studio command of a control; null when the add-in has not added it.
		/// </summary>
		internal static Command FindCommand(DTE dte, ControlID controlID)
		{
			try
			{
				// Commands.Item throws ArgumentException for an unknown name, and that is returned
				// as null.
				return dte.Commands.Item(Connect.CommandName(controlID), -1);
			}
			catch (ArgumentException)
			{
				return null;
			}
		}

		private static CommandBar FindBar(CommandBars bars, string name)
		{
			foreach (CommandBar bar in bars)
			{
				if (bar.Name == name)
					return bar;
			}
			return null;
		}

		private static void AddCommandControls(CommandBar bar, ControlID[] controlIDs)
		{
			foreach (ControlID controlID in controlIDs)
			{
				// Commands that do not exist are skipped, so a bar may get fewer buttons than
				// listed.
				Command command = FindCommand(dte, controlID);
				if (command == null)
					continue;

				// Position Count + 1 appends the button, so the buttons keep the array's order.
				CommandBarButton button = command.AddControl(bar, bar.Controls.Count + 1) as CommandBarButton;
				if (button != null)
					button.Style = MsoButtonStyle.msoButtonCaption;
			}
		}

		private static CommandBarComboBox AddZoomBox(CommandBar bar)
		{
			CommandBarComboBox box = (CommandBarComboBox)bar.Controls.Add(
				MsoControlType.msoControlComboBox, Type.Missing, Type.Missing, Type.Missing, true);
			box.Caption = ButtonText(ControlID.ZoomBox);
			box.TooltipText = ButtonText(ControlID.ZoomBox);
			box.Tag = CommandBarName + ".ZoomBox";
			box.Width = 120;
			foreach (string entry in zoomEntries)
				box.AddItem(entry, Type.Missing);
			return box;
		}

		// A zoom level typed or picked in the zoom box: execute it, then show the
		// zoom level that resulted (a command or bad text does not stay in the box).
		private static void ZoomBoxChange(CommandBarComboBox box)
		{
			Connect.OnExecuteCommand(Connect.GetCommand(ControlID.ZoomBox), box.Text);
			// The typed text is replaced with the level the handler left. If the handler changed
			// nothing, the previous level comes back.
			box.Text = zoomLevel;
		}
	}
}

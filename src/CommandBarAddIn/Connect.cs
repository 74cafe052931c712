using System;
using System.Collections.Generic;

using EnvDTE;
using Extensibility;

namespace TorraNor.Drawing.CommandBarAddIn
{
	/// <summary>
	/// The Visual Studio add-in object of the drawing designer. Visual Studio asks it
	/// for the status of the add-in's commands and has it execute them; it passes both
	/// on through the static <see cref="CommandStatus"/> and <see cref="ExecuteCommand"/>
	/// events, which the designer handles.
	/// </summary>
	public class Connect : IDTExtensibility2, IDTCommandTarget
	{
		/// <summary>
		/// The add-in's prog-id; the full name of a command is this, a dot and the
		/// name of its <see cref="ControlID"/>.
		/// </summary>
		public const string ProgID = "TorraNor.Drawing.CommandBarAddIn.Connect";

		/// <summary>
		/// Raised when the status of a command is wanted.
		/// </summary>
		public static event CommandStatusHandler CommandStatus;

		/// <summary>
		/// Raised when a command is executed.
		/// </summary>
		public static event ExecuteCommandHandler ExecuteCommand;

		/// <summary>
		/// There is one CustomCommand per ControlID, created on first request while the dictionary
		/// is locked. Everyone shares the same Checked state.
		/// </summary>
		private static readonly Dictionary<ControlID, CustomCommand> commands =
			new Dictionary<ControlID, CustomCommand>();

		/// <summary>
		/// Gets the full Visual Studio name of a command.
		/// </summary>
		internal static string CommandName(ControlID controlID)
		{
			// For example, ZoomIn gives "TorraNor.Drawing.CommandBarAddIn.Connect.ZoomIn".
			return ProgID + "." + controlID.ToString();
		}

		/// <summary>
		/// Gets the one command object kept for a control, so that its checked
		/// state lasts from one status request to the next.
		/// </summary>
		internal static CustomCommand GetCommand(ControlID controlID)
		{
			lock (commands)
			{
				CustomCommand command;
				if (!commands.TryGetValue(controlID, out command))
				{
					command = new CustomCommand(controlID);
					commands.Add(controlID, command);
				}
				return command;
			}
		}

		/// <summary>
		/// Finds the command with a full Visual Studio name; null when the name is not one of ours.
		/// </summary>
		internal static CustomCommand FindCommand(string commandName)
		{
			// The prefix is compared ordinally and includes the dot, so a name that only starts
			// with the prog-id text is rejected.
			if (commandName == null || !commandName.StartsWith(ProgID + ".", StringComparison.Ordinal))
				return null;

			// The rest must equal an enum name exactly and case-sensitively; anything else gives
			// null.
			string name = commandName.Substring(ProgID.Length + 1);
			foreach (ControlID controlID in Enum.GetValues(typeof(ControlID)))
			{
				if (controlID.ToString() == name)
					return GetCommand(controlID);
			}
			return null;
		}

		/// <summary>
		/// Asks the handlers of <see cref="CommandStatus"/> for the status of a command.
		/// A command nobody enables stays disabled.
		/// </summary>
		internal static void OnCommandStatus(CustomCommand command)
		{
			// Enabled is reset before every request so an earlier answer does not carry over.
			// Checked is not reset and keeps its last value.
			command.Enabled = false;
			// Copying the delegate first means a handler removed in the meantime cannot cause a
			// call on null.
			CommandStatusHandler handler = CommandStatus;
			if (handler != null)
				handler(command);
		}

		/// <summary>
		/// Has the handlers of <see cref="ExecuteCommand"/> execute a command.
		/// </summary>
		internal static void OnExecuteCommand(CustomCommand command, string parameter)
		{
			ExecuteCommandHandler handler = ExecuteCommand;
			if (handler != null)
				handler(command, parameter);
		}

		#region IDTExtensibility2

		/// <summary>
		/// Called when Visual Studio loads the add-in: adds the commands and the command bar.
		/// </summary>
		public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
		{
			DTE dte = application as DTE;
			if (dte == null)
				return;

			AddIn addIn = addInInst as AddIn;
			if (addIn != null)
				AddCommands(dte, addIn);

			CommandBarUtility.Initialize(dte);
		}

		/// <summary>
		/// Called when Visual Studio unloads the add-in: hides the command bar.
		/// </summary>
		public void OnDisconnection(ext_DisconnectMode removeMode, ref Array custom)
		{
			CommandBarUtility.HideCommandBar();
		}

		/// <summary>
		/// Nothing to do when the set of add-ins changes.
		/// </summary>
		public void OnAddInsUpdate(ref Array custom)
		{
		}

		/// <summary>
		/// Nothing to do when Visual Studio has started.
		/// </summary>
		public void OnStartupComplete(ref Array custom)
		{
		}

		/// <summary>
		/// Nothing to do when Visual Studio shuts down.
		/// </summary>
		public void OnBeginShutdown(ref Array custom)
		{
		}

		private static void AddCommands(DTE dte, AddIn addIn)
		{
			object[] contextGuids = new object[0];
			foreach (ControlID controlID in Enum.GetValues(typeof(ControlID)))
			{
				// Commands that already exist are skipped, so each one is added only once.
				if (CommandBarUtility.FindCommand(dte, controlID) != null)
					continue;

				dte.Commands.AddNamedCommand(addIn, controlID.ToString(),
					CommandBarUtility.ButtonText(controlID), CommandBarUtility.ButtonText(controlID),
					true, 0, ref contextGuids,
					(int)(vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled));
			}
		}
		#endregion

		#region IDTCommandTarget

		/// <summary>
		/// Gives Visual Studio the status of one of the add-in's commands.
		/// </summary>
		public void QueryStatus(string cmdName, vsCommandStatusTextWanted neededText, ref vsCommandStatus status, ref object commandText)
		{
			// Only plain status requests are answered. Requests for name or description text leave
			// status unchanged.
			if (neededText != vsCommandStatusTextWanted.vsCommandStatusTextWantedNone)
				return;

			CustomCommand command = FindCommand(cmdName);
			if (command == null)
				return;

			OnCommandStatus(command);

			// Supported is always reported. Enabled and Latched come from what the handlers set.
			status = vsCommandStatus.vsCommandStatusSupported;
			if (command.Enabled)
				status |= vsCommandStatus.vsCommandStatusEnabled;
			if (command.Checked)
				status |= vsCommandStatus.vsCommandStatusLatched;
		}

		/// <summary>
		/// Executes one of the add-in's commands. The text given with the command
		/// (<paramref name="varIn"/>) is passed on as the parameter; the zoom box given
		/// no text answers the current zoom level in <paramref name="varOut"/>.
		/// </summary>
		public void Exec(string cmdName, vsCommandExecOption executeOption, ref object varIn, ref object varOut, ref bool handled)
		{
			handled = false;
			// Only the default execution is handled. Any other option leaves handled false.
			if (executeOption != vsCommandExecOption.vsCommandExecOptionDoDefault)
				return;

			CustomCommand command = FindCommand(cmdName);
			if (command == null)
				return;

			// The zoom box with no input is a query. It answers the current level and raises no
			// ExecuteCommand.
			if (command.ControlID == ControlID.ZoomBox && varIn == null)
			{
				varOut = CommandBarUtility.ZoomLevel;
				handled = true;
				return;
			}

			// No input is passed on as a null parameter.
			OnExecuteCommand(command, varIn == null ? null : varIn.ToString());
			handled = true;
		}
		#endregion
	}
}

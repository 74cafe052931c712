/*
 * Routes command-bar add-in requests to the active root designer. The static constructor
 * subscribes to Connect's status and execute events. Initialize, on its first call only, stores
 * the designer event service, sets up the command bars and watches for active-designer changes.
 * Each later request looks up the current designer through CurrentDesigner and forwards the
 * request to it.
 */
using System;
using System.ComponentModel.Design;

using TorraNor.Drawing.CommandBarAddIn;

namespace TorraNor.Drawing.Design
{
	internal class AddInHook
	{
		static AddInHook()
		{
			Connect.CommandStatus += new CommandStatusHandler(CommandStatus);
			Connect.ExecuteCommand += new ExecuteCommandHandler(ExecuteCommand);
		}

		public static void Initialize(RootDesigner designer)
		{
			if (eventService == null)
			{
				eventService = designer.DesignerEventService;

				// A command-bar setup failure is only traced, so the event subscription below
				// still happens.
				try
				{
					CommandBarUtility.Initialize(designer.DTE);
				}
				catch (Exception ex)
				{
					RootDesigner.TraceException(ex);
				}

				eventService.ActiveDesignerChanged += new ActiveDesignerEventHandler(ActiveDesignerChanged);
			}
		}

		private static IDesignerEventService eventService = null;

		static RootDesigner CurrentDesigner
		{
			get
			{
				IDesignerHost host = eventService.ActiveDesigner;
				if (host == null)
					return null;

				System.ComponentModel.IComponent rootComponent = host.RootComponent;
				if (rootComponent == null)
					return null;

				return host.GetDesigner(rootComponent) as RootDesigner;
			}
		}

		private static void CommandStatus(CustomCommand command)
		{
			RootDesigner current = CurrentDesigner;
			// With no active root designer, commands are shown disabled.
			if (current == null)
				command.Enabled = false;
			else
				current.CommandStatus(command);
		}

		private static void ExecuteCommand(CustomCommand command, string parameter)
		{
			RootDesigner current = CurrentDesigner;
			// If no root designer is active, execution is silently ignored.
			if (current != null)
				current.ExecuteCommand(command, parameter);
		}

		private static void ActiveDesignerChanged(object sender, ActiveDesignerEventArgs e)
		{
			if (e.NewDesigner == null || e.NewDesigner.Loading)
				return; // undo/redo

			RootDesigner current = CurrentDesigner;
			if (current == null)
				return;

			current.UpdateComboStatus();
		}
	}
}

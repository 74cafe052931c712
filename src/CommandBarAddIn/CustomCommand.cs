namespace TorraNor.Drawing.CommandBarAddIn
{
	/// <summary>
	/// A command of the drawing designer's command bar, as handed to the designer
	/// to update its status or to execute it.
	/// </summary>
	public class CustomCommand
	{
		/// <summary>
		/// Creates a command for a control of the command bar.
		/// </summary>
		public CustomCommand(ControlID controlID)
		{
			this.controlID = controlID;
		}

		/// <summary>
		/// Gets which command this is.
		/// </summary>
		public ControlID ControlID
		{
			get { return controlID; }
		}

		/// <summary>
		/// Gets or sets whether the command can be executed.
		/// </summary>
		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}

		/// <summary>
		/// Gets or sets whether the command is shown pressed (latched).
		/// </summary>
		public bool Checked
		{
			get { return isChecked; }
			set { isChecked = value; }
		}

		/// <summary>
		/// Enabled and Checked start false. OnCommandStatus resets Enabled before each request but
		/// leaves Checked, so the latched state carries over.
		/// </summary>
		private readonly ControlID controlID;
		private bool enabled;
		private bool isChecked;
	}
}

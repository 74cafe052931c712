namespace TorraNor.Drawing.CommandBarAddIn
{
	/// <summary>
	/// Handles a request for the status of a command: sets its
	/// <see cref="CustomCommand.Enabled"/> and <see cref="CustomCommand.Checked"/>.
	/// </summary>
	public delegate void CommandStatusHandler(CustomCommand command);
}

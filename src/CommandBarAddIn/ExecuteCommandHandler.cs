namespace TorraNor.Drawing.CommandBarAddIn
{
	/// <summary>
	/// Handles the execution of a command. <paramref name="parameter"/> is the text
	/// given with the command (the zoom box's text), or null.
	/// </summary>
	public delegate void ExecuteCommandHandler(CustomCommand command, string parameter);
}

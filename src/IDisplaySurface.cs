using System.Windows.Forms;

namespace TorraNor.Drawing
{
	public interface IDisplaySurface
	{

		// Summary:
		//     Gets or sets the value that determines the current picture that is displayed
		//     on the design surface.
		//
		// Returns:
		//     The current picture in a tree structure of picture objects.
		Picture Picture { get; set; }
		/// <summary>
		/// Handlers receive the standard Windows Forms MouseEventArgs for each mouse move.
		/// </summary>
		event MouseEventHandler IdleMouseMove;
	}
}

using System;
namespace TorraNor.Drawing.Design
{
	// Summary:
	//     Specifies the operation performed on the control, used by the Control designer
	//     to determine what what cursor type to display as the user moves the mouse.
	[Flags]
	internal enum DesignerOperations : byte
	{
		// Summary:
		//     No operations performed.
		None = 0,
		// Summary:
		//     The control was moved.
		Move = 1 << 0,
		// Summary:
		//     The horizontal size of the control was changed.
		HorizontalSize = 1 << 1,
		// Summary:
		//     The vertical size of the control was changed.
		VerticalSize = 1 << 2,
		Rotate = 1 << 3,
		Shear = 1 << 4,
		/// <summary>
		/// All is 31, every flag from Move to Shear combined; a new flag needs a larger shift to be
		/// included.
		/// </summary>
		All = (1 << 5) - 1,
	}
}

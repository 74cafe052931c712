/*
 * Callback shape: int code plus two pointer-sized values, returning an int.
 */
using System;
namespace TorraNor.Drawing.Styles.Design.ColorEditing
{
	internal delegate System.Int32 HookProc(System.Int32 nCode, System.IntPtr wParam, System.IntPtr lParam);
}

/*
 * Internal event delegate pairing a sender object with DrawSampleEventArgs.
 */
using System;
namespace TorraNor.Drawing.Styles.Design
{
	internal delegate void DrawSampleEventHandler(System.Object sender, DrawSampleEventArgs e);
}

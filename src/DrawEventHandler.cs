/*
 * Event delegate of the usual sender-and-arguments shape, carrying DrawEventArgs.
 */
using System;

namespace TorraNor.Drawing
{
    public delegate void DrawEventHandler(System.Object sender, DrawEventArgs e);
}

/*
 * Delegate that receives one MenuCommand and returns nothing.
 */
using System.ComponentModel.Design;

namespace TorraNor.Drawing.Design
{
    public delegate void StatusHandler(MenuCommand cmd);
}

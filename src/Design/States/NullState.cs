using System.Windows.Forms;
using TorraNor.Drawing.CommandBarAddIn;

namespace TorraNor.Drawing.Design.States
{
    /// <summary>
    /// Used when a Picture has not been selected
    /// </summary>
    internal class NullState : State
	{
		public NullState(RootDesigner designer) : base(designer)
		{
		}
	}
}

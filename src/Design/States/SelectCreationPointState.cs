/*
 * Waits, with a crosshair cursor and the root selected, for a left click that starts creating the
 * selected toolbox item: multi-point items go to SelectInitialSegment and all others to
 * SizeNewObject. A click with no ElementToolboxItem selected aborts.
 */
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel.Design;
using TorraNor.Drawing.CommandBarAddIn;

namespace TorraNor.Drawing.Design.States
{
	/*
	 * A state to wait for the user select an object in the toolbox
	 */
	internal class SelectCreationPointState : CreateState
	{
		public SelectCreationPointState(RootDesigner designer)
			: base(designer)
		{
		}

		protected override void Enter()
		{
			d.SelectRoot();
			d.View.Cursor = Cursors.Cross;

			d.DesignerHost.Activate();
			d.View.Focus();
		}

		public override void MouseDownLeft(Point point)
		{
			d.MouseBegin = point;
			ElementToolboxItem item = d.ToolboxService.GetSelectedToolboxItem()
				as ElementToolboxItem;

			if (item == null)
			{
				Abort();
				return;
			}

			if (item.MultiPoint)
			{
				ChangeState(State.SelectInitialSegment);
			}
			else
				ChangeState(State.SizeNewObject);
		}

		protected override void Abort()
		{
			// Marks the toolbox item as used and returns to the selection state only if that
			// leaves no item selected; otherwise the state stays active.
			d.ToolboxService.SelectedToolboxItemUsed();

			if (d.ToolboxService.GetSelectedToolboxItem() == null)
				ChangeState(State.ObjectsSelected);
		}
	}
}

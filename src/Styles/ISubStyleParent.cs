/*
 * Owner contract with two calls, each taking a SubStyle, one with a ChangeType.
 */
using System.Windows.Forms.Layout;

namespace TorraNor.Drawing.Styles
{
    public interface ISubStyleParent
    {
		void ChildChanged(SubStyle child, ChangeType type);
		/// <summary>
		/// Second callback taking only the SubStyle, with no change type.
		/// </summary>
		void ReleaseChild(SubStyle child);
    }
}

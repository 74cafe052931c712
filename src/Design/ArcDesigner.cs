/*
 * Designer for arc elements; it adds no members to ArcPieBaseDesigner.
 */
using System.ComponentModel.Design;

using TorraNor.Drawing;

namespace TorraNor.Drawing.Design
{
	public class ArcDesigner : ArcPieBaseDesigner
	{
	}
}

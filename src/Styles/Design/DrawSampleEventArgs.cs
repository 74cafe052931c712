/*
 * Repackages a list item's draw arguments so that a sample can be painted on another Graphics and
 * rectangle, along with the item being drawn.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace TorraNor.Drawing.Styles.Design {
	internal class DrawSampleEventArgs : DrawItemEventArgs {
		private object item;

		/// <summary>
		/// Font, index, state and colors are taken from the original event; only the surface and
		/// the bounds are replaced.
		/// </summary>
		public DrawSampleEventArgs(DrawItemEventArgs e,
			Graphics graphics, object item, Rectangle bounds)
			: base(graphics, e.Font, bounds, e.Index, e.State, e.ForeColor, e.BackColor) {
			this.item = item;
		}

		public object Item {
			get {
				return item;
			}
		}
	}
}

using System.Drawing;

namespace TorraNor.Drawing.Design
{
	/// <summary>
	/// <para>Represents a <see cref="Canvas"/> used as the base of a designer view that keeps track of a lasso
	/// rectangle during a selection operation.</para>
	/// </summary>
	public abstract class RootDesignerViewBase : Canvas
	{
		private Rectangle lasso;
		public RootDesignerViewBase()
		{
			this.lasso = Rectangle.Empty;
		}
		internal Rectangle SetLassoPoints(Point p1, Point p2, out bool changed)
		{
			Rectangle r = CoordMath.CreateRectangle(p1, p2);
			// An equal rectangle reports no change; the rectangle is returned either way.
			if (r == lasso)
			{
				changed = false;
			}
			else
			{
				changed = true;
				lasso = r;
			}
			return r;
		}
		internal bool Lassoing
		{
			// Rectangle.IsEmpty needs location and size all zero, so a zero-size lasso off the
			// origin still counts.
			get { return ! this.lasso.IsEmpty; }
		}
		/// <summary>
		/// <para>Returns the rectangle representing the bounds of this <see cref="RootDesignerViewBase"/>'s lasso.</para>
		/// </summary>
		/// <value>See description.</value>
		internal Rectangle LassoRectangle
		{
			get { return this.lasso; }
		}
		internal virtual void ClearLasso()
		{
			this.lasso = Rectangle.Empty;
		}
	}
}

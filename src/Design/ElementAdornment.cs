/*
 * Base for adornments tied to one element. It stores that element and reports no hit unless a
 * subclass overrides GetHitTest.
 */
using System.Drawing;

namespace TorraNor.Drawing.Design
{
	internal abstract class ElementAdornment : Adornment
	{
		protected Element element;

		protected ElementAdornment(Element element)
		{
			this.element = element;
		}

		public Element Element
		{
			get
			{
				return this.element;
			}
		}

		public virtual HitResult GetHitTest(Point p)
		{
			return HitResult.None;
		}
	}
}

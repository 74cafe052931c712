using System;
using System.Drawing;
using System.Windows.Forms;

using TorraNor.Drawing;

namespace TorraNor.Drawing.Design
{
	/// <summary>
	/// General selection rectangle for all visible elements.
	/// </summary>
	internal class EnclosedAdornment : RectangularAdornment
	{
		public static Color PrimaryColor = Color.FromArgb(128, 89, 143, 255);
		public static Color SecondaryColor = Color.FromArgb(128, 153, 153, 204);

		private const int primaryWidth = 4;
		private const int secondaryWidth = 2;

		private static Pen primaryFramePen = new Pen(PrimaryColor, primaryWidth);
		private static Pen secondaryFramePen = new Pen(SecondaryColor, secondaryWidth);

		private bool primary;

		public EnclosedAdornment(Element element, bool primary)
			: base(element, element.PixelBounds)
		{
			// Places the frame two pixels outside the element's pixel bounds.
			dcBounds.Inflate(2, 2);
			this.primary = primary;
		}

		/// <summary>
		/// Adds half the pen width, because the pen straddles dcBounds: width 4 reaches 2 pixels
		/// out, width 2 reaches 1.
		/// </summary>
		public override Rectangle PixelBounds
		{
			get
			{
				int inflation = Inflation;
				Rectangle r = dcBounds;
				r.Inflate(inflation, inflation);
				return r;
			}
		}

		private int Inflation
		{
			get
			{
				// needs to be big enough to show focus shape when element
				// has empty fill and no border
				return primary ? 2 : 1;
			}
		}

		public override void Draw(Graphics graphics)
		{
			if (primary)
				graphics.DrawRectangle(primaryFramePen, dcBounds);
			else
				graphics.DrawRectangle(secondaryFramePen, dcBounds);
		}

		/// <summary>
		/// Only a band around the frame line hits. For the primary frame, that band is 2 pixels on
		/// each side of dcBounds' edge; the interior does not hit.
		/// </summary>
		public override HitResult GetHitTest(Point p)
		{
			int inflation = Inflation;
			Rectangle r = dcBounds;
			
			r.Inflate(inflation, inflation); // increase tolerance
			if (!r.Contains(p))
				return HitResult.None;

			r = dcBounds;
			r.Inflate(-inflation, -inflation); // decrease tolerance inside the frame
			if (r.Contains(p))
				return HitResult.None;

			return HitResult.SelectionFrame;
		}
	}
}

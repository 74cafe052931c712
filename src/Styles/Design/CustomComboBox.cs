using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace TorraNor.Drawing.Styles.Design
{
	/// <summary>
	/// An owner-drawn ComboBox that shows a sample box in front of the text of each item.
	/// The samples are painted by the handlers of the DrawSample event; when nobody
	/// handles it, only the text is drawn. The "(not set)" item gets no sample.
	/// </summary>
	internal class CustomComboBox : System.Windows.Forms.ComboBox
	{
		private bool sampleBorder;
		private bool sampleNoHighlight;
		private int samplePad;

		/// <summary>
		/// Raised to paint the sample of an item.
		/// </summary>
		[Category("Appearance")]
		public event DrawSampleEventHandler DrawSample;

		public CustomComboBox()
		{
			this.sampleBorder = true;
			this.sampleNoHighlight = false;
			this.samplePad = 2;
			this.DrawMode = DrawMode.OwnerDrawFixed;
		}

		/// <summary>
		/// Draw a border around each sample.
		/// </summary>
		[DefaultValue(true)]
		[Category("Appearance")]
		[Description("Draw a border around each sample.")]
		public bool SampleBorder
		{
			get { return sampleBorder; }
			set
			{
				sampleBorder = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Keep the sample on the normal background when the item is highlighted;
		/// only the text is highlighted.
		/// </summary>
		[DefaultValue(false)]
		[Category("Appearance")]
		[Description("Do not highlight the sample of the selected item.")]
		public bool SampleNoHighlight
		{
			get { return sampleNoHighlight; }
			set
			{
				sampleNoHighlight = value;
				Invalidate();
			}
		}

		/// <summary>
		/// The space, in pixels, between the item bounds and the sample.
		/// </summary>
		[DefaultValue(2)]
		[Category("Appearance")]
		[Description("The space in pixels around each sample.")]
		public int SamplePad
		{
			get { return samplePad; }
			set
			{
				if (value < 0)
					value = 0;
				samplePad = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Raises the DrawSample event.
		/// </summary>
		protected virtual void OnDrawSample(DrawSampleEventArgs e)
		{
			if (DrawSample != null)
				DrawSample(this, e);
		}

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			e.DrawBackground();
			if (e.Index < 0 || e.Index >= Items.Count)
			{
				base.OnDrawItem(e);
				return;
			}

			object item = Items[e.Index];
			Rectangle bounds = e.Bounds;
			Rectangle textBounds = bounds;

			if (DrawSample != null)
			{
				int sampleWidth = Math.Min(bounds.Height * 4, bounds.Width / 2);
				Rectangle sampleArea = new Rectangle(bounds.X, bounds.Y, sampleWidth, bounds.Height);
				textBounds = Rectangle.FromLTRB(sampleArea.Right, bounds.Top, bounds.Right, bounds.Bottom);
				if (!IsNotSetItem(item))
					DrawSampleBox(e, item, sampleArea);
			}

			Color textColor = e.ForeColor;
			if ((e.State & DrawItemState.Disabled) != 0)
				textColor = SystemColors.GrayText;
			TextRenderer.DrawText(e.Graphics, GetItemText(item), e.Font, textBounds, textColor,
				TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine |
				TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);

			e.DrawFocusRectangle();
			base.OnDrawItem(e);
		}

		private void DrawSampleBox(DrawItemEventArgs e, object item, Rectangle sampleArea)
		{
			DrawItemEventArgs source = e;
			if (sampleNoHighlight && (e.State & DrawItemState.Selected) != 0)
			{
				source = new DrawItemEventArgs(e.Graphics, e.Font, e.Bounds, e.Index,
					e.State & ~DrawItemState.Selected, ForeColor, BackColor);
				using (Brush background = new SolidBrush(BackColor))
				{
					e.Graphics.FillRectangle(background, sampleArea);
				}
			}

			Rectangle sampleBounds = Rectangle.Inflate(sampleArea, -samplePad, -samplePad);
			if (sampleBounds.Width <= 0 || sampleBounds.Height <= 0)
				return;

			GraphicsState state = e.Graphics.Save();
			try
			{
				e.Graphics.SetClip(sampleBounds);
				OnDrawSample(new DrawSampleEventArgs(source, e.Graphics, item, sampleBounds));
			}
			finally
			{
				e.Graphics.Restore(state);
			}

			if (sampleBorder)
			{
				using (Pen pen = new Pen(source.ForeColor))
				{
					e.Graphics.DrawRectangle(pen, sampleBounds.X, sampleBounds.Y,
						sampleBounds.Width - 1, sampleBounds.Height - 1);
				}
			}
		}

		private static bool IsNotSetItem(object item)
		{
			string s = item as string;
			return s != null && s == TorraNor.Drawing.Design.Strings.DefaultString;
		}
	}
}

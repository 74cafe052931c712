/*
 * Draws a horizontal bar with a pointer triangle below it, and lets the mouse and keyboard set a 0
 * to 1 position that raises ValueChanged. OnResize computes the bar, arrow and margin geometry in
 * pixels. Painting, hit testing, invalidation and MouseToValue all read that geometry. The Value
 * setter clamps the input, invalidates the old and new arrow areas and then raises the event.
 * Mouse handlers keep a drag flag and a hover flag, and the hover flag picks the outline colour.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.ComponentModel;

namespace TorraNor.Drawing.Styles.Design
{
	[DefaultEvent("ValueChanged")]
	class Slider : System.Windows.Forms.Control	
	{
		/// <summary>
		/// Number of steps per unit used for rounding, which gives a granularity of 0.001.
		/// </summary>
		const float resolution = 1000;
	
		/// <summary>
		/// Scales, adds one half and truncates. For example, 0.12345 becomes 123.95, then 123, then
		/// 0.123.
		/// </summary>
		static float Quantize(float f)
		{
			return (int)(f * resolution + 0.5f)/resolution;
		}

		public Slider()
		{
			// Double-buffered user painting with a repaint on every resize, so OnPaint draws the
			// whole control.
			SetStyle(ControlStyles.ResizeRedraw | ControlStyles.UserPaint | 
				ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
		}

		#region Public Properties

		[	DefaultValue(0.0f), 
			Category("Behavior"),
			Description("A value from 0 to 1 that represents the position of the arrow.")
		]
		public float Value
		{
			set
			{
				// The input is clamped to 0..1 first. It is then compared with the stored raw
				// value, so a set that changes nothing raises no event and no repaint.
				if (value > 1)
				{
					value = 1;
				}
				if (value < 0)
				{
					value = 0;
				}
				if (sliderValue == value)
				{
					return;
				}
				// The old arrow area is invalidated before the store and the new area after it, so
				// both positions repaint.
				InvalidateArrow();
				sliderValue=value;
				InvalidateArrow();
				OnValueChanged(EventArgs.Empty);
			}
			get
			{
				// Callers get the rounded value, but the arrow is drawn from the raw stored value.
				return Quantize(sliderValue);
			}                        
		}

		[	Browsable(false),
			DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
		]
		public LinearGradientBrushStyle BrushStyle
		{
			get
			{
				return style;
			}
			set
			{
				// Forces relative unit-square bounds before DrawSliderElements passes the bar
				// rectangle to ToBrush.
				style = value;
				style.BoundsType = BrushBoundsType.Relative;
				style.Bounds = new RectangleF(0,0,1,1);
			}
		}
		#endregion

		#region Private Properties

		bool HotTracking
		{
			get
			{
				return hotTracking;
			}
			set
			{
				// Repaints only on a real change, because every mouse move sets this property.
				if (hotTracking!=value)
				{
					hotTracking=value;
					Invalidate();
				}
			}
		}
		#endregion

		#region Drawing Code

		void DrawSliderElements(Graphics g)
		{
			Color hotColor;
			Rectangle rectangle = new Rectangle(rectangleX, rectangleY,rectangleWidth,rectangleHeight);
			if (Enabled)
			{
				// White goes down first so the default gradient, which starts at Transparent,
				// shows white beneath it.
				g.FillRectangle(Brushes.White, rectangle);
				g.CompositingQuality = CompositingQuality.GammaCorrected;
				if (style==null)
				{
					using (LinearGradientBrush brush = new LinearGradientBrush
						      (rectangle,Color.Transparent, Color.Black, LinearGradientMode.Horizontal))
					{
						g.FillRectangle(brush,rectangle);
					}					
				}
				else
				{
					using (Brush brush = style.ToBrush(rectangle))
					{
						g.FillRectangle(brush,rectangle);
					}
				}
				if (HotTracking)
				{
					hotColor = SystemColors.HotTrack;
				}
				else
				{
					hotColor = ForeColor;
				}
			}
			else
			{
				hotColor = SystemColors.GrayText;
				using (Brush brush = new SolidBrush(hotColor))
				{
					g.FillRectangle(brush, rectangle);
				}
			}
			using (Pen pen = new Pen(hotColor))
			{
				// One pixel is taken off each dimension because DrawRectangle's outline extends
				// one pixel past the given size.
				g.DrawRectangle(pen, rectangleX, rectangleY, rectangleWidth-1, rectangleHeight-1);
				DrawSliderArrow(g, pen, hotColor);
				float yb= rectangleY+rectangleHeight;

				// Five ticks, each space pixels long, hang below the bar at quarter steps. For
				// example, a width of 101 gives a step of 25 and ticks at offsets 0, 25, 50, 75
				// and 100.
				if (rectangleWidth >= 4)
				{
					float step = (rectangleWidth-1)/4.0f;
					for (int c=0; c<5; c++)
					{
						float x = rectangleX+c*step;
						g.DrawLine(pen,x,yb,x,yb+space);
					}
				}
			}
		}

		void DrawSliderArrow(Graphics g, Pen pen, Color color)
		{
			// The apex x is space + arrowBase/2 + arrowX, which equals rectangleX + arrowX, so the
			// tip points at the value's spot on the bar.
			int arrowX = (int)(rectangleWidth*sliderValue);
			PointF[] points =  
			{
				new PointF(space+arrowX, Height -space),
				new PointF(space + arrowBase/2+arrowX, Height -space-arrowHeight),
				new PointF(space + arrowBase+arrowX, Height -space)
			};
			// The previous smoothing mode is restored so the ticks drawn afterwards are not
			// anti-aliased.
			SmoothingMode oldMode = g.SmoothingMode;
			g.SmoothingMode = SmoothingMode.AntiAlias;

			Brush brush = new SolidBrush(color);
			g.FillPolygon(brush,points);
			g.DrawPolygon(pen,points);
			g.SmoothingMode = oldMode;
			brush.Dispose();
		}

		#endregion

		private void InvalidateArrow()
		{
			// Matches the geometry in DrawSliderArrow, with one extra pixel in each direction to
			// cover the outline.
			int arrowX = (int)(rectangleWidth*sliderValue);
			int x = space+arrowX;
			int y = Height -space-arrowHeight;
			Invalidate(new Rectangle(x, y, arrowBase+1, arrowHeight+1));
		}
		#region Events/Overrides

		[Category("Action"), 
		Description("Occurs when the Value property changes.")]
		public event EventHandler ValueChanged;

		protected override void OnPaint(PaintEventArgs e)
		{
			// Before the first resize the geometry fields are still zero, so nothing is drawn.
			if (rectangleWidth<2 || rectangleHeight<2)
			{
				return;
			}
			DrawSliderElements(e.Graphics);
			base.OnPaint(e);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
			// The bar and the arrow each take 30% of the height, and the rest, less one pixel, is
			// split into four margins. For example, Height 40 gives 12 and 12, extra 15, space 3
			// and rectangleX 9.
			rectangleHeight = (int)(this.Height*0.3);
			arrowHeight = (int)(Height*0.3);
			arrowBase = this.arrowHeight;
			int extraHeight = Height-1-rectangleHeight-arrowHeight;
			// Returns with only the heights and the arrow base updated. Space, bar width and bar
			// position keep their earlier values.
			if (extraHeight < 4)
			{
				return;
			}
			space = extraHeight/4;
			// Leaves half an arrow plus one margin free on each side, so the arrow fits inside the
			// control at Value 0 and at Value 1.
			rectangleWidth = Width-1-arrowBase-(space*2);
			rectangleX = space + arrowBase/2;
			rectangleY = space;
		}

		protected override void OnMouseDown(MouseEventArgs mev)
		{
			base.OnMouseDown(mev);
			// The control takes focus on any press, so the arrow keys work afterwards.
			if (mev.Button == MouseButtons.Left && HitTest(mev))
			{
				SetMouseTracking(true, mev);
				MouseToValue(mev.X);
			}
			Focus();
		}

		bool HitTest(MouseEventArgs mev)
		{
			// OnMouseLeave passes null here, which clears the hover highlight.
			if (mev == null)
			{
				return false;
			}
			// The hit area is the whole control inset by space on every side.
			int width = Width - (space*2);
			int height = Height - (space*2);
			Rectangle rectArrow = new Rectangle(space,space,width,height);
			return rectArrow.Contains(mev.X,mev.Y);
		}

		void SetMouseTracking(bool value, MouseEventArgs mev)
		{
			mouseTracking = value;
			if (mouseTracking)
			{
				HotTracking=false;
			}
			else
			{
				UpdateHotTracking(mev);
			}
		}

		void UpdateHotTracking(MouseEventArgs mev)
		{
			HotTracking = HitTest(mev);
		}

		protected override void OnMouseMove(MouseEventArgs mev)
		{
			base.OnMouseMove(mev);
			if (mouseTracking)
			{
				MouseToValue(mev.X);
			}
			else
			{
				UpdateHotTracking(mev);
			}
		}

		void MouseToValue(int x)
		{
			// Takes the x offset from the bar's left edge and divides it by the bar width. For
			// example, rectangleX 9, width 200 and x 109 give 0.5. The setter clamps positions
			// past either end.
			Value = (float)(x-rectangleX)/rectangleWidth;
		}

		protected override void OnMouseUp(MouseEventArgs mev)
		{
			base.OnMouseUp(mev);
			if (mev.Button == MouseButtons.Left)
			{
				SetMouseTracking(false, mev);
			}
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			SetMouseTracking(false, null);
		}

		protected override bool IsInputKey(Keys keyData)
		{
			// Modifiers are masked off, and returning true sends these keys to OnKeyDown instead
			// of letting them move focus.
			switch (keyData & Keys.KeyCode)
			{
				case Keys.PageUp:
				case Keys.PageDown:
				case Keys.Left:
				case Keys.Up:
				case Keys.Right:
				case Keys.Down:
					return true;
				default:
					return base.IsInputKey(keyData);
			}
		}

		#endregion

		protected override void OnKeyDown(KeyEventArgs keyEvArgs)
		{
			const float scrollLine =0.01f;
			const float scrollPage =0.25f;
			base.OnKeyDown(keyEvArgs);
			switch (keyEvArgs.KeyCode)
			{
				// Each step is rounded to thousandths and then clamped. For example, 0.995 + 0.01
				// gives 1.005, which is stored as 1.
				case Keys.Left:
				case Keys.Down:
					Value=Quantize(Value-scrollLine);
					break;
				case Keys.Right:
				case Keys.Up:
					Value=Quantize(Value+scrollLine);
					break;
				case Keys.PageDown:
					Value=Quantize(Value-scrollPage);
					break;
				case Keys.PageUp:
					Value=Quantize(Value+scrollPage);
					break;
				default:
					break;
			}
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus (e);
			Invalidate();
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus (e);
			Invalidate();
		}

		protected virtual void OnValueChanged(EventArgs e)
		{
			if (ValueChanged !=null)
			{
				ValueChanged(this, e);
			}
		}

		#region Private Member Variables

		LinearGradientBrushStyle style;

		int		arrowHeight; 
		int		arrowBase;
		int		space;
		int		rectangleWidth;
		int		rectangleHeight;
		int		rectangleX;
		int		rectangleY;

		/// <summary>
		/// Set by a left press inside the hit area and cleared on release or when the pointer
		/// leaves.
		/// </summary>
		bool mouseTracking;
		bool hotTracking;
		/// <summary>
		/// Raw clamped position; the Value getter rounds it.
		/// </summary>
		float sliderValue;

		#endregion
	}
}

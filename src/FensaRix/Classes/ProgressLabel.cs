/*
 * Draws a horizontal bar whose filled width is Value's share of the Minimum to Maximum range, with
 * Text centred on top. Each setter, and OnResize, calls Invalidate, so the next OnPaint redraws
 * through PaintFunction. Text over the filled part is drawn white and over the empty part black.
 * Where the bar edge crosses the text, a gradient brush splits the two colours at that edge.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace FensaRix.Classes
{
	internal class ProgressLabel : UserControl
	{
		private int max = 100;
		private int min = 0;
		private int val = 0;
		private string text = "";

		private Color BarColor = Color.FromArgb(37, 83, 169);

		public ProgressLabel() {}

		private void PaintFunction(Graphics g)
		{
			SolidBrush BarFillBrush = new SolidBrush(BarColor);
			// Share of the range reached: with Minimum 0, Maximum 100 and Value 25 it is 0.25, so
			// a 200-pixel-wide control fills 50 pixels.
			float percent = (float)(val - min) / (float)(max - min);
			Rectangle r = this.ClientRectangle;

			r.Width = (int)(r.Width * percent);
			g.FillRectangle(BarFillBrush, r);

			SizeF size = g.MeasureString(text, this.Font);
			PointF point = new PointF(this.Width / 2 - size.Width / 2, this.Height / 2 - size.Height / 2);
			// j is how far the bar edge lies right of the text's left side; a value between 0 and
			// the text width means the edge cuts through the text.
			int j = r.Width - (int)point.X;

			Brush b = null;
			if (j > 0 && j < size.Width)
			{
				GraphicsPath p = new GraphicsPath();
				p.AddRectangle(new Rectangle((int)point.X, (int)point.Y, (int)size.Width, (int)size.Height));
				PathGradientBrush br = new PathGradientBrush(p);
				br.FocusScales = new PointF(0.0f, 1.0f);
				br.CenterPoint = new PointF(point.X + size.Width, (point.Y + size.Height) / 2);
				Color[] colors = { Color.White, Color.White, Color.Black, Color.Black };
				// The white-to-black step sits at the edge, as a fraction of the text width.
				// The step is kept inside the text, at most 1.0, when the edge nears its right end.
				float[] positions = { 0.0f, (float)(r.Width - (int)point.X) / (float)size.Width, Math.Min((float)(r.Width - (int)point.X) / (float)size.Width + 0.01f, 1.0f), 1.0f };
				ColorBlend cb = new ColorBlend();
				cb.Colors = colors;
				cb.Positions = positions;
				br.InterpolationColors = cb;
				b = br;
				p.Dispose();
			}
			else if (j > size.Width && r.Width > -1)
			{
				b = new SolidBrush(Color.White);
			}
			else
			{
				b = new SolidBrush(Color.Black);
			}

			g.DrawString(text, this.Font, b, point);
			// The brushes are this method's own; the Graphics is the paint event's, which base
			// paint and the Paint handlers still use.
			b.Dispose();
			BarFillBrush.Dispose();
		}

		protected override void OnResize(EventArgs e)
		{
			this.Invalidate();
			base.OnResize(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			PaintFunction(e.Graphics);
			base.OnPaint (e);
		}
		
		public string Text
		{
			get
			{
				return text;
			}
			set
			{
				text = value;
				this.Invalidate();
			}
		}

		public int Minimum
		{
			get
			{
				return min;
			}
			set
			{
				// Minimum stays at 0 or above and pushes Maximum and Value up with it: setting 60
				// when Maximum is 50 and Value is 30 makes all three 60.
				if (value < 0)
				{
					value = 0;
				}
				if (value > max)
				{
					max = value;
				}
				min = value;
				if (val < min)
				{
					val = min;
				}
				this.Invalidate();
			}
		}

		public int Maximum
		{
			get
			{
				return max;
			}
			set
			{
				// Lowering Maximum below Minimum drags Minimum down with it, and Value is clipped
				// to the new Maximum.
				if (value < min)
				{
					min = value;
				}
				max = value;
				if (val > max)
				{
					val = max;
				}
				this.Invalidate();
			}
		}

		public int Value
		{
			get
			{
				return val;
			}
			set
			{
				val = value;
				this.Invalidate();
			}
		}

		public Color ProgressBarColor
		{
			get
			{
				return BarColor;
			}
			set
			{
				BarColor = value;
				this.Invalidate();
			}
		}
	}
}

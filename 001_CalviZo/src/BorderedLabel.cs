/*
 * A label that, after its normal painting, draws a solid border in BorderColor, BorderWidth pixels
 * wide, on all four edges of its client area. It defaults to the inactive-border system color and
 * one pixel.
 */
using System.Drawing;
using System.Windows.Forms;

namespace CalviZo
{
	class BorderedLabel : System.Windows.Forms.Label
	{
		public Color BorderColor { get; set; } = SystemColors.InactiveBorder;
		public int BorderWidth { get; set; } = 1;

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			ControlPaint.DrawBorder(e.Graphics, this.ClientRectangle, this.BorderColor, this.BorderWidth, ButtonBorderStyle.Solid, this.BorderColor, this.BorderWidth, ButtonBorderStyle.Solid, this.BorderColor, this.BorderWidth, ButtonBorderStyle.Solid, this.BorderColor, this.BorderWidth, ButtonBorderStyle.Solid);
		}
	}
}

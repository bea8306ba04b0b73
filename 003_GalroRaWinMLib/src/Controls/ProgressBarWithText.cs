/*
 * A progress bar that paints itself and overlays either a percentage or its Text, centered on the
 * bar. OnPaint draws the frame and then a fill proportional to Value within Minimum..Maximum. Last
 * it draws the text, switching the text brush to white once the fill covers the text's top-left
 * point.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GalroRa.WinMLib.Controls
{
    public enum ProgressBarTextStyle
    {
        Percentage,
        Text
    };

    public class ProgressBarWithText : ProgressBar
    {
        private Brush TextBrush { get; set; }

        public ProgressBarTextStyle TextStyle { get; set; }
        public Font TextFont { get; set; }

        public ProgressBarWithText()
        {
            // UserPaint with AllPaintingInWmPaint hands all drawing to OnPaint below instead of
            // the native control.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
            TextStyle = ProgressBarTextStyle.Percentage;
            TextFont = new Font(SystemFonts.DefaultFont, FontStyle.Bold);
            TextBrush = new SolidBrush(SystemColors.WindowText);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle rect = this.ClientRectangle;

            Graphics g = e.Graphics;

            // The percentage is truncated: Value 30 in 0..200 gives 100*30/200 = 15, shown as
            // "15%".
            string txtBuffer = (TextStyle == ProgressBarTextStyle.Percentage) ? ((int)(100f * (Value - Minimum) / (Maximum - Minimum))).ToString() + "%" : this.Text;

            SizeF tsize = g.MeasureString(txtBuffer, TextFont);

            Point p = new Point(Convert.ToInt32((ClientRectangle.Width / 2) - tsize.Width / 2),
                                Convert.ToInt32((ClientRectangle.Height / 2) - tsize.Height / 2));

            if (ProgressBarRenderer.IsSupported)
                ProgressBarRenderer.DrawHorizontalBar(g, rect);

            // Shrinks the area by 2 px on each side, so the fill stays inside the frame.
            rect.Inflate(-2, -2);

            TextBrush = SystemBrushes.WindowText;

            if (Value > 0)
            {
                // Fill width is Value's share of the Minimum..Maximum range of the inner width: 50 of
                // 0..100 on 96 px gives 48 px.
                Rectangle clip = new Rectangle(rect.X, rect.Y, (int)Math.Round(((float)(Value - Minimum) / (base.Maximum - Minimum)) * rect.Width),
                                                rect.Height);

                if (ProgressBarRenderer.IsSupported)
                    ProgressBarRenderer.DrawHorizontalChunks(g, clip);
                else
                    g.FillRectangle(Brushes.Green, clip);

                if (clip.Contains(p))
                    TextBrush = Brushes.White;
            }

            g.DrawString(txtBuffer, TextFont, TextBrush, p);

        }
    }
}

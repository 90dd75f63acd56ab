/*
 * A ProgressBar that, when OsStyle.IsWin10Style is set, paints itself as a flat bar in OsStyle
 * colours and animates the Marquee style with its own 25 ms timer. Otherwise it leaves painting to
 * the base control and only sets a 23 px height. The timer advances MarqueeValue, which
 * GetMarqueeProgressRect turns into a sliding block. OnPaint draws the background and then either
 * the continuous or the marquee rectangle.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Tallatix.InternetUpdate
{
    internal sealed class CustomProgressBar : ProgressBar
    {
        private Timer _marqueeTimer;
        private int MarqueeValue { get; set; }

        public CustomProgressBar()
        {
            if (OsStyle.IsWin10Style)
            {
                // UserPaint routes painting to OnPaint instead of the native bar. DoubleBuffered
                // below keeps the redraw every 25 ms from flickering.
                SetStyle(ControlStyles.UserPaint, true);
            }

            Style = ProgressBarStyle.Continuous;
            DoubleBuffered = true;

            SetMarqueeTimer();
        }

        protected override void OnCreateControl()
        {
            // Runs when the control is created, after any designer Size was applied, so this
            // height wins: 5 px when flat, 23 px otherwise.
            Height = OsStyle.IsWin10Style ? 5 : 23;
            base.OnCreateControl();
        }

        private void SetMarqueeTimer()
        {
            // The timer runs for the life of the control (stopped in Dispose), every 25 ms, even
            // while the bar does not animate; each tick only resets the counter.
            _marqueeTimer = new Timer { Interval = 25 };
            _marqueeTimer.Tick += (sender, args) => UpdateMarquee();
            _marqueeTimer.Start();
        }

        private void UpdateMarquee()
        {
            if (OsStyle.IsWin10Style && Style == ProgressBarStyle.Marquee)
            {
                // Advances one step per tick. With Maximum 100 the count runs from 0 to 100 and
                // then wraps, about 2.5 s per sweep.
                MarqueeValue++;

                if (MarqueeValue > Maximum)
                {
                    MarqueeValue = 0;
                }

                Invalidate();
            }
            else
            {
                MarqueeValue = 0;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _marqueeTimer.Dispose();
            }
            base.Dispose(disposing);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (OsStyle.IsWin10Style)
            {
                DrawBackground(e);
                DrawProgress(e);
            }
            else
            {
                base.OnPaint(e);
            }
        }

        private void DrawBackground(PaintEventArgs e)
        {
            Rectangle backgroundRect = new Rectangle(0, 0, Width, Height);

            using (SolidBrush backgroundBrush = new SolidBrush(OsStyle.BorderColor))
            {
                e.Graphics.FillRectangle(backgroundBrush, backgroundRect);
            }
        }

        private void DrawProgress(PaintEventArgs e)
        {
            Rectangle progressRect = Style == ProgressBarStyle.Marquee
                ? GetMarqueeProgressRect()
                : GetContinuousProgressRect();

            using (SolidBrush progressBrush = new SolidBrush(OsStyle.ProgressBarColor))
            {
                e.Graphics.FillRectangle(progressBrush, progressRect);
            }
        }

        private Rectangle GetContinuousProgressRect()
        {
            // Decimal keeps the fraction; for example, Value 40 of Maximum 100 on a 300 px bar
            // fills 120 px.
            decimal progressPercent = Value / (decimal)Maximum;
            decimal progressSize = Width * progressPercent;

            return new Rectangle(0, 0, (int)progressSize, Height);
        }

        private Rectangle GetMarqueeProgressRect()
        {
            // The block is a third of the width and travels Width plus its own width, so it enters
            // and leaves fully. With Width 300 and Maximum 100: MarqueeValue 0 gives value -100
            // and width 0; 50 gives x 100 and width 100; 100 gives x 300 and width 0.
            int marqueeWidth = Width / 3;
            int totalWidth = Width + marqueeWidth;

            decimal percentage = MarqueeValue / (decimal)Maximum;
            decimal value = (totalWidth * percentage) - marqueeWidth;
            decimal range = value + marqueeWidth;

            // Clamping x at 0 and the right end at Width trims the block where it overlaps either
            // edge.
            int x = (int)Math.Max(value, 0.0m);
            int width = (int)Math.Min(range, Width) - x;

            return new Rectangle(x, 0, width, Height);
        }
    }
}

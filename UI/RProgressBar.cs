/*
 * Draws a progress bar itself instead of using the system look: a solid fill whose width is
 * proportional to Value over Maximum, with an optional one-pixel outline in the same color. The
 * setters for color, border style and value each invalidate the control, so the next paint shows
 * the change. Value is kept in its own field and clamped to the inherited Minimum and Maximum.
 */
namespace UI
{
    using System.Drawing;
    using System.Windows.Forms;

    public class RProgressBar : ProgressBar
    {
        private SolidBrush solidBrush = new SolidBrush(Color.Blue);
        private Pen borderPen= new Pen(Color.Blue);
        private BorderStyle borderStyle;
        private int _value;

        public RProgressBar()
        {
            // UserPaint makes OnPaint do all the drawing, and double buffering with all painting
            // in WM_PAINT avoids flicker on each Value change.
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
            FillColor = Color.Blue;
        }

        public Color FillColor
        {
            get
            {
                return solidBrush.Color;
            }
            set
            {
                solidBrush.Color = value;
                // The brush and pen always get the same color, so the border and fill match.
                borderPen.Color = value;
                Invalidate();
            }
        }

        public BorderStyle BorderStyle
        {
            get
            {
                return borderStyle;
            }
            set
            {
                borderStyle = value;
                Invalidate();
            }
        }

        public int Value
        {
            get { return _value; }
            set
            {
                // The value is clamped rather than rejected: with Minimum 0 and Maximum 100,
                // setting 150 stores 100. The setter does not touch the base ProgressBar value.
                if (value < Minimum) value = Minimum;
                if (value > Maximum) value = Maximum;
                _value = value;
                Invalidate();
            }
        }

        public string RText { get; set; }

        /// <summary>
        /// The brush and pen are disposed whatever the disposing flag is, before the base cleanup
        /// runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (solidBrush!=null)
            {
                solidBrush.Dispose();
            }
            if (borderPen!=null)
            {
                borderPen.Dispose();
            }
            base.Dispose(disposing);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Pixels per unit are measured from zero, not from Minimum: Width 200, Maximum 100 and
            // Value 40 give a fill 80 wide.
            float scale = (float)Width / Maximum;
            var value = Value * scale;
            if (BorderStyle != BorderStyle.None)
            {
                var rect = new Rectangle(0, 0, Width - 1, Height - 1);

                e.Graphics.DrawRectangle(borderPen, rect);
                // Inside the border the fill starts two pixels in, and its width is capped at
                // rect.Width - 3: with Width 200 that is 196.
                e.Graphics.FillRectangle(solidBrush, rect.X + 2, rect.Y + 2, value > rect.Width - 3 ? rect.Width - 3 : value, rect.Height - 3);
            }
            else
            {
                // With no border the fill covers the full height from the left edge, and its width
                // is truncated to whole pixels.
                e.Graphics.FillRectangle(solidBrush, 0, 0, (int)value, Height);
            }
        }
    }
}

/*
 * Shows a sensor reading as a number and as a horizontal bar inside a frame. setMinMax fixes the
 * range, the min and max labels, and whether the bar grows from the left edge or from a zero line
 * inside the frame. setValue then formats the number with fewer decimals for larger ranges and
 * sizes the fill in pixels of the frame's current width. setMinMax must run before setValue, and
 * the bar reads ActualWidth, so it is sized correctly only after layout.
 */
using System.Windows;
using System.Windows.Controls;



namespace FeelConsumerTool
{
    public partial class UserControlSensorBar : UserControl
    {
        private float f_Value;
        private float f_Min;
        private float f_Max;
        /// <summary>
        /// Range width used to turn values into fractions of the bar; it equals max minus min in
        /// both modes.
        /// </summary>
        private float f_Span;
        /// <summary>
        /// True when the whole range lies on one side of zero, so the bar fills from the left edge.
        /// </summary>
        private bool b_unipolar;
        public UserControlSensorBar()
        {
            InitializeComponent();
        }
        public void setValue(float f_value)
        {
            f_Value = f_value;
            // Decimals follow the larger bound magnitude: range 0..500 allows two decimals, so
            // 123.456 shows as 123.46, while range -2000..100 allows one.
            float largeVal = f_Max;
            if (System.Math.Abs(f_Min) > System.Math.Abs(f_Max))
            {
                largeVal = System.Math.Abs(f_Min);
            }

            if (largeVal < 10)
            {
                this.lValue.Content = f_value.ToString("0.####");
            }
            else if (largeVal < 100)
            {
                this.lValue.Content = f_value.ToString("0.###");
            }
            else if (largeVal < 1000)
            {
                this.lValue.Content = f_value.ToString("0.##");
            }
            else if (largeVal < 10000)
            {
                this.lValue.Content = f_value.ToString("0.#");
            }
            else
            {
                this.lValue.Content = f_value.ToString("0");
            }

            double xPos;
            if (b_unipolar)
            {
                // Fill length is the value's fraction of the range: width 200, range 0..100 and
                // value 25 give 50 px, and in range -100..-20 the value -60 is halfway and gives
                // 100 px. Values outside the range are clamped to the frame.
                xPos = (BarFrame.ActualWidth * ((f_value - f_Min) / f_Span));

                if (xPos > BarFrame.ActualWidth)
                    xPos = BarFrame.ActualWidth;
                else if (xPos < 0)
                    xPos = 0;

                BarFill.Margin = new Thickness(0, 0, 0, 0);
                ZeroLine.Margin = new Thickness(0, 0, 0, 0);

                BarFill.Width = xPos;
            }
            else
            {
                // zeroPos is where zero lies in pixels and xPos the signed bar length; with width
                // 200 and range -50..150, zero lies at 50 and value 100 gives a 100 px fill
                // starting there.
                int zeroPos = (int)(BarFrame.ActualWidth * ((f_Min * -1) / f_Span));
                xPos = BarFrame.ActualWidth * ((f_value) / f_Span);

                ZeroLine.Margin = new Thickness(zeroPos, 0, 0, 0);

                if (xPos >= 0)
                {
                    if (zeroPos < 0) zeroPos = 0;
                    if (xPos > (BarFrame.ActualWidth - zeroPos))
                        xPos = (BarFrame.ActualWidth - zeroPos);
                }
                else
                {
                    // Negative value: the length is capped at the distance to the left edge and
                    // the fill's left margin moves to zeroPos minus the length, so the fill ends
                    // at the zero line; -20 in the example gives margin 30 and width 20.
                    xPos = xPos * -1;
                    if (xPos > zeroPos)
                        xPos = zeroPos;

                    zeroPos = zeroPos - (int)xPos;

                    if (zeroPos < 0) zeroPos = 0;
                }
                BarFill.Margin = new Thickness(zeroPos, 0, 0, 0);

                BarFill.Width = xPos;
            }

        }

        /// <summary>
        /// Stores the range and picks the drawing mode without redrawing; the next setValue shows
        /// the change.
        /// </summary>
        public void setMinMax(float f_min, float f_max)
        {
            this.f_Min = f_min;
            this.f_Max = f_max;
            this.lMin.Content = f_min.ToString();
            this.lMax.Content = f_max.ToString();
            if (f_Min >= 0)
            {
                b_unipolar = true;
                f_Span = f_Max - f_Min;
            }
            else if (f_Max <= 0)
            {
                // An all-negative range is drawn like a positive one: span is max - min.
                b_unipolar = true;
                f_Span = f_Max - f_Min;
            }
            else
            {
                b_unipolar = false;
                // Gives the same value as max minus min, e.g. 200 for -50..150.
                f_Span = (f_Max) + (f_Min * -1);
            }

        }
    }
}

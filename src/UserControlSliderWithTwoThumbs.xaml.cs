/*
 * Implements a range slider by stacking two ordinary WPF sliders, one per thumb, and keeps the
 * lower thumb from passing the upper one in three places: the slider value-changed handlers, the
 * LowerValue/UpperValue setters and the coerce callbacks. Setters for Minimum, Maximum, the tick
 * settings and snapping store the dependency property and copy the value to both inner sliders,
 * and setting Maximum also rebuilds the tick list. Optional colored rectangles behind the track
 * mark the parts below, between and above the thumbs. checkBackgroundColoring redraws them and is
 * called from the color and value setters and from each handler. When the upper slider is hidden,
 * its value is parked at Maximum so the lower thumb alone spans the range, and its earlier
 * position is restored when it is shown again.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace FeelConsumerTool
{
    /// <summary>
    /// Interaction logic for UserControlSliderWithTwoThumbs.xaml
    /// </summary>
    public partial class UserControlSliderWithTwoThumbs : UserControl
    {
        #region dependecy properties

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            "Minimum",
            typeof(double),
            typeof(UserControlSliderWithTwoThumbs),
            new UIPropertyMetadata(0.0));

        /// <summary>
        /// LowerValue defaults to 0.0, and whenever it is set through the dependency property
        /// system the coerce callback caps it at the current UpperValue.
        /// </summary>
        public static readonly DependencyProperty LowerValueProperty = DependencyProperty.Register(
            "LowerValue",
            typeof(double),
            typeof(UserControlSliderWithTwoThumbs),
            new UIPropertyMetadata(0.0, null, LowerValueCoerceValueCallback));

        /// <summary>
        /// UpperValue defaults to 1.0 and is coerced to be no lower than LowerValue, so the
        /// defaults describe the range 0 to 1.
        /// </summary>
        public static readonly DependencyProperty UpperValueProperty = DependencyProperty.Register(
            "UpperValue",
            typeof(double),
            typeof(UserControlSliderWithTwoThumbs),
            new UIPropertyMetadata(1.0, null, UpperValueCoerceValueCallback));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            "Maximum",
            typeof(double),
            typeof(UserControlSliderWithTwoThumbs),
            new UIPropertyMetadata(1.0));

        public static readonly DependencyProperty IsSnapToTickEnabledProperty = DependencyProperty.Register(
            "IsSnapToTickEnabled",
            typeof(bool),
            typeof(UserControlSliderWithTwoThumbs),
            new UIPropertyMetadata(false));

        public static readonly DependencyProperty TickFrequencyProperty = DependencyProperty.Register(
            "TickFrequency",
            typeof(double),
            typeof(UserControlSliderWithTwoThumbs),
            new UIPropertyMetadata(0.1));

        /// <summary>
        /// Starts null; in this file only the Maximum setter fills it.
        /// </summary>
        public static readonly DependencyProperty TicksProperty = DependencyProperty.Register(
            "Ticks",
            typeof(System.Windows.Media.DoubleCollection),
            typeof(UserControlSliderWithTwoThumbs),
            new UIPropertyMetadata(null));
        #endregion

        /// <summary>
        /// These are plain fields rather than dependency properties, and only
        /// checkBackgroundColoring reads them, on every redraw.
        /// </summary>
        bool showColors;
        bool invertColors;

        /// <summary>
        /// Raised only from the inner sliders' ValueChanged handlers, and only while the lower
        /// thumb stays strictly below the upper one; setting LowerValue or UpperValue in code does
        /// not raise them.
        /// </summary>
        public event EventHandler lowerValueChangendEvent;
        public event EventHandler upperValueChangendEvent;

        /// <summary>
        /// Redraws the coloring first, then forwards the slider's own event args to subscribers
        /// with this control as sender.
        /// </summary>
        private void lowerValueChangend(EventArgs e)
        {
            checkBackgroundColoring();
            if(this.lowerValueChangendEvent != null)
            {
                this.lowerValueChangendEvent(this, e);
            }
        }

        private void upperValueChangend(EventArgs e) 
        {
            checkBackgroundColoring();

            if (this.upperValueChangendEvent != null)
            {
                this.upperValueChangendEvent(this, e);
            }
        }

        #region Propertys

        public double Minimum
        {
            get { return (double)(GetValue(MinimumProperty)); }
            set
            {
                base.SetValue(MinimumProperty, value);

                // Both sliders need the same range, because their thumbs share one track and
                // checkBackgroundColoring maps both values with the same Minimum and Maximum.
                lowerSlider.Minimum = value;
                upperSlider.Minimum = value;

                // Only the lower value is pulled back into range here. For example, with
                // LowerValue 0, setting Minimum to 2 moves LowerValue to 2, or to UpperValue if
                // that is lower, because the LowerValue setter clamps. An out-of-range UpperValue
                // is handled by the Maximum setter.
                if (LowerValue < lowerSlider.Minimum || LowerValue > lowerSlider.Maximum)
                {
                    LowerValue = lowerSlider.Minimum;
                }
            }
        }

        /// <summary>
        /// Changing it redraws at once, though the redraw is skipped until the control has been
        /// arranged.
        /// </summary>
        public bool ShowColors
        {
            get { return showColors; }
            set 
            {
                showColors = value;
                checkBackgroundColoring();
            }
        }

        public bool InvertColors
        {
            get { return invertColors; }
            set 
            { 
                invertColors = value;
                checkBackgroundColoring();
            }
        }
        
        public double LowerValue
        {
            get { return (double)GetValue(LowerValueProperty); }
            set
            {
                // A value not below UpperValue is clamped to UpperValue, as the coerce callback
                // does. With UpperValue 5, setting 5 or 7 stores 5.
                if (value < UpperValue)
                {
                    base.SetValue(LowerValueProperty, value);
                }
                else
                {
                    base.SetValue(LowerValueProperty, UpperValue);
                }
                checkBackgroundColoring();
            }
        }

        public double UpperValue
        {
            get { return (double)(GetValue(UpperValueProperty)); }
            set
            {
                // This mirrors LowerValue: a value not above LowerValue is clamped to LowerValue.
                if (value > LowerValue)
                {
                    base.SetValue(UpperValueProperty, value);
                }
                else
                {
                    base.SetValue(UpperValueProperty, LowerValue);
                }
                checkBackgroundColoring();
            }
        }

        public double Maximum
        {
            get { return (double)(GetValue(MaximumProperty)); }
            set
            {
                base.SetValue(MaximumProperty, value);

                lowerSlider.Maximum = value;
                upperSlider.Maximum = value;

                // Builds 20 ticks at Minimum + span/20*j for j = 0 to 19, so Maximum itself gets
                // no tick. With Minimum 0 and Maximum 10, the ticks are 0, 0.5, ..., 9.5. The
                // Minimum setter does not rebuild them, so they use whatever Minimum was when
                // Maximum was last set.
                Ticks = new System.Windows.Media.DoubleCollection();
                for (int j = 0; j < 20; j++)
                {
                    double tickSize = Maximum - Minimum;
                    tickSize = tickSize / 20 * j;
                    tickSize = Minimum + tickSize;
                    Ticks.Add(tickSize);
                }
                // UpperValue moves to Maximum only when it lies outside the slider range, which
                // now matches the new Maximum.
                if (UpperValue < lowerSlider.Minimum || UpperValue > lowerSlider.Maximum)
                {
                    UpperValue = lowerSlider.Maximum;
                }
            }
        }

        public bool IsSnapToTickEnabled
        {
            get { return (bool)(GetValue(IsSnapToTickEnabledProperty)); }
            set
            {
                base.SetValue(IsSnapToTickEnabledProperty, value);

                // Snapping acts through the inner sliders, so the flag is copied to both.
                lowerSlider.IsSnapToTickEnabled = value;
                upperSlider.IsSnapToTickEnabled = value;
            }
        }

        public double TickFrequency
        {
            get { return (double)(GetValue(TickFrequencyProperty)); }
            set
            {
                base.SetValue(TickFrequencyProperty, value);

                lowerSlider.TickFrequency = value;
                upperSlider.TickFrequency = value;
            }
        }

        public System.Windows.Media.DoubleCollection Ticks
        {
            get { return (System.Windows.Media.DoubleCollection)(GetValue(TicksProperty)); }
            set
            {
                base.SetValue(TicksProperty, value);

                lowerSlider.Ticks = value;
                upperSlider.Ticks = value;
            }
        }
        #endregion

        public UserControlSliderWithTwoThumbs()
        {
            // This must run first because it creates the named sliders and rectangles that every
            // setter and handler touches.
            InitializeComponent();
            showColors = false;
            invertColors = false;
        }
        
        #region EVENTS AND EVENTHANDLERS
        /// <summary>
        /// Math.Min caps the incoming value at UpperValue; for example, with UpperValue 1 an
        /// incoming 3 is stored as 1.
        /// </summary>
        private static object LowerValueCoerceValueCallback(DependencyObject target, object valueObject)
        {
            UserControlSliderWithTwoThumbs slider = (UserControlSliderWithTwoThumbs)target;
            double value = (double)valueObject;
            return Math.Min(value, slider.UpperValue);
        }

        /// <summary>
        /// This is the counterpart of the lower callback: Math.Max keeps UpperValue at or above
        /// LowerValue, so with LowerValue 4 an incoming 2 is stored as 4.
        /// </summary>
        private static object UpperValueCoerceValueCallback(DependencyObject target, object valueObject)
        {
            UserControlSliderWithTwoThumbs slider = (UserControlSliderWithTwoThumbs)target;
            double value = (double)valueObject;
            return Math.Max(value, slider.LowerValue);
        }

        /// <summary>
        /// If the lower thumb reaches or passes the upper one, it is pushed back to the upper
        /// value. For example, with the upper thumb at 5, dragging the lower one to 6 sets it back
        /// to 5. That assignment re-enters this handler with equal values, so the else branch
        /// writes the same value again and nothing further changes. Subscribers are not told about
        /// a move that ends with the thumbs meeting.
        /// </summary>
        private void lowerSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            checkBackgroundColoring();

            if (lowerSlider.Value < upperSlider.Value)
            {
                lowerValueChangend(e);
            }
            else
            {
                lowerSlider.Value = upperSlider.Value;
            }
        }

        /// <summary>
        /// Holds the last upper position seen while the upper slider was visible. A stored 0 is
        /// read as nothing saved, so a real value of 0 comes back as Maximum.
        /// </summary>
        Double oldUpperValue;

        private void upperSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The upper thumb's position is recorded on every change while it is shown, so it can
            // be restored after the thumb is hidden (and parked at Maximum) and shown again.
            if (upperSlider.Visibility == Visibility.Visible)
            {
                oldUpperValue = upperSlider.Value;
            }

            checkBackgroundColoring();

            // As with the lower thumb, the upper one is pushed back to the lower value when it
            // reaches or passes it, and the event is raised only while the thumbs stay apart.
            if (lowerSlider.Value < upperSlider.Value)
            {
                upperValueChangend(e);
            }
            else
            {
                upperSlider.Value = lowerSlider.Value;
            }
        }

        /// <summary>
        /// Does nothing until the control has a valid arrange, because the widths come from
        /// lowerSlider.ActualWidth; Grid_Loaded calls it again once the control has loaded. rec1
        /// spans from the left edge to the lower thumb, rec2 from there to the upper thumb, and
        /// rec3 the rest. Normally the outer parts are red and the middle green, and InvertColors
        /// swaps them.
        /// </summary>
        public void checkBackgroundColoring()
        {
            if (this.IsArrangeValid)
            {
                if (showColors)
                {
                    rec1.Visibility = Visibility.Visible;
                    rec2.Visibility = Visibility.Visible;
                    rec3.Visibility = Visibility.Visible;
                    if (invertColors)
                    {
                        rec1.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green);
                        rec2.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                        rec3.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green);
                    }
                    else
                    {
                        rec1.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                        rec2.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green);
                        rec3.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                    }
                    // The span is Maximum - Minimum. With Minimum -10, Maximum 10 and
                    // ActualWidth 200, the span is 20, and a lower thumb at 0 gives rec1 =
                    // 200*0/20 + 200*10/20 = 100.
                    double span = Maximum - Minimum;
                    // Both branches compute ActualWidth * (Value - Minimum) / span; the negative
                    // case just splits this into two terms. Widths are measured over the slider's
                    // whole ActualWidth.
                    if (Minimum < 0)
                    {
                        rec1.Width = lowerSlider.ActualWidth * (lowerSlider.Value / span)
                            + lowerSlider.ActualWidth * (Math.Abs(Minimum) / span);
                    }
                    else
                    {
                        rec1.Width = lowerSlider.ActualWidth * ((lowerSlider.Value - Minimum) / span);
                    }

                    if (upperSlider.Visibility == Visibility.Visible)
                    {
                        if (Minimum < 0)
                        {
                            double value = lowerSlider.ActualWidth * (upperSlider.Value / span)
                 + lowerSlider.ActualWidth * (Math.Abs(Minimum) / span) - rec1.Width;
                            // In this branch, a negative result is raised to 0 so rec2 never gets
                            // a negative width.
                            if (value < 0)
                            {
                                value = 0;
                            }
                            rec2.Width = value;
                        }
                        else
                        {
                            rec2.Width = lowerSlider.ActualWidth * ((upperSlider.Value - Minimum) / span) - rec1.Width;
                        }

                        rec2.Margin = new Thickness(rec1.Width, 0, 0, 0);

                        // Worked example: with ActualWidth 200, Minimum 0, Maximum 10 and thumbs
                        // at 2 and 7, rec1 is 40, rec2 is 140 - 40 = 100 and rec3 is 60. rec2 is
                        // then offset 40 and rec3 offset 140.
                        rec3.Width = lowerSlider.ActualWidth - rec1.Width - rec2.Width;
                        rec3.Margin = new Thickness(rec1.Width + rec2.Width, 0, 0, 0);
                        rec3.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // With no upper thumb, the range runs from the lower thumb to the end, so
                        // rec2 fills everything right of rec1 and rec3 is hidden.
                        rec2.Width = lowerSlider.ActualWidth - rec1.Width;
                        rec2.Margin = new Thickness(rec1.Width, 0, 0, 0);
                        rec3.Visibility = Visibility.Hidden;
                    }
                }
                else
                {
                    rec1.Visibility = Visibility.Hidden;
                    rec2.Visibility = Visibility.Hidden;
                    rec3.Visibility = Visibility.Hidden;
                }

            }
        }

        /// <summary>
        /// this.IsVisible is the whole control's visibility, while upperSlider.Visibility is the
        /// thumb's own setting. Hiding the upper slider parks it at Maximum so the lower thumb can
        /// travel the whole track, since lowerSlider_ValueChanged stops it at the upper value.
        /// Showing the upper slider again restores the saved value. When the control itself becomes
        /// invisible, only the position is saved.
        /// </summary>
        private void upperSlider_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            checkBackgroundColoring();

            if (this.IsVisible)
            {
                if (upperSlider.Visibility == Visibility.Visible)
                {
                    // A zero here means no position was saved, so the thumb starts at Maximum
                    // instead.
                    if (oldUpperValue != 0)
                    {
                        upperSlider.Value = oldUpperValue;
                    }
                    else
                    {
                        upperSlider.Value = Maximum;
                    }
                }
                else
                {
                    oldUpperValue = upperSlider.Value;
                    upperSlider.Value = Maximum;
                }
            }
            else
            {
                oldUpperValue = upperSlider.Value;
            }
        }

        /// <summary>
        /// Gives the coloring its first draw, since setters that run before the control is arranged
        /// skip it.
        /// </summary>
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            checkBackgroundColoring();
        }
    }
    #endregion
}

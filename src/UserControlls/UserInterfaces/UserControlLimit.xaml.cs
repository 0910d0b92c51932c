/*
 * Edits one sensor's limit-contact settings: whether the sensor is active, whether it has one or
 * two limits, whether checking is inverted, and the limit values on a two-thumb slider from -100
 * to 100 in steps of 1. setData loads a configuration into three two-choice toggles and the
 * slider, and getData reads the same controls back into a LimitContact_SensorConfig. Slider moves
 * copy the thumb values into the text boxes, and leaving a text box pushes its parsed value back
 * onto the thumb. Every slider move and toggle click raises ValueChangendEvent so the owner can
 * react.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using MesstechnikCommunication;

namespace FeelConsumerTool.UserControlls.UserInterfaces
{
    /// <summary>
    /// Interaction logic for UserControlLimit.xaml
    /// </summary>
    public partial class UserControlLimit : UserControl
    {

        public event EventHandler ValueChangendEvent;

        public UserControlLimit()
        {
            InitializeComponent();

            Slider.ShowColors = true;

            // Each toggle gets its captions here. setData, getData and the click handlers depend
            // on which side, left or right, is checked, not on the caption text.
            drbSensorActive.setLeftText("No");
            drbSensorActive.setRightText("Yes");

            drbOneOrTwo.setLeftText("One");
            drbOneOrTwo.setRightText("Two");

            drbInvert.setLeftText("No");
            drbInvert.setRightText("Yes");
        }

        /// <summary>
        /// Mapping to the toggles: sensorActive and twoLimits are true when the right side is
        /// checked. Inverted is stored as the left side checked, which is also what getData reads
        /// back, so each flag comes back unchanged.
        /// </summary>
        public void setData(bool b_sensorActive, double d_Limit1, double d_Limit2, bool b_twoLimits, bool b_inverted, string s_SensorName)
        {
            if (b_sensorActive)
            {
                drbSensorActive.setLeftChecked(false);
            }
            else
            {
                drbSensorActive.setLeftChecked(true);
            }

            if (b_twoLimits)
            {
                drbOneOrTwo.setLeftChecked(false);
            }
            else
            {
                drbOneOrTwo.setLeftChecked(true);
            }

            if (b_inverted)
            {
                drbInvert.setLeftChecked(true);
            }
            else
            {
                drbInvert.setLeftChecked(false);
            }

            // Range and snapping are set before the thumbs are placed, so the limit values below
            // land on the -100 to 100 scale in 1-unit steps.
            Slider.TickFrequency = 1f;
            Slider.IsSnapToTickEnabled = true;
            Slider.Minimum = -100;
            Slider.Maximum = 100;
            if (b_twoLimits)
            {
                // An upper limit at or below the current lower thumb would be pushed onto it, so
                // the lower thumb moves first then.
                if (d_Limit2 <= Slider.lowerSlider.Value)
                {
                    // Example: with the thumbs at 50 and 80 and new limits of 10 and 30, 30 <= 50
                    // holds, so the lower thumb drops to 10 first and the upper thumb can then
                    // move to 30.
                    Slider.lowerSlider.Value = d_Limit1;
                }
                Slider.upperSlider.Value = d_Limit2;
                Slider.lowerSlider.Value = d_Limit1;

            }
            else
            {
                // Single-limit mode parks the upper thumb at 100 and puts the stored value,
                // d_Limit2, on the lower thumb.
                Slider.upperSlider.Value = Slider.Maximum;
                Slider.lowerSlider.Value = d_Limit2;
            }

            lSensorName.Content = s_SensorName;

            // Recolours the slider only after all thumb values and toggles are in place.
            Slider.checkBackgroundColoring();
        }

        public LimitContact_SensorConfig getData()
        {
            // Limits are scaled by 100 into shorts: a thumb at 12 becomes 1200, and the -100 to
            // 100 slider range gives -10000 to 10000. In single-limit mode the upper value is the
            // parked maximum.
            return new LimitContact_SensorConfig
                                                  {
                                                  i16_lowerLimit = (short)(Slider.lowerSlider.Value*100),
                                                  i16_upperLimit= (short)(Slider.upperSlider.Value*100),
                                                  b_BothOrUpperThreshold = drbOneOrTwo.getRightChecked(),
                                                  b_CheckOutsideOrInsideThresholds = drbInvert.getLeftChecked(),
                                                  b_Sensor_isActive = drbSensorActive.getRightChecked()
                                                  };
        }


        private void Slider_lowerValueChangendEvent(object sender, EventArgs e)
        {
            tbLimit1Value.Text = Slider.lowerSlider.Value.ToString();
            if (ValueChangendEvent != null)
            {
                ValueChangendEvent(this, e);
            }
        }

        private void Slider_upperValueChangendEvent(object sender, EventArgs e)
        {
            tbLimit2Value.Text = Slider.upperSlider.Value.ToString();
            if (ValueChangendEvent != null)
            {
                ValueChangendEvent(this, e);
            }
        }

        private void tbLimit1Value_LostFocus(object sender, RoutedEventArgs e)
        {
            Double value;
            // If the text does not parse, TryParse leaves value at 0, so the thumb moves to 0.
            // Parsing uses the current culture.
            Double.TryParse(tbLimit1Value.Text, out value);
            Slider.lowerSlider.Value = value;
        }

        private void tbLimit1UnitValue_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void tbLimit2Value_LostFocus(object sender, RoutedEventArgs e)
        {
            Double value;
            Double.TryParse(tbLimit2Value.Text, out value);
            Slider.upperSlider.Value = value;
        }

        private void tbLimit2UnitValue_LostFocus(object sender, RoutedEventArgs e)
        {
        }


        private void drbSensorActive_Click(object sender, RoutedEventArgs e)
        {
            if (drbSensorActive.getRightChecked()==true )
            {
                // An active sensor expands the control to a height of 200, and an inactive one
                // collapses it to 40.
                this.Height = 200;

                if (ValueChangendEvent != null)
                {
                    ValueChangendEvent(this, e);
                }
            }
            else
            {
                this.Height = 40;

                if (ValueChangendEvent != null)
                {
                    ValueChangendEvent(this, e);
                }
            }
        }

        private void drbOneOrTwo_Click(object sender, RoutedEventArgs e)
        {
            if (drbOneOrTwo.getLeftChecked() == true)
            {
                 // One limit hides the upper thumb and its value box, but getData still reads the
                 // upper thumb's value.
                 Slider.upperSlider.Visibility = Visibility.Hidden;
                 wpLimit2.Visibility= Visibility.Hidden;
                
               
                 if (ValueChangendEvent != null)
                 {
                     ValueChangendEvent(this, e);
                 }
            }
            else
            {
                Slider.upperSlider.Visibility = Visibility.Visible;
                wpLimit2.Visibility = Visibility.Visible;

                 if (ValueChangendEvent != null)
                 {
                     ValueChangendEvent(this, e);
                 }
            }
        }

        private void drbInvert_Click(object sender, RoutedEventArgs e)
        {
            if (drbInvert.getRightChecked() == true)
            {
                // When the right side is checked, the slider's inverted colouring is turned on.
                Slider.InvertColors = true;

                if (ValueChangendEvent != null)
                {
                    ValueChangendEvent(this, e);
                }
            }
            else
            {
                Slider.InvertColors = false;

                if (ValueChangendEvent != null)
                {
                    ValueChangendEvent(this, e);
                }
            }
        }
    }
}

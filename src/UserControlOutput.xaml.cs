/*
 * Lets the user view and change the measuring range of one output. The range is held as a lower
 * and an upper thumb on sliderRange, in millivolts from 0 to 10000, and is shown as voltage (mV /
 * 1000) and current (mV * 2 / 1000) in four text boxes. A caller hands in the output's parameters
 * with setOutput and then calls updateData, which loads the stored range into the thumbs and text
 * boxes. Edits in either the slider or the text boxes are converted back to millivolts and kept so
 * that lower stays below upper. The Send button shows only while the thumbs differ from the stored
 * range, and btSend_Click writes the new range over the serial link and, on success, makes it the
 * stored range. Becoming visible starts a chain of three animated images, each started when the
 * one before completes.
 */
using MesstechnikCommunication;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Threading;


namespace FeelConsumerTool
{    
    public partial class UserControlOutput : UserControl
    {
        
        /// <summary>
        /// Parameters of the output being edited. Its i32Ar_MeassuringRange holds lower at index 0
        /// and upper at index 1, in millivolts, and is the reference that
        /// checkVisibilityOfSendButton compares the thumbs against.
        /// </summary>
        OutputParameters_t Output;

        public UserControlOutput()
        {
            InitializeComponent();

            sliderRange.lowerValueChangendEvent += sliderRange_lowerValueChangedEvent;
            sliderRange.upperValueChangendEvent += sliderRange_upperValueChangedEvent;

            //Set RangeMinMax values
            sliderRange.Minimum = 0.0;
            // 0 to 10000 mV spans 0 to 10 V or 0 to 20 mA, and a tick every 500 mV is a 0.5 V or 1
            // mA step.
            sliderRange.Maximum = 10000.0;
            sliderRange.TickFrequency = 500.0;
            sliderRange.IsSnapToTickEnabled = true;

            //Init values
            sliderRange.lowerSlider.Value = 0.0;
            sliderRange.upperSlider.Value = 10000.0;

            
        }

        /// <summary>
        /// Thumb values are truncated to int before comparing, so a thumb at 2500.7 counts as equal
        /// to a stored 2500. With no stored range array, the button stays hidden.
        /// </summary>
        private void checkVisibilityOfSendButton()
        {
            bool b_action = false;

            if (Output.i32Ar_MeassuringRange != null)
            {
                if (Output.i32Ar_MeassuringRange[0] != (int)sliderRange.lowerSlider.Value)
                {
                    b_action = true;
                }

                if (Output.i32Ar_MeassuringRange[1] != (int)sliderRange.upperSlider.Value)
                {
                    b_action = true;
                }
            }

            if (b_action)
            {
                btSend.Visibility = Visibility.Visible;
            }
            else
            {
                btSend.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Call this before updateData or btSend_Click. updateData reads both range entries
        /// directly, so the array must already hold at least two values.
        /// </summary>
        public void setOutput(OutputParameters_t o)
        {   
            Output = o;
        }

        public void setOutputName(string s)
        {
            lOutputName.Content = s;

            // Only the exact names "Output 1" to "Output 5" choose an animation for ImageOutput;
            // any other name changes the label but leaves the previous image source in place.
            if (s == "Output 1")
            {
                BitmapImage bitmapImage = FindResource("Output1Animation") as BitmapImage;
                WpfAnimatedGif.ImageBehavior.SetAnimatedSource(ImageOutput, bitmapImage);
            }
            else if (s == "Output 2")
            {
                BitmapImage bitmapImage = FindResource("Output2Animation") as BitmapImage;
                WpfAnimatedGif.ImageBehavior.SetAnimatedSource(ImageOutput, bitmapImage);
            }
            else if (s == "Output 3")
            {
                BitmapImage bitmapImage = FindResource("Output3Animation") as BitmapImage;
                WpfAnimatedGif.ImageBehavior.SetAnimatedSource(ImageOutput, bitmapImage);
            }
            else if (s == "Output 4")
            {
                BitmapImage bitmapImage = FindResource("Output4Animation") as BitmapImage;
                WpfAnimatedGif.ImageBehavior.SetAnimatedSource(ImageOutput, bitmapImage);
            }
            else if (s == "Output 5")
            {
                BitmapImage bitmapImage = FindResource("Output5Animation") as BitmapImage;
                WpfAnimatedGif.ImageBehavior.SetAnimatedSource(ImageOutput, bitmapImage);
            }
        }

        private void btBack_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Keeps lower strictly below upper. When lower reaches upper, it is set to upper - 1; as
        /// the comment in updateData notes, that assignment raises this handler again, which then
        /// writes the text. Example: with upper at 3000, lower moved to 3000 becomes 2999, shown as
        /// 2.999V and 5.998mA.
        /// </summary>
        private void sliderRange_lowerValueChangedEvent(object? sender, EventArgs e)
        {
            if (sliderRange.lowerSlider.Value < sliderRange.upperSlider.Value)
            {
                tbRangeMinVoltage.Text = (sliderRange.lowerSlider.Value / 1000).ToString("0.####V");
                tbRangeMinCurrent.Text = (sliderRange.lowerSlider.Value * 2 / 1000).ToString("0.####mA");
            }
            else
            {
                sliderRange.lowerSlider.Value = sliderRange.upperSlider.Value - 1;
            }

            checkVisibilityOfSendButton();
        }

        /// <summary>
        /// Mirror of the lower handler: an upper value at or below lower is raised to lower + 1.
        /// For example, with lower at 4000, upper moved to 4000 becomes 4001, shown as 4.001V and
        /// 8.002mA.
        /// </summary>
        private void sliderRange_upperValueChangedEvent(object sender, EventArgs e)
        {
            if (sliderRange.lowerSlider.Value < sliderRange.upperSlider.Value)
            {
                tbRangeMaxVoltage.Text = (sliderRange.upperSlider.Value / 1000).ToString("0.####V");
                tbRangeMaxCurrent.Text = (sliderRange.upperSlider.Value * 2 / 1000).ToString("0.####mA");
            }
            else
            {
                sliderRange.upperSlider.Value = sliderRange.lowerSlider.Value + 1;
            }

            checkVisibilityOfSendButton();
        }

        public void updateData()
        {
            // Divides by 1000.0 so the int millivolts keep their fraction: a stored 2500 shows as
            // 2.5V and 5mA, where integer division would give 2V.
            tbRangeMinVoltage.Text = (Output.i32Ar_MeassuringRange[0] / 1000.0).ToString("0.####V");
            tbRangeMaxVoltage.Text = (Output.i32Ar_MeassuringRange[1] / 1000.0).ToString("0.####V");

            tbRangeMinCurrent.Text = (Output.i32Ar_MeassuringRange[0] * 2 / 1000.0).ToString("0.####mA");
            tbRangeMaxCurrent.Text = (Output.i32Ar_MeassuringRange[1] * 2 / 1000.0).ToString("0.####mA");

            // Setting the thumbs raises the change handlers. The range matches what is stored, so
            // the Send button ends up hidden. A lower bound at or above the current upper thumb
            // would be pushed below it, so the upper thumb moves first then.
            if (Output.i32Ar_MeassuringRange[0] >= sliderRange.upperSlider.Value)
            {
                sliderRange.upperSlider.Value = Output.i32Ar_MeassuringRange[1];
            }
            sliderRange.lowerSlider.Value = Output.i32Ar_MeassuringRange[0];
            sliderRange.upperSlider.Value = Output.i32Ar_MeassuringRange[1];

            // Maps the output's source sensor to its label; any sensor not listed here shows "No
            // source found".
            if (Output.Sensor == Sensor_List_t.VOCSensor)
            {
                lSource.Content = "VOC-Sensor";
            }
            else if (Output.Sensor == Sensor_List_t.TemperatureSensor)
            {
                lSource.Content = "Temperature-Sensor";

            }
            else if (Output.Sensor == Sensor_List_t.DigitalPressureSensorSMI)
            {
                lSource.Content = "Pressure-Sensor";
            }
            else if (Output.Sensor == Sensor_List_t.HumiditySensor)
            {
                lSource.Content = "Humidity-Sensor";
            }
            else if (Output.Sensor == Sensor_List_t.CO2SensorEE895)
            {
                lSource.Content = "CO2-Sensor";
            }
            else if (Output.Sensor == Sensor_List_t.flowSensor)
            {
                lSource.Content = "Flow-Sensor";
            }
            else
            {
                lSource.Content = "No source found";
            }
        }

        private async void btSend_Click(object sender, RoutedEventArgs e)
        {

            // With an empty port name the click does nothing at all.
            if (AppObjects.SerialPortName != "")
            {
                try
                {
                    // The connection is opened for each send and closed again after the write.
                    await AppObjects.Communication.Connect(AppObjects.SerialPortName, MesstechnikCommunication.BAUDRATE);
                    InternalData_OutputRange s_RangeUnit = new InternalData_OutputRange();
                    // The array is sized by NUMBER_OF_MEASURING_RANGE, but only indices 0 and 1
                    // are filled, with the thumbs truncated to whole millivolts to match the "mV"
                    // unit sent with them.
                    s_RangeUnit.i32Ar_Range = new int[MesstechnikCommunication.NUMBER_OF_MEASURING_RANGE];
                    s_RangeUnit.i32Ar_Range[0] = (int)(sliderRange.lowerSlider.Value);
                    s_RangeUnit.i32Ar_Range[1] = (int)(sliderRange.upperSlider.Value);
                    s_RangeUnit.st_unit = "mV";
                    bool b_retVal = false;

                    // Repeats the write while the link reports busy, waiting WAITTIMEWHENBUSY
                    // between attempts; b_retVal keeps only the result of the last attempt.
                    do
                    {
                        b_retVal = await AppObjects.Communication.write_Payload_OutputRange("OCr", Output.Output, s_RangeUnit, false);
                        if (MesstechnikCommunication.CommunicationWasBusy())
                        {
                            Thread.Sleep(MesstechnikCommunication.WAITTIMEWHENBUSY);
                        }
                    } while (MesstechnikCommunication.CommunicationWasBusy());


                    // Only a successful write replaces the stored range, so the thumbs equal it
                    // again and Send is hidden. On failure, the stored range and the visible
                    // button are left as they were.
                    if (b_retVal)
                    {
                        Output.i32Ar_MeassuringRange = s_RangeUnit.i32Ar_Range;
                        btSend.Visibility = Visibility.Hidden;
                    }

                    AppObjects.CommunicationErrorCount = 0;
                    await AppObjects.Communication.Disconnect();
                }
                catch (Exception ex)
                {
                    // Any exception from connecting, writing or disconnecting lands here and skips
                    // the remaining steps, including the error-count reset; its message goes to
                    // AppObjects.CommunicationError.
                    AppObjects.CommunicationError(ex.Message);
                }
            }
        }

        /// <summary>
        /// Accepts volts or millivolts: "500mV" gives 500, "2.5V" gives 2500, and a bare "3" is
        /// read as volts, giving 3000. "mV" is stripped before "V" so that no "m" is left to fail
        /// the parse, and Contains("mV") is tested first because "mV" also contains "V".
        /// </summary>
        private void tbRangeMinVoltage_LostFocus(object sender, RoutedEventArgs e)
        {
            double doubleVal = 0;
            double fixValue = 0;

            if (double.TryParse(tbRangeMinVoltage.Text.Replace("mV", "").Replace("V", ""), out doubleVal))
            {

                if (tbRangeMinVoltage.Text.Contains("mV"))
                {
                    fixValue = doubleVal;
                }
                else if (tbRangeMinVoltage.Text.Contains("V"))
                {
                    fixValue = doubleVal * 1000;
                }
                else
                {
                    fixValue = doubleVal * 1000;
                }

                // Clamped like the slider handler, to one millivolt below the upper thumb. Setting
                // the thumb raises the slider handler, which also refreshes the current box, and
                // the voltage text is then rewritten in the standard V format.
                if (fixValue < sliderRange.upperSlider.Value)
                {
                    sliderRange.lowerSlider.Value = fixValue;
                }
                else
                {
                    sliderRange.lowerSlider.Value = sliderRange.upperSlider.Value - 1;
                }

                tbRangeMinVoltage.Text = (sliderRange.lowerSlider.Value / 1000).ToString("0.####V");

                // A valid entry sets both minimum boxes back to gray, clearing a red border left
                // on either by an earlier failed entry.
                tbRangeMinVoltage.BorderBrush = new SolidColorBrush(Colors.Gray);
                tbRangeMinCurrent.BorderBrush = new SolidColorBrush(Colors.Gray);
            }else{

                // An entry that fails to parse only turns the border red; the thumb and the typed
                // text stay unchanged.
                tbRangeMinVoltage.BorderBrush = new SolidColorBrush(Colors.Red);
            } 

        }

        /// <summary>
        /// Same parsing as the minimum voltage box, e.g. "7.5V" gives 7500, but clamped to one
        /// millivolt above the lower thumb.
        /// </summary>
        private void tbRangeMaxVoltage_LostFocus(object sender, RoutedEventArgs e)
        {
            double doubleVal = 0;
            double fixValue = 0;

            if (double.TryParse(tbRangeMaxVoltage.Text.Replace("mV", "").Replace("V", ""), out doubleVal))
            {
                if (tbRangeMaxVoltage.Text.Contains("mV"))
                {
                    fixValue = doubleVal;
                }
                else if (tbRangeMaxVoltage.Text.Contains("V"))
                {
                    fixValue = doubleVal * 1000;
                }
                else
                {
                    fixValue = doubleVal * 1000;
                }

                if (fixValue > sliderRange.lowerSlider.Value)
                {
                    sliderRange.upperSlider.Value = fixValue;
                }
                else
                {
                    sliderRange.upperSlider.Value = sliderRange.lowerSlider.Value + 1;
                }

                tbRangeMaxVoltage.Text = (sliderRange.upperSlider.Value / 1000).ToString("0.####V");

                tbRangeMaxVoltage.BorderBrush = new SolidColorBrush(Colors.Gray);
                tbRangeMaxCurrent.BorderBrush = new SolidColorBrush(Colors.Gray);
            }else{

                tbRangeMaxVoltage.BorderBrush = new SolidColorBrush(Colors.Red);
            }

        }

        /// <summary>
        /// Current is converted to millivolts by halving: "10mA" gives 10 * 1000 / 2 = 5000,
        /// "500µA" gives 250, and a bare number is read as milliamps.
        /// </summary>
        private void tbRangeMinCurrent_LostFocus(object sender, RoutedEventArgs e)
        {
            double doubleVal = 0;
            double fixValue = 0;

            if (double.TryParse(tbRangeMinCurrent.Text.Replace("mA", "").Replace("µA", ""), out doubleVal))
            {
                if (tbRangeMinCurrent.Text.Contains("µA"))
                {
                    fixValue = doubleVal / 2;
                }
                else if (tbRangeMinCurrent.Text.Contains("mA"))
                {
                    fixValue = doubleVal *1000 / 2;
                }
                else
                {
                    fixValue = doubleVal *1000 / 2;
                }

                if (fixValue < sliderRange.upperSlider.Value)
                {
                    sliderRange.lowerSlider.Value = fixValue;
                }
                else
                {
                    sliderRange.lowerSlider.Value = sliderRange.upperSlider.Value - 1;
                }

                // Rewritten from the thumb, so a clamped value shows what was actually set: typing
                // 20mA with upper at 6000 leaves lower at 5999, shown as 11.998mA.
                tbRangeMinCurrent.Text = (sliderRange.lowerSlider.Value * 2 / 1000).ToString("0.####mA");

                tbRangeMinCurrent.BorderBrush = new SolidColorBrush(Colors.Gray);
                tbRangeMinVoltage.BorderBrush = new SolidColorBrush(Colors.Gray);
            }
            else
            {
                tbRangeMinCurrent.BorderBrush = new SolidColorBrush(Colors.Red);
            }
        }

        /// <summary>
        /// Mirror of the minimum current box, clamped to one millivolt above the lower thumb; for
        /// example, "20mA" gives 10000.
        /// </summary>
        private void tbRangeMaxCurrent_LostFocus(object sender, RoutedEventArgs e)
        {
            double doubleVal = 0;
            double fixValue = 0;

            if (double.TryParse(tbRangeMaxCurrent.Text.Replace("mA", "").Replace("µA", ""), out doubleVal))
            {
                if (tbRangeMaxCurrent.Text.Contains("µA"))
                {
                    fixValue = doubleVal / 2;
                }
                else if (tbRangeMaxCurrent.Text.Contains("mA"))
                {
                    fixValue = doubleVal * 1000 / 2;
                }
                else
                {
                    fixValue = doubleVal * 1000 / 2;
                }

                if (fixValue > sliderRange.lowerSlider.Value)
                {
                    sliderRange.upperSlider.Value = fixValue;
                }
                else
                {
                    sliderRange.upperSlider.Value = sliderRange.lowerSlider.Value + 1;
                }

                tbRangeMaxCurrent.Text = (sliderRange.upperSlider.Value * 2 / 1000).ToString("0.####mA");

                tbRangeMaxCurrent.BorderBrush = new SolidColorBrush(Colors.Gray);
                tbRangeMaxVoltage.BorderBrush = new SolidColorBrush(Colors.Gray);
            }
            else
            {
                tbRangeMaxCurrent.BorderBrush = new SolidColorBrush(Colors.Red);
            }
        }

        /// <summary>
        /// Second step of the animation chain: after the zoom finishes, the fade image is shown and
        /// played from frame 1. The Visibility check stops the chain if the control was hidden, for
        /// example by btBack_Click, while the zoom ran.
        /// </summary>
        private void ImageZoom_AnimationCompleted(object sender, RoutedEventArgs e)
        {
            if (Visibility == Visibility.Visible)
            {
                ImageZoom.Visibility = Visibility.Hidden;
                ImageFade.Visibility = Visibility.Visible;
                WpfAnimatedGif.ImageBehavior.GetAnimationController(ImageFade).GotoFrame(1);
                WpfAnimatedGif.ImageBehavior.GetAnimationController(ImageFade).Play();
            }
        }

        private void ImageFade_AnimationCompleted(object sender, RoutedEventArgs e)
        {
            // Third step: shows ImageOutput and plays it from frame 1. It runs only while the
            // control is visible and the previous step has already hidden the zoom image.
            if (Visibility == Visibility.Visible && ImageZoom.Visibility == Visibility.Hidden)
            {
                ImageFade.Visibility = Visibility.Hidden;
                ImageOutput.Visibility = Visibility.Visible;
                WpfAnimatedGif.ImageBehavior.GetAnimationController(ImageOutput).GotoFrame(1);
                WpfAnimatedGif.ImageBehavior.GetAnimationController(ImageOutput).Play();
            }
        }

        private void ImageOutput_AnimationCompleted(object sender, RoutedEventArgs e)
        {
            if (Visibility == Visibility.Visible && ImageFade.Visibility == Visibility.Hidden)
            {
                // Final step: once the output animation ends, while the fade image is hidden,
                // ImageOutput is disabled.
                ImageOutput.IsEnabled = false;
            }
        }

        /// <summary>
        /// Each time the control becomes visible, the chain restarts at its first step. Only the
        /// zoom image shows and plays from frame 1, while the fade and output images are paused so
        /// that a run left from the previous showing does not continue.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Visibility == Visibility.Visible)
            {
                ImageZoom.Visibility = Visibility.Visible;
                ImageFade.Visibility = Visibility.Hidden;
                ImageOutput.Visibility = Visibility.Hidden;

                //Start Image ZoomIn 
                WpfAnimatedGif.ImageBehavior.GetAnimationController(ImageZoom).GotoFrame(1);
                WpfAnimatedGif.ImageBehavior.GetAnimationController(ImageZoom).Play();

                WpfAnimatedGif.ImageBehavior.GetAnimationController(ImageFade).Pause();
                WpfAnimatedGif.ImageBehavior.GetAnimationController(ImageOutput).Pause();
            }
        }
    }
}

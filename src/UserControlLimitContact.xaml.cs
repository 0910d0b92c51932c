/*
 * Shows and edits the limit-contact settings of one of two device outputs, one row per sensor for
 * six sensors, and writes changed settings to the device over a serial connection. A caller passes
 * a limit element and its display name to setLimit, then calls updateData. updateData scales each
 * sensor's stored limits by 1/100 and fills the six child rows, collapsing rows whose sensor type
 * is inactive in AppObjects. Editing any row raises that row's change event, which shows the send
 * button. The send handler reads the six rows back and writes each sensor's active flag, then the
 * thresholds of each active sensor. On success it stores the updated element in AppObjects.Limit1
 * or Limit2, chosen by the display name.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace FeelConsumerTool
{
    /// <summary>
    /// Interaction logic for UserControlLimitContact.xaml
    /// </summary>
    public partial class UserControlLimitContact : UserControl
    {
        /// <summary>
        /// Limit element last passed to setLimit. updateData reads Sensors[0] to Sensors[5] from
        /// it, so it must be set and hold at least six sensor entries before updateData runs.
        /// </summary>
        MesstechnikCommunication.Internal_LimitElement_t Limit;
        /// <summary>
        /// Display name shown in the header label. btSend_Click also compares it with the exact
        /// text "Output 3 (Limit 1)" to pick channel 4 and Limit1; any other name selects channel 5
        /// and Limit2.
        /// </summary>
        string s_LimitName;

        public UserControlLimitContact()
        {
            // Builds the child rows declared in the XAML. They stay empty until setLimit and then
            // updateData have been called.
            InitializeComponent();
        }

        private void btBack_Click(object sender, RoutedEventArgs e)
        {
            // Hidden rather than Collapsed keeps the control's layout space. Nothing here clears
            // the stored limit or the row contents.
            Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Only stores the two values; nothing on screen changes until updateData is called.
        /// </summary>
        public void setLimit(MesstechnikCommunication.Internal_LimitElement_t l, string s_Name)
        {
            Limit = l;
            s_LimitName = s_Name;
        }

        public void updateData()
        {
            lLimitName.Content = s_LimitName;

            bool isActive;
            double lowerValue;
            double upperValue;
            bool bothOrUpperThreshold;
            bool checkOutsideOrInsideThresholds;

            // Each of the six blocks below follows one pattern, with Sensors index i mapping to
            // one row: 0 VOC, 1 temperature, 2 humidity, 3 pressure, 4 CO2, 5 flow. btSend_Click
            // writes the same index as the device sensor number.
            isActive = Limit.Sensors[0].b_Sensor_isActive;
            // Stored limits are integers in hundredths. Casting to double before dividing keeps
            // the fraction: 2150 becomes 21.5, where integer division would give 21.
            lowerValue = (double)Limit.Sensors[0].i16_lowerLimit / 100;
            upperValue = (double)Limit.Sensors[0].i16_upperLimit / 100;
            bothOrUpperThreshold = Limit.Sensors[0].b_BothOrUpperThreshold;
            checkOutsideOrInsideThresholds = Limit.Sensors[0].b_CheckOutsideOrInsideThresholds;
            // btSend_Click stores the i16_ limits it reads back from this row into Sensors without
            // scaling, so those values are in the same hundredths that are divided by 100 here.
            LimitVoc.setData(isActive, lowerValue, upperValue, bothOrUpperThreshold, checkOutsideOrInsideThresholds, "VOC-Sensor");
            // Row visibility follows the global sensor parameters, not this limit's own
            // b_Sensor_isActive flag. Collapsed removes the row from layout so the remaining rows
            // close up. btSend_Click reads all six rows whatever their visibility.
            if (AppObjects.VocParameters.isActive)
            {
                LimitVoc.Visibility = Visibility.Visible;
            }
            else
            {
                LimitVoc.Visibility = Visibility.Collapsed;
            }

            isActive = Limit.Sensors[1].b_Sensor_isActive;
            lowerValue = (double)Limit.Sensors[1].i16_lowerLimit / 100;
            upperValue = (double)Limit.Sensors[1].i16_upperLimit / 100;
            bothOrUpperThreshold = Limit.Sensors[1].b_BothOrUpperThreshold;
            checkOutsideOrInsideThresholds = Limit.Sensors[1].b_CheckOutsideOrInsideThresholds;
            LimitTemperatur.setData(isActive, lowerValue, upperValue, bothOrUpperThreshold, checkOutsideOrInsideThresholds, "Temperature-Sensor");
            if (AppObjects.TemperatureParameters.isActive)
            {
                LimitTemperatur.Visibility = Visibility.Visible;
            }
            else
            {
                LimitTemperatur.Visibility = Visibility.Collapsed;
            }

            isActive = Limit.Sensors[2].b_Sensor_isActive;
            lowerValue = (double)Limit.Sensors[2].i16_lowerLimit / 100;
            upperValue = (double)Limit.Sensors[2].i16_upperLimit / 100;
            bothOrUpperThreshold = Limit.Sensors[2].b_BothOrUpperThreshold;
            checkOutsideOrInsideThresholds = Limit.Sensors[2].b_CheckOutsideOrInsideThresholds;
            LimitHumidity.setData(isActive, lowerValue, upperValue, bothOrUpperThreshold, checkOutsideOrInsideThresholds, "Humidity-Sensor");
            if (AppObjects.HumidityParameters.isActive)
            {
                LimitHumidity.Visibility = Visibility.Visible;
            }
            else
            {
                LimitHumidity.Visibility = Visibility.Collapsed;
            }

            isActive = Limit.Sensors[3].b_Sensor_isActive;
            lowerValue = (double)Limit.Sensors[3].i16_lowerLimit / 100;
            upperValue = (double)Limit.Sensors[3].i16_upperLimit / 100;
            bothOrUpperThreshold = Limit.Sensors[3].b_BothOrUpperThreshold;
            checkOutsideOrInsideThresholds = Limit.Sensors[3].b_CheckOutsideOrInsideThresholds;
            LimitPressure.setData(isActive, lowerValue, upperValue, bothOrUpperThreshold, checkOutsideOrInsideThresholds, "Pressure-Sensor");
            if (AppObjects.PressureParameters.isActive)
            {
                LimitPressure.Visibility = Visibility.Visible;
            }
            else
            {
                LimitPressure.Visibility = Visibility.Collapsed;
            }

            isActive = Limit.Sensors[4].b_Sensor_isActive;
            lowerValue = (double)Limit.Sensors[4].i16_lowerLimit / 100;
            upperValue = (double)Limit.Sensors[4].i16_upperLimit / 100;
            bothOrUpperThreshold = Limit.Sensors[4].b_BothOrUpperThreshold;
            checkOutsideOrInsideThresholds = Limit.Sensors[4].b_CheckOutsideOrInsideThresholds;
            LimitCO2.setData(isActive, lowerValue, upperValue, bothOrUpperThreshold, checkOutsideOrInsideThresholds, "CO2-Sensor");
            if (AppObjects.Co2Parameters.isActive)
            {
                LimitCO2.Visibility = Visibility.Visible;
            }
            else
            {
                LimitCO2.Visibility = Visibility.Collapsed;
            }

            isActive = Limit.Sensors[5].b_Sensor_isActive;
            lowerValue = (double)Limit.Sensors[5].i16_lowerLimit / 100;
            upperValue = (double)Limit.Sensors[5].i16_upperLimit / 100;
            bothOrUpperThreshold = Limit.Sensors[5].b_BothOrUpperThreshold;
            checkOutsideOrInsideThresholds = Limit.Sensors[5].b_CheckOutsideOrInsideThresholds;
            LimitFlow.setData(isActive, lowerValue, upperValue, bothOrUpperThreshold, checkOutsideOrInsideThresholds, "Flow-Sensor");
            if (AppObjects.FlowParameters.isActive)
            {
                LimitFlow.Visibility = Visibility.Visible;
            }
            else
            {
                LimitFlow.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Sends the six rows in two passes over one connection. First comes one "LCS" write per
        /// sensor with its active flag, then one "LCV" write per active sensor with its thresholds.
        /// Each successful write is copied into newLimit, which is stored back into AppObjects at
        /// the end.
        /// </summary>
        private async void btSend_Click(object sender, RoutedEventArgs e)
        {
            // All rows are read before any await, so every write below uses the values on screen
            // at the moment of the click.
            MesstechnikCommunication.LimitContact_SensorConfig VocConfig = LimitVoc.getData();
            MesstechnikCommunication.LimitContact_SensorConfig TemperaturConfig = LimitTemperatur.getData();
            MesstechnikCommunication.LimitContact_SensorConfig HumidityConfig = LimitHumidity.getData();
            MesstechnikCommunication.LimitContact_SensorConfig PressureConfig = LimitPressure.getData();
            MesstechnikCommunication.LimitContact_SensorConfig CO2Config = LimitCO2.getData();
            MesstechnikCommunication.LimitContact_SensorConfig FlowConfig = LimitFlow.getData();

            uint limitChannel;
            MesstechnikCommunication.Internal_LimitElement_t newLimit;

            // Exact, case-sensitive match. Any other name, including null, takes the else branch
            // and uses channel 5 and Limit2.
            if (s_LimitName == "Output 3 (Limit 1)")
            {
                limitChannel = 4;
                newLimit = AppObjects.Limit1;
            }
            else
            {
                limitChannel = 5;
                newLimit = AppObjects.Limit2;
            }

            // With no port name set, the click does nothing: no connection, no write, and the send
            // button stays visible.
            if (AppObjects.SerialPortName != "")
            {
                try
                {
                    // Connect, every write and Disconnect run inside the try. An exception from
                    // any of them jumps to the catch and skips the remaining writes, the error
                    // count reset, Disconnect and the assignment back to AppObjects.
                    await AppObjects.Communication.Connect(AppObjects.SerialPortName, MesstechnikCommunication.BAUDRATE);

                    bool write_success = false;

                    // Busy retry loop: the write repeats while CommunicationWasBusy reports the
                    // last exchange as busy, sleeping WAITTIMEWHENBUSY before each retry. It ends
                    // only once an attempt finishes without the busy state, and write_success
                    // keeps that attempt's result.
                    do
                    {
                        // Arguments are command "LCS", the output channel (4 or 5), sensor index 0
                        // for VOC and the row's active flag.
                        write_success = await AppObjects.Communication.write_Payload_Data2("LCS", limitChannel, 0, VocConfig.b_Sensor_isActive, false);
                        if (MesstechnikCommunication.CommunicationWasBusy()) Thread.Sleep(MesstechnikCommunication.WAITTIMEWHENBUSY);
                    } while (MesstechnikCommunication.CommunicationWasBusy());

                    // The local copy follows the device only when the write succeeded; a failed
                    // write leaves the previous flag in newLimit.
                    if (write_success) newLimit.Sensors[0].b_Sensor_isActive = VocConfig.b_Sensor_isActive;

                    do
                    {
                        write_success = await AppObjects.Communication.write_Payload_Data2("LCS", limitChannel, 1, TemperaturConfig.b_Sensor_isActive, false);
                        if (MesstechnikCommunication.CommunicationWasBusy()) Thread.Sleep(MesstechnikCommunication.WAITTIMEWHENBUSY);
                    } while (MesstechnikCommunication.CommunicationWasBusy());

                    // Same pattern for temperature, sensor index 1.
                    if (write_success) newLimit.Sensors[1].b_Sensor_isActive = TemperaturConfig.b_Sensor_isActive;

                    do
                    {
                        write_success = await AppObjects.Communication.write_Payload_Data2("LCS", limitChannel, 2, HumidityConfig.b_Sensor_isActive, false);
                        if (MesstechnikCommunication.CommunicationWasBusy()) Thread.Sleep(MesstechnikCommunication.WAITTIMEWHENBUSY);
                    } while (MesstechnikCommunication.CommunicationWasBusy());

                    if (write_success) newLimit.Sensors[2].b_Sensor_isActive = HumidityConfig.b_Sensor_isActive;

                    do
                    {
                        write_success = await AppObjects.Communication.write_Payload_Data2("LCS", limitChannel, 3, PressureConfig.b_Sensor_isActive, false);
                        if (MesstechnikCommunication.CommunicationWasBusy()) Thread.Sleep(MesstechnikCommunication.WAITTIMEWHENBUSY);
                    } while (MesstechnikCommunication.CommunicationWasBusy());

                    if (write_success) newLimit.Sensors[3].b_Sensor_isActive = PressureConfig.b_Sensor_isActive;

                    do
                    {
                        write_success = await AppObjects.Communication.write_Payload_Data2("LCS", limitChannel, 4, CO2Config.b_Sensor_isActive, false);
                        if (MesstechnikCommunication.CommunicationWasBusy()) Thread.Sleep(MesstechnikCommunication.WAITTIMEWHENBUSY);
                    } while (MesstechnikCommunication.CommunicationWasBusy());

                    if (write_success) newLimit.Sensors[4].b_Sensor_isActive = CO2Config.b_Sensor_isActive;

                    do
                    {
                        write_success = await AppObjects.Communication.write_Payload_Data2("LCS", limitChannel, 5, FlowConfig.b_Sensor_isActive, false);
                        if (MesstechnikCommunication.CommunicationWasBusy()) Thread.Sleep(MesstechnikCommunication.WAITTIMEWHENBUSY);
                    } while (MesstechnikCommunication.CommunicationWasBusy());

                    // After this sixth write, write_success reflects only the flow flag write.
                    // Each LCV write below overwrites it again.
                    if (write_success) newLimit.Sensors[5].b_Sensor_isActive = FlowConfig.b_Sensor_isActive;

                    // Reused for each active sensor. Each block creates a fresh instance, so no
                    // field from the previous sensor carries into the next.
                    MesstechnikCommunication.Internal_LimitParameters_t InternalData;

                    // Thresholds are written only for sensors the row marks active. For an
                    // inactive sensor no LCV write happens, and newLimit keeps its old limits and
                    // mode flags.
                    if (VocConfig.b_Sensor_isActive)
                    {
                        InternalData = new MesstechnikCommunication.Internal_LimitParameters_t();
                        // The device limit number is the same channel used for the LCS writes,
                        // narrowed to byte; 4 and 5 fit unchanged.
                        InternalData.ui8_DeviceLimit = (byte)limitChannel;
                        InternalData.ui8_DeviceSensor = 0;
                        InternalData.b_CheckOutsideOrInsideThresholds = VocConfig.b_CheckOutsideOrInsideThresholds;
                        InternalData.b_BothOrUpperThresholds = VocConfig.b_BothOrUpperThreshold;

                        // Both-thresholds mode sends the row's lower and upper values as they are.
                        // Upper-only mode sends the row's single threshold, held in its
                        // i16_lowerLimit, as the upper bound, with -10000 as the lower bound.
                        // Example: row lower 2500 in upper-only mode sends (-10000, 2500), which
                        // updateData later shows as -100 and 25.
                        if (InternalData.b_BothOrUpperThresholds)
                        {
                            InternalData.i16_lowerLimit = VocConfig.i16_lowerLimit;
                            InternalData.i16_upperLimit = VocConfig.i16_upperLimit;
                        }
                        else
                        {
                            InternalData.i16_lowerLimit = -10000;
                            InternalData.i16_upperLimit = VocConfig.i16_lowerLimit;
                        }

                        do
                        {
                            // Same busy retry pattern as the LCS writes, here with command "LCV"
                            // and the whole parameter record.
                            write_success = await AppObjects.Communication.write_Payload_LimitParameters("LCV", InternalData, false);
                            if (MesstechnikCommunication.CommunicationWasBusy()) Thread.Sleep(MesstechnikCommunication.WAITTIMEWHENBUSY);
                        } while (MesstechnikCommunication.CommunicationWasBusy());

                        if (write_success)
                        {
                            // The local copy keeps the pair that was sent, -10000 and the threshold
                            // in upper-only mode, as the device sends it back and updateData reads
                            // it.
                            newLimit.Sensors[0].i16_lowerLimit = InternalData.i16_lowerLimit;
                            newLimit.Sensors[0].i16_upperLimit = InternalData.i16_upperLimit;
                            newLimit.Sensors[0].b_CheckOutsideOrInsideThresholds = VocConfig.b_CheckOutsideOrInsideThresholds;
                            newLimit.Sensors[0].b_BothOrUpperThreshold = VocConfig.b_BothOrUpperThreshold;
                        }
                    }

                    // Same as the VOC block, for temperature with device sensor 1.
                    if (TemperaturConfig.b_Sensor_isActive)
                    {
                        InternalData = new MesstechnikCommunication.Internal_LimitParameters_t();
                        InternalData.ui8_DeviceLimit = (byte)limitChannel;
                        InternalData.ui8_DeviceSensor = 1;
                        InternalData.b_CheckOutsideOrInsideThresholds = TemperaturConfig.b_CheckOutsideOrInsideThresholds;
                        InternalData.b_BothOrUpperThresholds = TemperaturConfig.b_BothOrUpperThreshold;

                        if (InternalData.b_BothOrUpperThresholds)
                        {
                            InternalData.i16_lowerLimit = TemperaturConfig.i16_lowerLimit;
                            InternalData.i16_upperLimit = TemperaturConfig.i16_upperLimit;
                        }
                        else
                        {
                            InternalData.i16_lowerLimit = -10000;
                            InternalData.i16_upperLimit = TemperaturConfig.i16_lowerLimit;
                        }

                        do
                        {
                            write_success = await AppObjects.Communication.write_Payload_LimitParameters("LCV", InternalData, false);
                            if (MesstechnikCommunication.CommunicationWasBusy()) Thread.Sleep(MesstechnikCommunication.WAITTIMEWHENBUSY);
                        } while (MesstechnikCommunication.CommunicationWasBusy());

                        if (write_success)
                        {
                            newLimit.Sensors[1].i16_lowerLimit = InternalData.i16_lowerLimit;
                            newLimit.Sensors[1].i16_upperLimit = InternalData.i16_upperLimit;
                            newLimit.Sensors[1].b_CheckOutsideOrInsideThresholds = TemperaturConfig.b_CheckOutsideOrInsideThresholds;
                            newLimit.Sensors[1].b_BothOrUpperThreshold = TemperaturConfig.b_BothOrUpperThreshold;
                        }
                    }

                    // Same as the VOC block, for humidity with device sensor 2.
                    if (HumidityConfig.b_Sensor_isActive)
                    {
                        InternalData = new MesstechnikCommunication.Internal_LimitParameters_t();
                        InternalData.ui8_DeviceLimit = (byte)limitChannel;
                        InternalData.ui8_DeviceSensor = 2;
                        InternalData.b_CheckOutsideOrInsideThresholds = HumidityConfig.b_CheckOutsideOrInsideThresholds;
                        InternalData.b_BothOrUpperThresholds = HumidityConfig.b_BothOrUpperThreshold;

                        if (InternalData.b_BothOrUpperThresholds)
                        {
                            InternalData.i16_lowerLimit = HumidityConfig.i16_lowerLimit;
                            InternalData.i16_upperLimit = HumidityConfig.i16_upperLimit;
                        }
                        else
                        {
                            InternalData.i16_lowerLimit = -10000;
                            InternalData.i16_upperLimit = HumidityConfig.i16_lowerLimit;
                        }

                        do
                        {
                            write_success = await AppObjects.Communication.write_Payload_LimitParameters("LCV", InternalData, false);
                            if (MesstechnikCommunication.CommunicationWasBusy()) Thread.Sleep(MesstechnikCommunication.WAITTIMEWHENBUSY);
                        } while (MesstechnikCommunication.CommunicationWasBusy());

                        if (write_success)
                        {
                            newLimit.Sensors[2].i16_lowerLimit = InternalData.i16_lowerLimit;
                            newLimit.Sensors[2].i16_upperLimit = InternalData.i16_upperLimit;
                            newLimit.Sensors[2].b_CheckOutsideOrInsideThresholds = HumidityConfig.b_CheckOutsideOrInsideThresholds;
                            newLimit.Sensors[2].b_BothOrUpperThreshold = HumidityConfig.b_BothOrUpperThreshold;
                        }
                    }

                    // Same as the VOC block, for pressure with device sensor 3.
                    if (PressureConfig.b_Sensor_isActive)
                    {
                        InternalData = new MesstechnikCommunication.Internal_LimitParameters_t();
                        InternalData.ui8_DeviceLimit = (byte)limitChannel;
                        InternalData.ui8_DeviceSensor = 3;
                        InternalData.b_CheckOutsideOrInsideThresholds = PressureConfig.b_CheckOutsideOrInsideThresholds;
                        InternalData.b_BothOrUpperThresholds = PressureConfig.b_BothOrUpperThreshold;

                        if (InternalData.b_BothOrUpperThresholds)
                        {
                            InternalData.i16_lowerLimit = PressureConfig.i16_lowerLimit;
                            InternalData.i16_upperLimit = PressureConfig.i16_upperLimit;
                        }
                        else
                        {
                            InternalData.i16_lowerLimit = -10000;
                            InternalData.i16_upperLimit = PressureConfig.i16_lowerLimit;
                        }

                        do
                        {
                            write_success = await AppObjects.Communication.write_Payload_LimitParameters("LCV", InternalData, false);
                            if (MesstechnikCommunication.CommunicationWasBusy()) Thread.Sleep(MesstechnikCommunication.WAITTIMEWHENBUSY);
                        } while (MesstechnikCommunication.CommunicationWasBusy());


                        if (write_success)
                        {
                            newLimit.Sensors[3].i16_lowerLimit = InternalData.i16_lowerLimit;
                            newLimit.Sensors[3].i16_upperLimit = InternalData.i16_upperLimit;
                            newLimit.Sensors[3].b_CheckOutsideOrInsideThresholds = PressureConfig.b_CheckOutsideOrInsideThresholds;
                            newLimit.Sensors[3].b_BothOrUpperThreshold = PressureConfig.b_BothOrUpperThreshold;
                        }
                    }

                    // Same as the VOC block, for CO2 with device sensor 4.
                    if (CO2Config.b_Sensor_isActive)
                    {
                        InternalData = new MesstechnikCommunication.Internal_LimitParameters_t();
                        InternalData.ui8_DeviceLimit = (byte)limitChannel;
                        InternalData.ui8_DeviceSensor = 4;
                        InternalData.b_CheckOutsideOrInsideThresholds = CO2Config.b_CheckOutsideOrInsideThresholds;
                        InternalData.b_BothOrUpperThresholds = CO2Config.b_BothOrUpperThreshold;

                        if (InternalData.b_BothOrUpperThresholds)
                        {
                            InternalData.i16_lowerLimit = CO2Config.i16_lowerLimit;
                            InternalData.i16_upperLimit = CO2Config.i16_upperLimit;
                        }
                        else
                        {
                            InternalData.i16_lowerLimit = -10000;
                            InternalData.i16_upperLimit = CO2Config.i16_lowerLimit;
                        }

                        do
                        {
                            write_success = await AppObjects.Communication.write_Payload_LimitParameters("LCV", InternalData, false);
                            if (MesstechnikCommunication.CommunicationWasBusy()) Thread.Sleep(MesstechnikCommunication.WAITTIMEWHENBUSY);
                        } while (MesstechnikCommunication.CommunicationWasBusy());

                        if (write_success)
                        {
                            newLimit.Sensors[4].i16_lowerLimit = InternalData.i16_lowerLimit;
                            newLimit.Sensors[4].i16_upperLimit = InternalData.i16_upperLimit;
                            newLimit.Sensors[4].b_CheckOutsideOrInsideThresholds = CO2Config.b_CheckOutsideOrInsideThresholds;
                            newLimit.Sensors[4].b_BothOrUpperThreshold = CO2Config.b_BothOrUpperThreshold;
                        }
                    }

                    // Same as the VOC block, for flow with device sensor 5.
                    if (FlowConfig.b_Sensor_isActive)
                    {
                        InternalData = new MesstechnikCommunication.Internal_LimitParameters_t();
                        InternalData.ui8_DeviceLimit = (byte)limitChannel;
                        InternalData.ui8_DeviceSensor = 5;
                        InternalData.b_CheckOutsideOrInsideThresholds = FlowConfig.b_CheckOutsideOrInsideThresholds;
                        InternalData.b_BothOrUpperThresholds = FlowConfig.b_BothOrUpperThreshold;

                        if (InternalData.b_BothOrUpperThresholds)
                        {
                            InternalData.i16_lowerLimit = FlowConfig.i16_lowerLimit;
                            InternalData.i16_upperLimit = FlowConfig.i16_upperLimit;
                        }
                        else
                        {
                            InternalData.i16_lowerLimit = -10000;
                            InternalData.i16_upperLimit = FlowConfig.i16_lowerLimit;
                        }

                        do
                        {
                            write_success = await AppObjects.Communication.write_Payload_LimitParameters("LCV", InternalData, false);
                            if (MesstechnikCommunication.CommunicationWasBusy()) Thread.Sleep(MesstechnikCommunication.WAITTIMEWHENBUSY);
                        } while (MesstechnikCommunication.CommunicationWasBusy());

                        if (write_success)
                        {
                            newLimit.Sensors[5].i16_lowerLimit = InternalData.i16_lowerLimit;
                            newLimit.Sensors[5].i16_upperLimit = InternalData.i16_upperLimit;
                            newLimit.Sensors[5].b_CheckOutsideOrInsideThresholds = FlowConfig.b_CheckOutsideOrInsideThresholds;
                            newLimit.Sensors[5].b_BothOrUpperThreshold = FlowConfig.b_BothOrUpperThreshold;
                        }
                    }

                    // write_success here holds the result of whichever write ran last. That is the
                    // LCV write of the highest-indexed active sensor, or the flow LCS write when
                    // no sensor is active. Only that result decides whether the send button is
                    // hidden and newLimit is stored back.
                    if (write_success)
                    {
                        btSend.Visibility = Visibility.Collapsed;

                        // Same name test as above, so newLimit goes back to the global element it
                        // was taken from.
                        if (s_LimitName == "Output 3 (Limit 1)")
                        {
                            AppObjects.Limit1 = newLimit;
                        }
                        else
                        {
                            AppObjects.Limit2 = newLimit;
                        }
                    }

                    // Reached only when no exception was thrown, whether or not the writes
                    // reported success.
                    AppObjects.CommunicationErrorCount = 0;

                    await AppObjects.Communication.Disconnect();
                }
                catch (Exception ex)
                {
                    // The exception message goes to the shared error handler; the send button
                    // stays visible, so the user can try again.
                    AppObjects.CommunicationError(ex.Message);
                }
            }
        }

        /// <summary>
        /// Any edit in a row shows the send button again. A send whose last write succeeds hides
        /// it, so the button stays visible after an edit until such a send.
        /// </summary>
        private void LimitVoc_ValueChangendEvent(object sender, EventArgs e)
        {
            btSend.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Same as for the VOC row.
        /// </summary>
        private void LimitTemperatur_ValueChangendEvent(object sender, EventArgs e)
        {
            btSend.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Same as for the VOC row.
        /// </summary>
        private void LimitHumidity_ValueChangendEvent(object sender, EventArgs e)
        {
            btSend.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Same as for the VOC row.
        /// </summary>
        private void LimitPressure_ValueChangendEvent(object sender, EventArgs e)
        {
            btSend.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Same as for the VOC row.
        /// </summary>
        private void LimitCO2_ValueChangendEvent(object sender, EventArgs e)
        {
            btSend.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Same as for the VOC row.
        /// </summary>
        private void LimitFlow_ValueChangendEvent(object sender, EventArgs e)
        {
            btSend.Visibility = Visibility.Visible;
        }
    }
}

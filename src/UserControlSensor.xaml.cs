using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace FeelConsumerTool
{
    /// <summary>
    /// Detail view of one sensor: shows what readSensorData read and, while shown, the live value.
    /// </summary>
    public partial class UserControlSensor : UserControl
    {
        SensorParameters_t Sensor;

        // Reads the live value once a second while automated reading is started.
        private DispatcherTimer dispatcherTimer = new DispatcherTimer();

        public UserControlSensor()
        {
            InitializeComponent();

            dispatcherTimer.Tick += dispatcherTimer_Tick_Async;
            dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
        }

        public void setSensorName(string s)
        {
            lSensorName.Content = s;
        }

        /// <summary>
        /// Only stores the parameters, because readSensorData calls it off the UI thread.
        /// updateData shows them.
        /// </summary>
        public void setSensor(SensorParameters_t s)
        {
            Sensor = s;
        }

        /// <summary>
        /// Needs the parameters of a fitted sensor, because the ranges are indexed without a null
        /// check.
        /// </summary>
        public void updateData()
        {
            SensorBar.setMinMax(Sensor.fAr_CustomerMeassuringRange[0], Sensor.fAr_CustomerMeassuringRange[1]);
            SensorBar.setValue(Sensor.f_MessuredValue);
            SensorBar.lUnit.Content = Sensor.st_CustomerUnit;

            lBaseRange.Content = Sensor.fAr_BaseMeassuringRange[0] + " to " + Sensor.fAr_BaseMeassuringRange[1] + " " + Sensor.st_BaseUnit;
            lCustomerRange.Content = Sensor.fAr_CustomerMeassuringRange[0] + " to " + Sensor.fAr_CustomerMeassuringRange[1] + " " + Sensor.st_CustomerUnit;
            lTimeConstant.Content = Sensor.ui32_TimeConstant.ToString();

            // The flow values are read only for the flow sensor, so only its view shows them.
            if (Sensor.sensorTyp == Sensor_List_t.flowSensor)
            {
                lKFactor.Content = Sensor.f_kFaktor.ToString();
                lAbsPressure.Content = Sensor.f_absPressure.ToString();
                lTemperature.Content = Sensor.f_Temperature.ToString();
                lCrossSectionalArea.Content = Sensor.f_crossSectionalArea.ToString();
                if (Sensor.e_CalculationFormular == flowSensor_CalculationFormular_t.CalculationFormular_Simple)
                {
                    lCalculationFormular.Content = "Simple";
                }
                else
                {
                    lCalculationFormular.Content = "Advanced";
                }
                lLowFlowSuppression.Content = Sensor.f_lowFlowSuppression + " " + Sensor.st_CustomerUnit;
                gFlow.Visibility = Visibility.Visible;
            }
            else
            {
                gFlow.Visibility = Visibility.Collapsed;
            }
        }

        public void startAutomatedReading()
        {
            dispatcherTimer.Start();
        }

        public void stopAutomatedReading()
        {
            dispatcherTimer.Stop();
        }

        private async void dispatcherTimer_Tick_Async(object? sender, EventArgs e)
        {
            // All six views run a timer, but only the shown view of a fitted sensor reads.
            if (IsVisible && Sensor.isActive && AppObjects.SerialPortName != "")
            {
                try
                {
                    await AppObjects.Communication.Connect(AppObjects.SerialPortName, MesstechnikCommunication.BAUDRATE);
                    InternalSensorProcessDataFloat_t s_MeasuredData = await AppObjects.Communication.read_Payload_SensorProcessDataFloat("SMR", Sensor.sensorTyp, false);
                    await AppObjects.Communication.Disconnect();
                    AppObjects.CommunicationErrorCount = 0;

                    Sensor.f_MessuredValue = s_MeasuredData.f_data;
                    SensorBar.setValue(s_MeasuredData.f_data);
                    SensorBar.lUnit.Content = UnitConverter.AsciiToUnitText(s_MeasuredData.st_unit);
                }
                catch (Exception ex)
                {
                    AppObjects.CommunicationError(ex.Message);
                }
            }
        }

        private void btBack_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Hidden;
        }
    }
}

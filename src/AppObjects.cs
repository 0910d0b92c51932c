/*
 * Keeps program-wide state in static properties that any code can read or replace: the main
 * window, the communication object, the serial port name, and parameter sets for the device, the
 * display, six sensors, five outputs and two limits. CommunicationError disconnects the shared
 * communication object and counts the failure. Nothing here initialises these properties.
 */
using System;


namespace FeelConsumerTool
{
    public class AppObjects
    {

        /// <summary>
        /// Starts at zero and is raised only by CommunicationError, after the disconnect has
        /// finished.
        /// </summary>
        public static int CommunicationErrorCount { get; set; }
        public static MainWindow MainWindow { get; set; }
        public static MesstechnikCommunication Communication { get; set; }
        public static string SerialPortName { get; set; }
        public static DeviceParameters_t DeviceParameters { get; set; }
        public static DisplayParameters_t DisplaySettings { get; set; }
        public static SensorParameters_t VocParameters { get; set; }
        public static SensorParameters_t HumidityParameters { get; set; }
        public static SensorParameters_t TemperatureParameters { get; set; }
        public static SensorParameters_t PressureParameters { get; set; }
        public static SensorParameters_t Co2Parameters { get; set; }
        public static SensorParameters_t FlowParameters { get; set; }
        public static OutputParameters_t Output1 { get; set; }
        public static OutputParameters_t Output2 { get; set; }
        public static OutputParameters_t Output3 { get; set; }
        public static OutputParameters_t Output4 { get; set; }
        public static OutputParameters_t Output5 { get; set; }
        public static MesstechnikCommunication.Internal_LimitElement_t Limit1 { get; set; }
        public static MesstechnikCommunication.Internal_LimitElement_t Limit2 { get; set; }


        /// <summary>
        /// Callers cannot await this method. Communication must be set first. If Disconnect throws,
        /// the count is not increased.
        /// </summary>
        public static async void CommunicationError(string ErrorText)
        {
            await Communication.Disconnect();
            CommunicationErrorCount++;
        }
    }
}

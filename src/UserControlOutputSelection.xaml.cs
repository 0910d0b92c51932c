/*
 * Lays out the five analog output buttons and the two limit contact buttons of a WPF control, and
 * writes the sensor chosen for an output back to the device over a serial connection.
 * readOutputData reads the sources, mounted flags, ranges, units and limit contacts in one
 * connection, then stores them in AppObjects and in the detail controls. addOutputButtons runs on
 * Grid load and through reloadOutputButtons; it uses the activeOutputs flags and the mounted flags
 * to show buttons, offers a source entry for each active sensor, and flags active sensors that
 * feed no output. The limit buttons only appear after readOutputData has set activeOutputs and the
 * layout is rebuilt. A source change sends all five sources to the device and keeps the new one in
 * AppObjects only if the write succeeds.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FeelConsumerTool.UserControlls.UserInterfaces;

namespace FeelConsumerTool {
    
    
    /// <summary>
    /// UserControlOutputSelection
    /// </summary>
    public partial class UserControlOutputSelection : UserControl {
        /// <summary>
        /// Says whether limit contact 1 or 2 is active. These flags decide whether Output 3 or
        /// Output 4 gives way to its limit button. Only the constructor and readOutputData set
        /// them.
        /// </summary>
        private UserControlOutputSelection.ActiveOutputs activeOutputs;

        public UserControlOutputSelection() {
            InitializeComponent();
            // Both start false, so Output 3 and Output 4 show as plain outputs until the device
            // reports an active limit contact.
            activeOutputs = new ActiveOutputs { Limit1 = false, Limit2 = false };
            UserControlOutput1.setOutputName("Output 1");
            UserControlOutput2.setOutputName("Output 2");
            UserControlOutput3.setOutputName("Output 3");
            UserControlOutput4.setOutputName("Output 4");
            UserControlOutput5.setOutputName("Output 5");
            // The limit buttons get fixed labels and a fixed limit icon, because they stand in for
            // Output 3 and Output 4 rather than showing a sensor.
            btLimit1.setOutputText("Output 3");
            btLimit1.setSource("(Limit 1)");
            btLimit1.setImage(FindResource("IconLimit") as ImageSource);
            btLimit2.setOutputText("Output 4");
            btLimit2.setSource("(Limit 2)");
            btLimit2.setImage(FindResource("IconLimit") as ImageSource);
        }

        /// <summary>
        /// Returns all five output buttons, including collapsed ones, so every button gets the same
        /// list of source entries.
        /// </summary>
        private UserControllOutputButton[] outputButtons() {
            return new[] { btOutput1, btOutput2, btOutput3, btOutput4, btOutput5 };
        }

        /// <summary>
        /// Maps a sensor to its icon resource key. Any value not listed, such as
        /// NotImplementedSensor, gets IconNoSensor. FindResource throws if a key is missing from
        /// the resources, and the as-cast yields null if the resource is not an ImageSource.
        /// </summary>
        private ImageSource getSensorImage(MesstechnikCommunication.Sensor_List_t sensor) {
            string resourceKey;
            switch (sensor) {
            case MesstechnikCommunication.Sensor_List_t.VOCSensor:
                resourceKey = "IconVoc";
                break;
            case MesstechnikCommunication.Sensor_List_t.TemperatureSensor:
                resourceKey = "IconTemperature";
                break;
            case MesstechnikCommunication.Sensor_List_t.HumiditySensor:
                resourceKey = "IconHumidity";
                break;
            case MesstechnikCommunication.Sensor_List_t.DigitalPressureSensorSMI:
                resourceKey = "IconPressure";
                break;
            case MesstechnikCommunication.Sensor_List_t.CO2SensorEE895:
                resourceKey = "IconCo2";
                break;
            case MesstechnikCommunication.Sensor_List_t.flowSensor:
                resourceKey = "IconFlow";
                break;
            default:
                resourceKey = "IconNoSensor";
                break;
            }
            return FindResource(resourceKey) as ImageSource;
        }

        private void addOutputButtons() {
            // These visibility pairs are set before the mounted checks below, so a limit button is
            // visible only while its flag is true and its output button is hidden at that time.
            btOutput3.Visibility = activeOutputs.Limit1 ? Visibility.Collapsed : Visibility.Visible;
            btLimit1.Visibility = activeOutputs.Limit1 ? Visibility.Visible : Visibility.Collapsed;
            btOutput4.Visibility = activeOutputs.Limit2 ? Visibility.Collapsed : Visibility.Visible;
            btLimit2.Visibility = activeOutputs.Limit2 ? Visibility.Visible : Visibility.Collapsed;

            // An output that is not mounted is collapsed; Output 3 and Output 4 stay collapsed
            // while their limit contact replaces them.
            showOutputButton(btOutput1, AppObjects.Output1, "Output 1");
            showOutputButton(btOutput2, AppObjects.Output2, "Output 2");
            if (!activeOutputs.Limit1) {
                showOutputButton(btOutput3, AppObjects.Output3, "Output 3");
            }
            if (!activeOutputs.Limit2) {
                showOutputButton(btOutput4, AppObjects.Output4, "Output 4");
            }
            showOutputButton(btOutput5, AppObjects.Output5, "Output 5");

            checkOutputSources();
        }

        /// <summary>
        /// An output that is not mounted is collapsed and returns early, so its text, source and
        /// icon stay as they were. A mounted output takes its label, source and icon from
        /// output.Sensor.
        /// </summary>
        private void showOutputButton(UserControllOutputButton button, OutputParameters_t output, string outputText) {
            if (!output.isMounted) {
                button.Visibility = Visibility.Collapsed;
                return;
            }
            button.Visibility = Visibility.Visible;
            button.setOutputText(outputText);
            button.setSource(output.Sensor);
            button.setImage(getSensorImage(output.Sensor));
        }

        /// <summary>
        /// Offers a source entry for each active sensor in this fixed order: VOC, flow, pressure,
        /// CO2, temperature, humidity. It then refreshes the warning about active sensors that feed
        /// no output.
        /// </summary>
        private void checkOutputSources() {
            if (AppObjects.VocParameters.isActive) {
                addSourceButtons(MesstechnikCommunication.Sensor_List_t.VOCSensor);
            }
            if (AppObjects.FlowParameters.isActive) {
                addSourceButtons(MesstechnikCommunication.Sensor_List_t.flowSensor);
            }
            if (AppObjects.PressureParameters.isActive) {
                addSourceButtons(MesstechnikCommunication.Sensor_List_t.DigitalPressureSensorSMI);
            }
            if (AppObjects.Co2Parameters.isActive) {
                addSourceButtons(MesstechnikCommunication.Sensor_List_t.CO2SensorEE895);
            }
            if (AppObjects.TemperatureParameters.isActive) {
                addSourceButtons(MesstechnikCommunication.Sensor_List_t.TemperatureSensor);
            }
            if (AppObjects.HumidityParameters.isActive) {
                addSourceButtons(MesstechnikCommunication.Sensor_List_t.HumiditySensor);
            }
            // This entry is added whether or not any sensor is active; getSensorImage shows it
            // with IconNoSensor.
            addSourceButtons(MesstechnikCommunication.Sensor_List_t.NotImplementedSensor);
            checkSensorsWithNoOutput();
        }

        private void addSourceButtons(MesstechnikCommunication.Sensor_List_t sensor) {
            foreach (UserControllOutputButton button in outputButtons()) {
                button.addSourceButton(sensor);
            }
        }

        /// <summary>
        /// The layout is built on load from the current AppObjects state and activeOutputs.
        /// </summary>
        private void Grid_Loaded(object sender, RoutedEventArgs e) {
            addOutputButtons();
        }

        /// <summary>
        /// Each detail control refreshes its data before it is shown, so it shows what was last
        /// stored through setOutput.
        /// </summary>
        private void btOutput1_Click(object sender, RoutedEventArgs e) {
            UserControlOutput1.updateData();
            UserControlOutput1.Visibility = Visibility.Visible;
        }

        private void btOutput2_Click(object sender, RoutedEventArgs e) {
            UserControlOutput2.updateData();
            UserControlOutput2.Visibility = Visibility.Visible;
        }

        private void btOutput3_Click(object sender, RoutedEventArgs e) {
            UserControlOutput3.updateData();
            UserControlOutput3.Visibility = Visibility.Visible;
        }

        private void btOutput4_Click(object sender, RoutedEventArgs e) {
            UserControlOutput4.updateData();
            UserControlOutput4.Visibility = Visibility.Visible;
        }

        private void btOutput5_Click(object sender, RoutedEventArgs e) {
            UserControlOutput5.updateData();
            UserControlOutput5.Visibility = Visibility.Visible;
        }

        private void btLimit1_Click(object sender, RoutedEventArgs e) {
            UserControlLimitContact1.updateData();
            UserControlLimitContact1.Visibility = Visibility.Visible;
        }

        private void btLimit2_Click(object sender, RoutedEventArgs e) {
            UserControlLimitContact2.updateData();
            UserControlLimitContact2.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Does nothing when no serial port name is set. The steps are to connect, read the
        /// sources, mounted flags, ranges and units of every output, read both limit contacts,
        /// store the results, and disconnect. The results go into AppObjects and activeOutputs only
        /// after every read has completed. An exception skips those steps and the error-count
        /// reset, and its message goes to AppObjects.CommunicationError.
        /// </summary>
        public async Task readOutputData() {
            if (AppObjects.SerialPortName != "") {
                try {
                    OutputParameters_t[] outputs = {
                        AppObjects.Output1, AppObjects.Output2, AppObjects.Output3, AppObjects.Output4, AppObjects.Output5
                    };
                    MesstechnikCommunication.AnalogOutput_List_t[] channels = {
                        MesstechnikCommunication.AnalogOutput_List_t.Output1,
                        MesstechnikCommunication.AnalogOutput_List_t.Output2,
                        MesstechnikCommunication.AnalogOutput_List_t.Output3,
                        MesstechnikCommunication.AnalogOutput_List_t.Output4,
                        MesstechnikCommunication.AnalogOutput_List_t.Output5
                    };
                    // Pairs output i with channel i, so outputs[0] is Output1, and so on up to
                    // outputs[4], which is Output5.
                    for (int i = 0; i < outputs.Length; i++) {
                        outputs[i].Output = channels[i];
                    }

                    await AppObjects.Communication.Connect(AppObjects.SerialPortName, MesstechnikCommunication.BAUDRATE);

                    // One "OCS" request at index 0 returns the sources of all five outputs.
                    // Element i is cast to the sensor enum for output i, so the reply must hold at
                    // least five values.
                    MesstechnikCommunication.InternalData_Outputs_t sources = await AppObjects.Communication.read_Payload_DataOutput("OCS", 0u, false);
                    for (int i = 0; i < outputs.Length; i++) {
                        outputs[i].Sensor = (MesstechnikCommunication.Sensor_List_t)sources.i32Ar_Data[i];
                    }

                    for (int i = 0; i < outputs.Length; i++) {
                        // One "OCa" request per output index from 0 to 4. Any non-zero reply marks
                        // that output as mounted.
                        outputs[i].isMounted = await AppObjects.Communication.read_Payload_Data("OCa", (uint)i, false) != 0;
                    }

                    for (int i = 0; i < outputs.Length; i++) {
                        // Measuring range and unit are read per channel with "OCD", using the
                        // channel value and not the loop index.
                        MesstechnikCommunication.Internal_Data_AnalogOut_t analogOut = await AppObjects.Communication.read_Payload_AnalogOut("OCD", channels[i], false);
                        outputs[i].i32Ar_MeassuringRange = analogOut.i32Ar_outputRange;
                        outputs[i].st_Unit = analogOut.s_Unit;
                    }

                    // Limit contact 1 is read on channel 4 and limit contact 2 on channel 5.
                    MesstechnikCommunication.Internal_LimitElement_t limit1 = await readLimitContact(4u);
                    MesstechnikCommunication.Internal_LimitElement_t limit2 = await readLimitContact(5u);

                    AppObjects.Output1 = outputs[0];
                    AppObjects.Output2 = outputs[1];
                    AppObjects.Output3 = outputs[2];
                    AppObjects.Output4 = outputs[3];
                    AppObjects.Output5 = outputs[4];
                    AppObjects.Limit1 = limit1;
                    AppObjects.Limit2 = limit2;
                    // Only the flags are updated here and the buttons are not rearranged, so the
                    // new limit state shows after reloadOutputButtons or the next Grid load.
                    activeOutputs.Limit1 = limit1.b_LimitisActive;
                    activeOutputs.Limit2 = limit2.b_LimitisActive;

                    UserControlOutput1.setOutput(AppObjects.Output1);
                    UserControlOutput2.setOutput(AppObjects.Output2);
                    UserControlOutput3.setOutput(AppObjects.Output3);
                    UserControlOutput4.setOutput(AppObjects.Output4);
                    UserControlOutput5.setOutput(AppObjects.Output5);
                    // The label passed in ties each limit contact to the output it replaces.
                    UserControlLimitContact1.setLimit(limit1, "Output 3 (Limit 1)");
                    UserControlLimitContact2.setLimit(limit2, "Output 4 (Limit 2)");

                    await AppObjects.Communication.Disconnect();
                    // The error counter is reset only after a full read cycle ends without an
                    // exception.
                    AppObjects.CommunicationErrorCount = 0;
                } catch (Exception ex) {
                    AppObjects.CommunicationError(ex.Message);
                }
            }
        }

        /// <summary>
        /// Sensors is always allocated with NUMBER_OF_SENSORS entries, even when the contact is
        /// inactive, so callers can index it. Entries that are never read keep their default values
        /// (false and zero). For each sensor, an "LCS" query gives the active flag, and only active
        /// sensors get their thresholds read with "LCV".
        /// </summary>
        private async Task<MesstechnikCommunication.Internal_LimitElement_t> readLimitContact(uint limitChannel) {
            MesstechnikCommunication.Internal_LimitElement_t limit = default(MesstechnikCommunication.Internal_LimitElement_t);
            limit.Sensors = new MesstechnikCommunication.LimitContact_SensorConfig[MesstechnikCommunication.NUMBER_OF_SENSORS];
            // Any non-zero "LCL" reply means the contact is active. For an inactive contact, no
            // per-sensor query is sent.
            limit.b_LimitisActive = await AppObjects.Communication.read_Payload_Data("LCL", limitChannel, false) != 0;
            if (limit.b_LimitisActive) {
                for (uint sensor = 0u; sensor < MesstechnikCommunication.NUMBER_OF_SENSORS; sensor++) {
                    limit.Sensors[sensor].b_Sensor_isActive = await AppObjects.Communication.read_Payload_Data2("LCS", limitChannel, sensor, false);
                    if (limit.Sensors[sensor].b_Sensor_isActive) {
                        MesstechnikCommunication.Internal_LimitParameters_t parameters = await AppObjects.Communication.read_Payload_LimitParameters("LCV", limitChannel, sensor, false);
                        // The active flag is kept only if the device reports the same sensor index
                        // as the loop. For example, at sensor 2 a reported ui8_DeviceSensor of 2
                        // stays active, but 3 clears the flag. The thresholds are copied either
                        // way.
                        limit.Sensors[sensor].b_Sensor_isActive = parameters.ui8_DeviceSensor == sensor;
                        limit.Sensors[sensor].i16_lowerLimit = parameters.i16_lowerLimit;
                        limit.Sensors[sensor].i16_upperLimit = parameters.i16_upperLimit;
                        limit.Sensors[sensor].b_CheckOutsideOrInsideThresholds = parameters.b_CheckOutsideOrInsideThresholds;
                        limit.Sensors[sensor].b_BothOrUpperThreshold = parameters.b_BothOrUpperThresholds;
                    }
                }
            }
            return limit;
        }

        /// <summary>
        /// Public way to rebuild the button layout after the output or limit state has changed, for
        /// example after readOutputData.
        /// </summary>
        public void reloadOutputButtons() {
            addOutputButtons();
        }

        /// <summary>
        /// Checks the Sensor of all five outputs, including outputs that are not mounted or are
        /// hidden behind a limit button.
        /// </summary>
        private bool isSensorOnOutput(MesstechnikCommunication.Sensor_List_t sensor) {
            return AppObjects.Output1.Sensor == sensor
                || AppObjects.Output2.Sensor == sensor
                || AppObjects.Output3.Sensor == sensor
                || AppObjects.Output4.Sensor == sensor
                || AppObjects.Output5.Sensor == sensor;
        }

        /// <summary>
        /// A sensor that is not active counts as assigned, so a label appears only for an active
        /// sensor that no output uses. For example, if CO2 is active and no output has CO2EE895,
        /// co2Assigned is false, and both the CO2 label and the group box become visible.
        /// </summary>
        private void checkSensorsWithNoOutput() {
            bool vocAssigned = !AppObjects.VocParameters.isActive || isSensorOnOutput(MesstechnikCommunication.Sensor_List_t.VOCSensor);
            bool temperatureAssigned = !AppObjects.TemperatureParameters.isActive || isSensorOnOutput(MesstechnikCommunication.Sensor_List_t.TemperatureSensor);
            bool humidityAssigned = !AppObjects.HumidityParameters.isActive || isSensorOnOutput(MesstechnikCommunication.Sensor_List_t.HumiditySensor);
            bool pressureAssigned = !AppObjects.PressureParameters.isActive || isSensorOnOutput(MesstechnikCommunication.Sensor_List_t.DigitalPressureSensorSMI);
            bool co2Assigned = !AppObjects.Co2Parameters.isActive || isSensorOnOutput(MesstechnikCommunication.Sensor_List_t.CO2SensorEE895);
            bool flowAssigned = !AppObjects.FlowParameters.isActive || isSensorOnOutput(MesstechnikCommunication.Sensor_List_t.flowSensor);

            lNotUsedSensorsVOC.Visibility = vocAssigned ? Visibility.Collapsed : Visibility.Visible;
            lNotUsedSensorsTemperature.Visibility = temperatureAssigned ? Visibility.Collapsed : Visibility.Visible;
            lNotUsedSensorsHumidity.Visibility = humidityAssigned ? Visibility.Collapsed : Visibility.Visible;
            lNotUsedSensorsPressure.Visibility = pressureAssigned ? Visibility.Collapsed : Visibility.Visible;
            lNotUsedSensorsCO2.Visibility = co2Assigned ? Visibility.Collapsed : Visibility.Visible;
            lNotUsedSensorsFlow.Visibility = flowAssigned ? Visibility.Collapsed : Visibility.Visible;

            // The group box is hidden only when all six flags are true.
            bool allAssigned = vocAssigned & temperatureAssigned & humidityAssigned & pressureAssigned & co2Assigned & flowAssigned;
            gbNotUsedSensors.Visibility = allAssigned ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Gives a snapshot of the stored sources in output order, with index 0 for Output1. Each
        /// new-source handler overwrites only its own slot.
        /// </summary>
        private int[] currentOutputSources() {
            return new int[] {
                (int)AppObjects.Output1.Sensor,
                (int)AppObjects.Output2.Sensor,
                (int)AppObjects.Output3.Sensor,
                (int)AppObjects.Output4.Sensor,
                (int)AppObjects.Output5.Sensor
            };
        }

        /// <summary>
        /// The whole five-element array is written because the single "OCS" entry at index 0 holds
        /// the sources of all outputs. The button icon changes only when the device accepts the
        /// write. Returns false when no port is set, when the write is refused, or when an
        /// exception is passed to CommunicationError.
        /// </summary>
        private async Task<bool> writeOutputSources(int[] sources, UserControllOutputButton button, MesstechnikCommunication.Sensor_List_t sensor) {
            bool written = false;
            if (AppObjects.SerialPortName != "") {
                try {
                    MesstechnikCommunication.InternalData_Outputs_t data = default(MesstechnikCommunication.InternalData_Outputs_t);
                    data.i32Ar_Data = sources;
                    await AppObjects.Communication.Connect(AppObjects.SerialPortName, MesstechnikCommunication.BAUDRATE);
                    if (await AppObjects.Communication.write_Payload_DataOutput("OCS", 0, data, false)) {
                        button.setImage(getSensorImage(sensor));
                        written = true;
                    }
                    await AppObjects.Communication.Disconnect();
                } catch (Exception ex) {
                    AppObjects.CommunicationError(ex.Message);
                }
            }
            return written;
        }

        /// <summary>
        /// Takes the sensor picked on the button and changes slot 0 of the current sources. The new
        /// sensor is kept in AppObjects only if the write succeeds. setOutput then reads
        /// AppObjects, so the detail control shows the old sensor after a failed write. Last, the
        /// button's hover handling runs and the unused-sensor warning is refreshed.
        /// </summary>
        private async void btOutput1_newSource(object sender, RoutedEventArgs e) {
            OutputParameters_t output = AppObjects.Output1;
            output.Sensor = btOutput1.getSource();
            int[] sources = currentOutputSources();
            sources[0] = (int)output.Sensor;
            if (await writeOutputSources(sources, btOutput1, output.Sensor)) {
                AppObjects.Output1 = output;
            }
            UserControlOutput1.setOutput(AppObjects.Output1);
            btOutput1.UserControl_MouseEnter(sender);
            checkSensorsWithNoOutput();
        }

        /// <summary>
        /// Same steps as btOutput1_newSource, for slot 1 and Output 2.
        /// </summary>
        private async void btOutput2_newSource(object sender, RoutedEventArgs e) {
            OutputParameters_t output = AppObjects.Output2;
            output.Sensor = btOutput2.getSource();
            int[] sources = currentOutputSources();
            sources[1] = (int)output.Sensor;
            if (await writeOutputSources(sources, btOutput2, output.Sensor)) {
                AppObjects.Output2 = output;
            }
            btOutput2.UserControl_MouseEnter(sender);
            UserControlOutput2.setOutput(AppObjects.Output2);
            checkSensorsWithNoOutput();
        }

        /// <summary>
        /// Same steps as btOutput1_newSource, for slot 2 and Output 3.
        /// </summary>
        private async void btOutput3_newSource(object sender, RoutedEventArgs e) {
            OutputParameters_t output = AppObjects.Output3;
            output.Sensor = btOutput3.getSource();
            int[] sources = currentOutputSources();
            sources[2] = (int)output.Sensor;
            if (await writeOutputSources(sources, btOutput3, output.Sensor)) {
                AppObjects.Output3 = output;
            }
            btOutput3.UserControl_MouseEnter(sender);
            UserControlOutput3.setOutput(AppObjects.Output3);
            checkSensorsWithNoOutput();
        }

        /// <summary>
        /// Same steps as btOutput1_newSource, for slot 3 and Output 4.
        /// </summary>
        private async void btOutput4_newSource(object sender, RoutedEventArgs e) {
            OutputParameters_t output = AppObjects.Output4;
            output.Sensor = btOutput4.getSource();
            int[] sources = currentOutputSources();
            sources[3] = (int)output.Sensor;
            if (await writeOutputSources(sources, btOutput4, output.Sensor)) {
                AppObjects.Output4 = output;
            }
            btOutput4.UserControl_MouseEnter(sender);
            UserControlOutput4.setOutput(AppObjects.Output4);
            checkSensorsWithNoOutput();
        }

        /// <summary>
        /// Same steps as btOutput1_newSource, for slot 4 and Output 5.
        /// </summary>
        private async void btOutput5_newSource(object sender, RoutedEventArgs e) {
            OutputParameters_t output = AppObjects.Output5;
            output.Sensor = btOutput5.getSource();
            int[] sources = currentOutputSources();
            sources[4] = (int)output.Sensor;
            if (await writeOutputSources(sources, btOutput5, output.Sensor)) {
                AppObjects.Output5 = output;
            }
            btOutput5.UserControl_MouseEnter(sender);
            UserControlOutput5.setOutput(AppObjects.Output5);
            checkSensorsWithNoOutput();
        }

        /// <summary>
        /// Holds the two limit-contact flags as a value type. The code sets them directly on the
        /// activeOutputs field, so the changes stay in the control.
        /// </summary>
        private struct ActiveOutputs
        {
            
            public bool Limit1;

            public bool Limit2;
        }
    }
}

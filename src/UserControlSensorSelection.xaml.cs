/*
 * Shows a panel of buttons for the sensors that a connected measuring device reports as present,
 * and opens the matching sensor detail control when a button is clicked. readSensorData connects
 * over the serial port named in AppObjects and asks the device, for each sensor type, whether that
 * sensor is present. It fills a parameter set for each present sensor, stores all six sets back in
 * AppObjects and hands them to the six detail controls before disconnecting. The presence flags it
 * sets are kept in activeSensors, which addSensorButtons reads to rebuild the panel. Because
 * readSensorData does not rebuild the panel itself, reloadSensorButtons or the grid's Loaded event
 * must run after it before new flags show. When exactly one sensor is present its detail view
 * opens without a click, and every visibility change of this control hides all six detail views
 * again.
 */
using MesstechnikCommunication;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FeelConsumerTool.UserControlls.UserInterfaces;

namespace FeelConsumerTool
{
    public partial class UserControlSensorSelection : UserControl
    {

        /// <summary>
        /// One flag per supported sensor type. readSensorData sets each flag from the device's
        /// status reply, and addSensorButtons reads the flags to decide which buttons exist and
        /// which detail view to open when only one sensor is present.
        /// </summary>
        private struct ActiveSensors
        {
            public bool VOCSensorActive;
            public bool HumiditySensorActive;
            public bool TemperatureSensorActive;
            public bool PressureSensorActive;
            public bool Co2SensorActive;
            public bool FlowSensorActive;
        }
        /// <summary>
        /// Every flag starts false, set explicitly in the constructor, so the panel stays empty
        /// until a readSensorData run marks at least one sensor present.
        /// </summary>
        private ActiveSensors activeSensors;
        /// <summary>
        /// Number of buttons added by the last addSensorButtons run. It is reset there before
        /// counting and is used only to detect the single-sensor case.
        /// </summary>
        private int i_SensorCount;
        /// <summary>
        /// Sets all flags to false and the count to zero, then gives each of the six detail
        /// controls its display name. The device is not contacted here.
        /// </summary>
        public UserControlSensorSelection()
        {
            InitializeComponent();

            activeSensors.VOCSensorActive = false;
            activeSensors.HumiditySensorActive = false;
            activeSensors.TemperatureSensorActive = false;
            activeSensors.PressureSensorActive = false;
            activeSensors.Co2SensorActive = false;
            activeSensors.FlowSensorActive = false;
            i_SensorCount = 0;

            // These display names belong to the detail controls and are separate from the shorter
            // button captions built in addSensorButtons.
            UserControlCo2Sensor.setSensorName("CO2 Sensor");
            UserControlHumiditySensor.setSensorName("Humidity Sensor");
            UserControlTemperatureSensor.setSensorName("Temperature Sensor");
            UserControlVocSensor.setSensorName("VOC Sensor");
            UserControlPressureSensor.setSensorName("Pressure Sensor");
            UserControlFlowSensor.setSensorName("Flow Sensor");

        }

        /// <summary>
        /// Starts periodic reading in all six detail controls, whether or not the device reported
        /// that sensor as present.
        /// </summary>
        public void startAutomatedReadings()
        {
            UserControlCo2Sensor.startAutomatedReading();
            UserControlHumiditySensor.startAutomatedReading();
            UserControlTemperatureSensor.startAutomatedReading();
            UserControlVocSensor.startAutomatedReading();
            UserControlPressureSensor.startAutomatedReading();
            UserControlFlowSensor.startAutomatedReading();
        }
        /// <summary>
        /// Stops periodic reading in the same six controls, in the same order that
        /// startAutomatedReadings used to start them.
        /// </summary>
        public void stopAutomatedReadings()
        {
            UserControlCo2Sensor.stopAutomatedReading();
            UserControlHumiditySensor.stopAutomatedReading();
            UserControlTemperatureSensor.stopAutomatedReading();
            UserControlVocSensor.stopAutomatedReading();
            UserControlPressureSensor.stopAutomatedReading();
            UserControlFlowSensor.stopAutomatedReading();
        }

        /// <summary>
        /// Rebuilds the button panel from scratch using activeSensors. Each present sensor gets a
        /// 200 by 200 image button with a margin of 20 on every side, a caption, an icon from the
        /// control's resources and its own click handler. Buttons are added in the fixed order VOC,
        /// humidity, temperature, pressure, flow, CO2. For example, with only humidity and CO2
        /// present the panel holds two buttons and the count ends at 2, so no detail view opens
        /// automatically.
        /// </summary>
        private void addSensorButtons()
        {
            // Clearing first keeps repeated calls from stacking duplicate buttons, and resetting
            // the count here makes the single-sensor test below count this run only.
            wpSensors.Children.Clear();
            i_SensorCount = 0;
            if (activeSensors.VOCSensorActive)
            {
                // FindResource throws if the key is not found in the resource lookup chain. The as
                // cast yields null if the resource exists but is not an ImageSource.
                UserControlImageButton btVOC = new UserControlImageButton("VOC", this.FindResource("IconVoc") as ImageSource);
                btVOC.Name = "btSensor_";
                btVOC.Click += new RoutedEventHandler(btVOC_Click);
                btVOC.Height = 200;
                btVOC.Width = 200;
                btVOC.Margin = new Thickness(20, 20, 20, 20);
                wpSensors.Children.Add(btVOC);
                // The count goes up once per button actually added, so it ends equal to the number
                // of true flags, between 0 and 6.
                i_SensorCount++;
            }
            if (activeSensors.HumiditySensorActive)
            {
                UserControlImageButton btHumidity = new UserControlImageButton("Humidity", this.FindResource("IconHumidity") as ImageSource);
                btHumidity.Name = "btSensor_";
                btHumidity.Click += new RoutedEventHandler(btHumidity_Click);
                btHumidity.Height = 200;
                btHumidity.Width = 200;
                btHumidity.Margin = new Thickness(20, 20, 20, 20);
                wpSensors.Children.Add(btHumidity);
                i_SensorCount++;
            }
            if (activeSensors.TemperatureSensorActive)
            {
                UserControlImageButton btTemperatur = new UserControlImageButton("Temperature", this.FindResource("IconTemperature") as ImageSource);
                btTemperatur.Name = "btSensor_";
                btTemperatur.Click += new RoutedEventHandler(btTemperature_Click);
                btTemperatur.Height = 200;
                btTemperatur.Width = 200;
                btTemperatur.Margin = new Thickness(20, 20, 20, 20);
                wpSensors.Children.Add(btTemperatur);
                i_SensorCount++;
            }
            if (activeSensors.PressureSensorActive)
            {
                UserControlImageButton btPressure = new UserControlImageButton("Pressure", this.FindResource("IconPressure") as ImageSource);
                btPressure.Name = "btSensor_";
                btPressure.Click += new RoutedEventHandler(btPressure_Click);
                btPressure.Height = 200;
                btPressure.Width = 200;
                btPressure.Margin = new Thickness(20, 20, 20, 20);
                wpSensors.Children.Add(btPressure);
                i_SensorCount++;
            }
            if (activeSensors.FlowSensorActive)
            {
                UserControlImageButton btFlow = new UserControlImageButton("Flow", this.FindResource("IconFlow") as ImageSource);
                btFlow.Name = "btSensor_";
                btFlow.Click += new RoutedEventHandler(btFlow_Click);
                btFlow.Height = 200;
                btFlow.Width = 200;
                btFlow.Margin = new Thickness(20, 20, 20, 20);
                wpSensors.Children.Add(btFlow);
                i_SensorCount++;
            }
            if (activeSensors.Co2SensorActive)
            {
                UserControlImageButton btCo2 = new UserControlImageButton("Co2", this.FindResource("IconCo2") as ImageSource);
                btCo2.Name = "btSensor_";
                btCo2.Click += new RoutedEventHandler(btCo2_Click);
                btCo2.Height = 200;
                btCo2.Width = 200;
                btCo2.Margin = new Thickness(20, 20, 20, 20);
                wpSensors.Children.Add(btCo2);
                i_SensorCount++;
            }
            // With exactly one button there is nothing to choose, so that sensor's click handler
            // is called directly to open its detail view. The count is 1 only when exactly one
            // flag is true, so exactly one of the calls below runs.
            if (
                (i_SensorCount == 1)
            )
            {
                if (activeSensors.VOCSensorActive)
                {
                    // A placeholder sender and fresh event args are passed in; the handlers do not
                    // read either of them.
                    btVOC_Click(new object(), new RoutedEventArgs());
                }
                if (activeSensors.HumiditySensorActive)
                {
                    btHumidity_Click(new object(), new RoutedEventArgs());
                }
                if (activeSensors.TemperatureSensorActive)
                {
                    btTemperature_Click(new object(), new RoutedEventArgs());
                }
                if (activeSensors.PressureSensorActive)
                {
                    btPressure_Click(new object(), new RoutedEventArgs());
                }
                if (activeSensors.Co2SensorActive)
                {
                    btCo2_Click(new object(), new RoutedEventArgs());
                }
                if (activeSensors.FlowSensorActive)
                {
                    btFlow_Click(new object(), new RoutedEventArgs());
                }
            }
        }
        /// <summary>
        /// Builds the panel when the grid finishes loading, using whatever flags are set at that
        /// moment.
        /// </summary>
        private void Grid_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            addSensorButtons();
        }

        /// <summary>
        /// Each click handler calls updateData on its detail control and then makes that control
        /// visible. In this class, only UserControl_IsVisibleChanged hides a detail control again.
        /// </summary>
        public void btVOC_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            UserControlVocSensor.updateData();
            UserControlVocSensor.Visibility = Visibility.Visible;
        }

        public void btHumidity_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            UserControlHumiditySensor.updateData();
            UserControlHumiditySensor.Visibility = Visibility.Visible;
        }

        public void btTemperature_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            UserControlTemperatureSensor.updateData();
            UserControlTemperatureSensor.Visibility = Visibility.Visible;
        }
        public void btPressure_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            UserControlPressureSensor.updateData();
            UserControlPressureSensor.Visibility = Visibility.Visible;
        }
        public void btFlow_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            UserControlFlowSensor.updateData();
            UserControlFlowSensor.Visibility = Visibility.Visible;
        }
        public void btCo2_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            UserControlCo2Sensor.updateData();
            UserControlCo2Sensor.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Queries the device over a single serial session and refreshes the presence flags, the
        /// shared parameter sets in AppObjects and the six detail controls. Sensors are read one
        /// after another in the order VOC, temperature, humidity, pressure, CO2, flow, and each
        /// request is awaited before the next starts, so one failing read stops all the rest. Any
        /// exception goes to AppObjects.CommunicationError, and the write-back and setSensor steps
        /// below are skipped. Flags already changed in activeSensors before the failure keep their
        /// new values.
        /// </summary>
        public async Task readSensorData()
        {
            // If the port name is empty, the method returns at once without touching the flags,
            // the parameters or the error count. A null name is not equal to the empty string, so
            // it passes this test.
            if (AppObjects.SerialPortName != "")
            {
                try
                {
                    // Working values are taken from AppObjects at the start and assigned back to
                    // AppObjects only after every read has finished.
                    SensorParameters_t VocParameters = AppObjects.VocParameters;
                    SensorParameters_t HumidityParameters = AppObjects.HumidityParameters;
                    SensorParameters_t TemperatureParameters = AppObjects.TemperatureParameters;
                    SensorParameters_t PressureParameters = AppObjects.PressureParameters;
                    SensorParameters_t Co2Parameters = AppObjects.Co2Parameters;
                    SensorParameters_t FlowParameters = AppObjects.FlowParameters;

                    // Each set gets its sensor type before any request, because that type is the
                    // identifier sent with every command below. Pressure and CO2 use the
                    // DigitalPressureSensorSMI and CO2SensorEE895 entries of the sensor list.
                    VocParameters.sensorTyp = Sensor_List_t.VOCSensor;
                    HumidityParameters.sensorTyp = Sensor_List_t.HumiditySensor;
                    TemperatureParameters.sensorTyp = Sensor_List_t.TemperatureSensor;
                    PressureParameters.sensorTyp = Sensor_List_t.DigitalPressureSensorSMI;
                    Co2Parameters.sensorTyp = Sensor_List_t.CO2SensorEE895;
                    FlowParameters.sensorTyp = Sensor_List_t.flowSensor;

                    // A single connection is opened here and used for all the requests that
                    // follow.
                    await AppObjects.Communication.Connect(AppObjects.SerialPortName, MesstechnikCommunication.BAUDRATE);

                    // A status of zero marks the sensor as absent. Any other value, negative ones
                    // included, marks it present and triggers four further reads. For an absent
                    // sensor, the range, unit, time constant and measured value fields are not
                    // written in this method.
                    int i32_VocStatus = await AppObjects.Communication.read_Payload_Data("SCs", (UInt32)VocParameters.sensorTyp, false);
                    if (i32_VocStatus == 0)
                    {
                        activeSensors.VOCSensorActive = false;
                        VocParameters.isActive = false;
                    }
                    else
                    {
                        activeSensors.VOCSensorActive = true;
                        VocParameters.isActive = true;
                        // The standard data supplies the base range and unit, and the following
                        // call supplies the customer range and unit. Both unit codes are turned
                        // into display text by UnitConverter.AsciiToUnitText before they are
                        // stored.
                        InternalDataSensorData_t s_InternalData = await AppObjects.Communication.read_Payload_SensorStandartData("SCD", VocParameters.sensorTyp, 1000, false);

                        MesstechnikCommunication.InternalData_CustomRangeAndUnit s_RangeUnit = await AppObjects.Communication.read_Payload_SensorCustomRange("SMM", VocParameters.sensorTyp, false);
                        int i32_TimeConstant = await AppObjects.Communication.read_Payload_Data("SST", (UInt32)VocParameters.sensorTyp, false);
                        MesstechnikCommunication.InternalSensorProcessDataFloat_t s_MeasuredData = await AppObjects.Communication.read_Payload_SensorProcessDataFloat("SMR", VocParameters.sensorTyp, false);

                        VocParameters.fAr_BaseMeassuringRange = s_InternalData.fAr_meassuringRange;
                        VocParameters.st_BaseUnit = UnitConverter.AsciiToUnitText(s_InternalData.st_unit);
                        VocParameters.st_CustomerUnit = UnitConverter.AsciiToUnitText(s_RangeUnit.st_unit);
                        VocParameters.fAr_CustomerMeassuringRange = s_RangeUnit.fAr_meassuringRange;
                        // The signed time constant is cast to UInt32. In C#'s default unchecked
                        // context, a negative reply would wrap to a large unsigned value.
                        VocParameters.ui32_TimeConstant = (UInt32)i32_TimeConstant;
                        VocParameters.f_MessuredValue = s_MeasuredData.f_data;
                    }

                    // Temperature, humidity, pressure and CO2 repeat the VOC sequence exactly,
                    // each with its own status flag and its own parameter set.
                    int i32_TemperatureStatus = await AppObjects.Communication.read_Payload_Data("SCs", (UInt32)TemperatureParameters.sensorTyp, false);
                    if (i32_TemperatureStatus == 0)
                    {
                        TemperatureParameters.isActive = false;
                        activeSensors.TemperatureSensorActive = false;
                    }
                    else
                    {
                        TemperatureParameters.isActive = true;
                        activeSensors.TemperatureSensorActive = true;
                        InternalDataSensorData_t s_InternalData = await AppObjects.Communication.read_Payload_SensorStandartData("SCD", TemperatureParameters.sensorTyp, 1000, false);

                        MesstechnikCommunication.InternalData_CustomRangeAndUnit s_RangeUnit = await AppObjects.Communication.read_Payload_SensorCustomRange("SMM", TemperatureParameters.sensorTyp, false);
                        int i32_TimeConstant = await AppObjects.Communication.read_Payload_Data("SST", (UInt32)TemperatureParameters.sensorTyp, false);
                        MesstechnikCommunication.InternalSensorProcessDataFloat_t s_MeasuredData = await AppObjects.Communication.read_Payload_SensorProcessDataFloat("SMR", TemperatureParameters.sensorTyp, false);

                        TemperatureParameters.fAr_BaseMeassuringRange = s_InternalData.fAr_meassuringRange;
                        TemperatureParameters.st_BaseUnit = UnitConverter.AsciiToUnitText(s_InternalData.st_unit);
                        TemperatureParameters.st_CustomerUnit = UnitConverter.AsciiToUnitText(s_RangeUnit.st_unit);
                        TemperatureParameters.fAr_CustomerMeassuringRange = s_RangeUnit.fAr_meassuringRange;
                        TemperatureParameters.ui32_TimeConstant = (UInt32)i32_TimeConstant;
                        TemperatureParameters.f_MessuredValue = s_MeasuredData.f_data;
                    }

                    int i32_HumidityStatus = await AppObjects.Communication.read_Payload_Data("SCs", (UInt32)HumidityParameters.sensorTyp, false);
                    if (i32_HumidityStatus == 0)
                    {
                        HumidityParameters.isActive = false;
                        activeSensors.HumiditySensorActive = false;
                    }
                    else
                    {
                        HumidityParameters.isActive = true;
                        activeSensors.HumiditySensorActive = true;
                        InternalDataSensorData_t s_InternalData = await AppObjects.Communication.read_Payload_SensorStandartData("SCD", HumidityParameters.sensorTyp, 1000, false);

                        MesstechnikCommunication.InternalData_CustomRangeAndUnit s_RangeUnit = await AppObjects.Communication.read_Payload_SensorCustomRange("SMM", HumidityParameters.sensorTyp, false);
                        int i32_TimeConstant = await AppObjects.Communication.read_Payload_Data("SST", (UInt32)HumidityParameters.sensorTyp, false);
                        MesstechnikCommunication.InternalSensorProcessDataFloat_t s_MeasuredData = await AppObjects.Communication.read_Payload_SensorProcessDataFloat("SMR", HumidityParameters.sensorTyp, false);

                        HumidityParameters.fAr_BaseMeassuringRange = s_InternalData.fAr_meassuringRange;
                        HumidityParameters.st_BaseUnit = UnitConverter.AsciiToUnitText(s_InternalData.st_unit);
                        HumidityParameters.st_CustomerUnit = UnitConverter.AsciiToUnitText(s_RangeUnit.st_unit);
                        HumidityParameters.fAr_CustomerMeassuringRange = s_RangeUnit.fAr_meassuringRange;
                        HumidityParameters.ui32_TimeConstant = (UInt32)i32_TimeConstant;
                        HumidityParameters.f_MessuredValue = s_MeasuredData.f_data;
                    }
                    int i32_PressureStatus = await AppObjects.Communication.read_Payload_Data("SCs", (UInt32)PressureParameters.sensorTyp, false);
                    if (i32_PressureStatus == 0)
                    {
                        PressureParameters.isActive = false;
                        activeSensors.PressureSensorActive = false;
                    }
                    else
                    {
                        PressureParameters.isActive = true;
                        activeSensors.PressureSensorActive = true;
                        InternalDataSensorData_t s_InternalData = await AppObjects.Communication.read_Payload_SensorStandartData("SCD", PressureParameters.sensorTyp, 1000, false);

                        MesstechnikCommunication.InternalData_CustomRangeAndUnit s_RangeUnit = await AppObjects.Communication.read_Payload_SensorCustomRange("SMM", PressureParameters.sensorTyp, false);
                        int i32_TimeConstant = await AppObjects.Communication.read_Payload_Data("SST", (UInt32)PressureParameters.sensorTyp, false);
                        MesstechnikCommunication.InternalSensorProcessDataFloat_t s_MeasuredData = await AppObjects.Communication.read_Payload_SensorProcessDataFloat("SMR", PressureParameters.sensorTyp, false);

                        PressureParameters.fAr_BaseMeassuringRange = s_InternalData.fAr_meassuringRange;
                        PressureParameters.st_BaseUnit = UnitConverter.AsciiToUnitText(s_InternalData.st_unit);
                        PressureParameters.st_CustomerUnit = UnitConverter.AsciiToUnitText(s_RangeUnit.st_unit);
                        PressureParameters.fAr_CustomerMeassuringRange = s_RangeUnit.fAr_meassuringRange;
                        PressureParameters.ui32_TimeConstant = (UInt32)i32_TimeConstant;
                        PressureParameters.f_MessuredValue = s_MeasuredData.f_data;
                    }
                    int i32_Co2Status = await AppObjects.Communication.read_Payload_Data("SCs", (UInt32)Co2Parameters.sensorTyp, false);
                    if (i32_Co2Status == 0)
                    {
                        Co2Parameters.isActive = false;
                        activeSensors.Co2SensorActive = false;
                    }
                    else
                    {
                        Co2Parameters.isActive = true;
                        activeSensors.Co2SensorActive = true;
                        InternalDataSensorData_t s_InternalData = await AppObjects.Communication.read_Payload_SensorStandartData("SCD", Co2Parameters.sensorTyp, 1000, false);

                        MesstechnikCommunication.InternalData_CustomRangeAndUnit s_RangeUnit = await AppObjects.Communication.read_Payload_SensorCustomRange("SMM", Co2Parameters.sensorTyp, false);
                        int i32_TimeConstant = await AppObjects.Communication.read_Payload_Data("SST", (UInt32)Co2Parameters.sensorTyp, false);
                        MesstechnikCommunication.InternalSensorProcessDataFloat_t s_MeasuredData = await AppObjects.Communication.read_Payload_SensorProcessDataFloat("SMR", Co2Parameters.sensorTyp, false);

                        Co2Parameters.fAr_BaseMeassuringRange = s_InternalData.fAr_meassuringRange;
                        Co2Parameters.st_BaseUnit = UnitConverter.AsciiToUnitText(s_InternalData.st_unit);
                        Co2Parameters.st_CustomerUnit = UnitConverter.AsciiToUnitText(s_RangeUnit.st_unit);
                        Co2Parameters.fAr_CustomerMeassuringRange = s_RangeUnit.fAr_meassuringRange;
                        Co2Parameters.ui32_TimeConstant = (UInt32)i32_TimeConstant;
                        Co2Parameters.f_MessuredValue = s_MeasuredData.f_data;
                    }
                    // Flow follows the same status check and four reads, then reads its extra
                    // calculation settings before the common fields are stored.
                    int i32_FlowStatus = await AppObjects.Communication.read_Payload_Data("SCs", (UInt32)FlowParameters.sensorTyp, false);
                    if (i32_FlowStatus == 0)
                    {
                        FlowParameters.isActive = false;
                        activeSensors.FlowSensorActive = false;
                    }
                    else
                    {
                        FlowParameters.isActive = true;
                        activeSensors.FlowSensorActive = true;
                        InternalDataSensorData_t s_InternalData = await AppObjects.Communication.read_Payload_SensorStandartData("SCD", FlowParameters.sensorTyp, 1000, false);

                        MesstechnikCommunication.InternalData_CustomRangeAndUnit s_RangeUnit = await AppObjects.Communication.read_Payload_SensorCustomRange("SMM", FlowParameters.sensorTyp, false);
                        int i32_TimeConstant = await AppObjects.Communication.read_Payload_Data("SST", (UInt32)FlowParameters.sensorTyp, false);
                        MesstechnikCommunication.InternalSensorProcessDataFloat_t s_MeasuredData = await AppObjects.Communication.read_Payload_SensorProcessDataFloat("SMR", FlowParameters.sensorTyp, false);

                        // The k factor, absolute pressure, cross-sectional area and temperature
                        // are each read as a float, each with its own command code, for the flow
                        // sensor type.
                        FlowParameters.f_kFaktor = await AppObjects.Communication.read_Payload_FloatData("SFK", (UInt32)FlowParameters.sensorTyp, false);

                        FlowParameters.f_absPressure = await AppObjects.Communication.read_Payload_FloatData("SFP", (UInt32)FlowParameters.sensorTyp, false);

                        FlowParameters.f_crossSectionalArea = await AppObjects.Communication.read_Payload_FloatData("SFA", (UInt32)FlowParameters.sensorTyp, false);

                        FlowParameters.f_Temperature = await AppObjects.Communication.read_Payload_FloatData("SFT", (UInt32)FlowParameters.sensorTyp, false);

                        // Only a reply of exactly zero selects the simple formula; every other
                        // value, negative ones included, selects the advanced one.
                        int calculationformular = await AppObjects.Communication.read_Payload_Data("SFF", (UInt32)FlowParameters.sensorTyp, false);
                        if (calculationformular == 0)
                        {
                            FlowParameters.e_CalculationFormular = flowSensor_CalculationFormular_t.CalculationFormular_Simple;
                        }
                        else
                        {
                            FlowParameters.e_CalculationFormular = flowSensor_CalculationFormular_t.CalculationFormular_Advanced;
                        }
                        // The suppression value is combined with s_RangeUnit, so it depends on the
                        // customer range read earlier in this same block. If that range held fewer
                        // than two entries, the indexing below would throw and the catch block
                        // would run.
                        int i32_LowFlowSuppression = await AppObjects.Communication.read_Payload_Data("SFS", (UInt32)FlowParameters.sensorTyp, false);
                        // SFS is read as a fraction of ten thousand of the larger magnitude of the
                        // two customer range limits, so the cutoff is in the customer unit and
                        // holds for ranges that are negative or cross zero. With
                        // i32_LowFlowSuppression = 250 and a customer range of -20 to 100, this
                        // gives 250 / 10000 * 100 = 2.5.
                        FlowParameters.f_lowFlowSuppression = (float)((i32_LowFlowSuppression / 10000.0) * System.Math.Max(System.Math.Abs(s_RangeUnit.fAr_meassuringRange[1]), System.Math.Abs(s_RangeUnit.fAr_meassuringRange[0])));

                        // The common fields are stored last. Every request for this sensor has
                        // already completed at this point, so placing these assignments here does
                        // not change their values.
                        FlowParameters.fAr_BaseMeassuringRange = s_InternalData.fAr_meassuringRange;
                        FlowParameters.st_BaseUnit = UnitConverter.AsciiToUnitText(s_InternalData.st_unit);
                        FlowParameters.st_CustomerUnit = UnitConverter.AsciiToUnitText(s_RangeUnit.st_unit);
                        FlowParameters.fAr_CustomerMeassuringRange = s_RangeUnit.fAr_meassuringRange;
                        FlowParameters.ui32_TimeConstant = (UInt32)i32_TimeConstant;
                        FlowParameters.f_MessuredValue = s_MeasuredData.f_data;
                    }

                    // All six sets are written back to AppObjects, absent sensors included, so
                    // each carries the isActive value from this run.
                    AppObjects.VocParameters = VocParameters;
                    AppObjects.HumidityParameters = HumidityParameters;
                    AppObjects.TemperatureParameters = TemperatureParameters;
                    AppObjects.PressureParameters = PressureParameters;
                    AppObjects.Co2Parameters = Co2Parameters;
                    AppObjects.FlowParameters = FlowParameters;

                    // The detail controls receive the values just stored in AppObjects, and this
                    // happens while the connection is still open, before Disconnect.
                    UserControlCo2Sensor.setSensor(AppObjects.Co2Parameters);
                    UserControlHumiditySensor.setSensor(AppObjects.HumidityParameters);
                    UserControlTemperatureSensor.setSensor(AppObjects.TemperatureParameters);
                    UserControlVocSensor.setSensor(AppObjects.VocParameters);
                    UserControlPressureSensor.setSensor(AppObjects.PressureParameters);
                    UserControlFlowSensor.setSensor(AppObjects.FlowParameters);
                    // The connection is opened and closed within this one call. If an exception is
                    // thrown before this point, AppObjects.CommunicationError disconnects.
                    await AppObjects.Communication.Disconnect();
                    // The error count is reset only when the whole sequence, including the
                    // disconnect, finished without an exception.
                    AppObjects.CommunicationErrorCount = 0;
                }
                catch (System.Exception ex)
                {
                    // Only the exception message is passed on. The exception is not rethrown, so a
                    // caller awaiting this method sees it complete normally even after a failure.
                    AppObjects.CommunicationError(ex.Message);
                }
            }
        }
        /// <summary>
        /// Public way to rebuild the panel. It is needed after readSensorData for changed flags to
        /// show, because readSensorData only updates the flags and never touches the buttons.
        /// </summary>
        public void reloadSensorButtons()
        {
            addSensorButtons();
        }

        /// <summary>
        /// Hides all six detail views whenever IsVisibleChanged fires, both when this control is
        /// shown and when it is hidden. As a result, no detail view opened earlier is still open
        /// when the control appears again.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UserControlVocSensor.Visibility = Visibility.Hidden;
            UserControlCo2Sensor.Visibility = Visibility.Hidden;
            UserControlHumiditySensor.Visibility = Visibility.Hidden;
            UserControlTemperatureSensor.Visibility = Visibility.Hidden;
            UserControlPressureSensor.Visibility = Visibility.Hidden;
            UserControlFlowSensor.Visibility = Visibility.Hidden;
            return;
        }
    }
}

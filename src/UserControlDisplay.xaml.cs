/*
 * Manages the display setup view. It tracks two sensor lists: the sensors already on the Display
 * control, and the active sensors that are missing from it. Whenever Display reports a change, it
 * rebuilds a panel of tiles for the missing sensors. Settings buttons on Display and on the tiles
 * go to the same forwarders, which re-raise this control's own settings events. addMessgroessen
 * fills Display from the stored sensor order, and readDisplayData loads colors and sensor order
 * from the device into AppObjects.DisplaySettings. btSend_Click writes the chosen colors and
 * displayed sensors back; each device call is repeated while the link reports busy.
 */
using MesstechnikCommunication;
using FeelConsumerTool.UserControlls.UserInterfaces;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace FeelConsumerTool
{
    /// <summary>
    /// Interaktionslogik für UserControlDisplay.xaml
    /// </summary>
    public partial class UserControlDisplay : UserControl
    {
        /// <summary>
        /// Sensors currently shown by Display, taken from Display.getDisplayedSensors. It stays
        /// null until the first display change, which is why btSend_Click checks it for null.
        /// </summary>
        List<Sensor_List_t> sensorsOnDisplay;
        /// <summary>
        /// Active sensors that Display does not show yet. It is rebuilt from scratch on every
        /// display change, in the fixed order VOC, CO2, pressure, humidity, temperature, flow, and
        /// that order becomes the tile order in wpMessgroessen.
        /// </summary>
        List<Sensor_List_t> sensorsNotOnDisplay;

        /// <summary>
        /// Re-raised with this control as sender and EventArgs.Empty, whether the click came from
        /// Display or from a tile.
        /// </summary>
        public event EventHandler btSettingVOCClicked;
        public event EventHandler btSettingHumidityClicked;
        public event EventHandler btSettingTemperatureClicked;
        public event EventHandler btSettingPressureClicked;
        public event EventHandler btSettingCo2Clicked;
        public event EventHandler btSettingFlowClicked;

        /// <summary>
        /// Wiring: Display's sensor changes rebuild the tile panel, Display's settings buttons go
        /// to the private forwarders at the end of the class, and any color change shows the send
        /// button.
        /// </summary>
        public UserControlDisplay()
        {
            InitializeComponent();

            Display.SensorChangedEvent += UserControlDisplay_DisplayChanged;
            Display.btSettingVOCClicked += btSettingsVOCClicked;
            Display.btSettingHumidityClicked += btSettingsHumidityClicked;
            Display.btSettingTemperatureClicked += btSettingsTemperatureClicked;
            Display.btSettingPressureClicked += btSettingsPressureClicked;
            Display.btSettingCo2Clicked += btSettingsCo2Clicked;
            Display.btSettingFlowClicked += btSettingsFlowClicked;

            UserControlColorControll.ChangedEvent += UserControlDisplay_ColorChanged;
        }

        /// <summary>
        /// Showing btSend marks the color choice as not yet written to the device; btSend_Click
        /// hides it again only after both writes succeed.
        /// </summary>
        private void UserControlDisplay_ColorChanged(object sender, EventArgs e)
        {
            btSend.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Recomputes both lists, then replaces every tile, so the panel always matches the current
        /// Display contents rather than being patched incrementally.
        /// </summary>
        private void UserControlDisplay_DisplayChanged(object sender, EventArgs e)
        {
            // Order matters: the second check loops over sensorsOnDisplay, so calling it first
            // would throw on a null list before the first change.
            UserControlDisplay_CheckMessgroessenOnDisplay();
            UserControlDisplay_CheckMessgroessenNotOnDisplay();

            // Clearing drops the old tiles together with their handlers; new tiles are subscribed
            // fresh below, so no tile is wired twice.
            wpMessgroessen.Children.Clear();

            foreach (Sensor_List_t sensor in sensorsNotOnDisplay)
            {
                // Each tile carries its sensor type, which the plus and settings handlers read
                // back through the Sensor property.
                UserControlScreenMessgroesse userControlScreenMessgroesse = new UserControlScreenMessgroesse(sensor);
                userControlScreenMessgroesse.btPlusClicked += UserControlScreenMessgroesse_btPlusClicked;
                userControlScreenMessgroesse.btSettingClicked += UserControlScreenMessgroesse_btSettingClicked;
                userControlScreenMessgroesse.PlusActive = true;
                userControlScreenMessgroesse.Height = 90;
                userControlScreenMessgroesse.Width = 150;


                wpMessgroessen.Children.Add(userControlScreenMessgroesse);
            }

            //ScreenGridLeftSpacing ScreenGridRightSpacing

            if (sensorsNotOnDisplay.Count > 0)
            {
                // With hidden sensors left over, the tile group box is shown and the left spacing
                // takes 2 star units while the right shrinks to 1 pixel, making room for the box.
                gbMessgroessen.Visibility = Visibility.Visible;
                ScreenGridLeftSpacing.Width = new GridLength(2, GridUnitType.Star);
                ScreenGridRightSpacing.Width = new GridLength(1, GridUnitType.Pixel);
            }
            else
            {
                // No sensors left to add: the group box is hidden and both spacing columns get
                // equal star width.
                gbMessgroessen.Visibility = Visibility.Collapsed;
                ScreenGridLeftSpacing.Width = new GridLength(1, GridUnitType.Star);
                ScreenGridRightSpacing.Width = new GridLength(1, GridUnitType.Star);
            }
            // Any change to the displayed sensors counts as an unsent edit.
            btSend.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Moves a tile's sensor onto Display. The local removal only lasts until the next display
        /// change, because that change recomputes sensorsNotOnDisplay from the active parameter
        /// sets.
        /// </summary>
        private void UserControlScreenMessgroesse_btPlusClicked(object sender, EventArgs e)
        {

            for (int i = 0; i < sensorsNotOnDisplay.Count; i++)
            {
                if (sensorsNotOnDisplay[i] == ((UserControlScreenMessgroesse)sender).Sensor)
                {
                    sensorsNotOnDisplay.RemoveAt(i);
                }
            }

            // Adding to Display is done after the list update, using the same sensor value the
            // tile was built with.
            Display.addMessgroesse(((UserControlScreenMessgroesse)sender).Sensor);
        }

        /// <summary>
        /// Maps the tile's sensor to the matching forwarder. The comparison uses fixed enum
        /// members, so a sensor type outside these six raises no event.
        /// </summary>
        private void UserControlScreenMessgroesse_btSettingClicked(object sender, EventArgs e)
        {

            if (((UserControlScreenMessgroesse)sender).Sensor == Sensor_List_t.VOCSensor)
            {
                btSettingsVOCClicked(sender, e);
            }
            else
      if (((UserControlScreenMessgroesse)sender).Sensor == Sensor_List_t.HumiditySensor)
            {
                btSettingsHumidityClicked(sender, e);
            }
            else
            if (((UserControlScreenMessgroesse)sender).Sensor == Sensor_List_t.TemperatureSensor)
            {
                btSettingsTemperatureClicked(sender, e);
            }
            else
            if (((UserControlScreenMessgroesse)sender).Sensor == Sensor_List_t.DigitalPressureSensorSMI)
            {
                btSettingsPressureClicked(sender, e);
            }
            else
            if (((UserControlScreenMessgroesse)sender).Sensor == Sensor_List_t.CO2SensorEE895)
            {
                btSettingsCo2Clicked(sender, e);
            }
            else
            if (((UserControlScreenMessgroesse)sender).Sensor == Sensor_List_t.flowSensor)
            {
                btSettingsFlowClicked(sender, e);
            }
        }

        /// <summary>
        /// Only caches Display's list; UserControlDisplay_CheckMessgroessenNotOnDisplay depends on
        /// this value being current.
        /// </summary>
        private void UserControlDisplay_CheckMessgroessenOnDisplay()
        {
            sensorsOnDisplay = Display.getDisplayedSensors();
        }

        /// <summary>
        /// For each parameter set that is active, its sensorTyp is searched in sensorsOnDisplay and
        /// added when absent. Example: with VOC and humidity active and only humidity displayed,
        /// the result is [VOC]. Inactive sets are skipped even when their sensor is displayed.
        /// </summary>
        private void UserControlDisplay_CheckMessgroessenNotOnDisplay()
        {
            // A new list replaces the old one, so removals made by the plus handler do not carry
            // over.
            sensorsNotOnDisplay = new List<Sensor_List_t>();

            //Check VOC
            if (AppObjects.VocParameters.isActive)
            {
                bool found = false;

                foreach (Sensor_List_t sensor in sensorsOnDisplay)
                {
                    if (sensor == AppObjects.VocParameters.sensorTyp)
                    {
                        found = true;
                    }
                }

                if (!found)
                {
                    sensorsNotOnDisplay.Add(AppObjects.VocParameters.sensorTyp);
                }
            }

            //Check CO2
            if (AppObjects.Co2Parameters.isActive)
            {
                bool found = false;

                foreach (Sensor_List_t sensor in sensorsOnDisplay)
                {
                    if (sensor == AppObjects.Co2Parameters.sensorTyp)
                    {
                        found = true;
                    }
                }

                if (!found)
                {
                    sensorsNotOnDisplay.Add(AppObjects.Co2Parameters.sensorTyp);
                }
            }

            //Check Pressure
            if (AppObjects.PressureParameters.isActive)
            {
                bool found = false;

                foreach (Sensor_List_t sensor in sensorsOnDisplay)
                {
                    if (sensor == AppObjects.PressureParameters.sensorTyp)
                    {
                        found = true;
                    }
                }

                if (!found)
                {
                    sensorsNotOnDisplay.Add(AppObjects.PressureParameters.sensorTyp);
                }
            }

            //Check Humidity
            if (AppObjects.HumidityParameters.isActive)
            {
                bool found = false;

                foreach (Sensor_List_t sensor in sensorsOnDisplay)
                {
                    if (sensor == AppObjects.HumidityParameters.sensorTyp)
                    {
                        found = true;
                    }
                }

                if (!found)
                {
                    sensorsNotOnDisplay.Add(AppObjects.HumidityParameters.sensorTyp);
                }
            }

            //Check Temperatur
            if (AppObjects.TemperatureParameters.isActive)
            {
                bool found = false;

                foreach (Sensor_List_t sensor in sensorsOnDisplay)
                {
                    if (sensor == AppObjects.TemperatureParameters.sensorTyp)
                    {
                        found = true;
                    }
                }

                if (!found)
                {
                    sensorsNotOnDisplay.Add(AppObjects.TemperatureParameters.sensorTyp);
                }
            }

            //Check Differenzdruck
            if (AppObjects.FlowParameters.isActive)
            {
                bool found = false;

                foreach (Sensor_List_t sensor in sensorsOnDisplay)
                {
                    if (sensor == AppObjects.FlowParameters.sensorTyp)
                    {
                        found = true;
                    }
                }

                if (!found)
                {
                    sensorsNotOnDisplay.Add(AppObjects.FlowParameters.sensorTyp);
                }
            }
        }

        /// <summary>
        /// Adds sensors to Display in the order of AppObjects.DisplaySettings.SensorOrder. The
        /// outer loop walks the slots and each slot is checked against all six sensors, so order
        /// follows the slots, not the parameter sets. Example: slots [Humidity, VOC, ...] with both
        /// active adds humidity first, then VOC. A sensor is added only if its parameter set is
        /// active; duplicate slots cause repeated add calls.
        /// </summary>
        public void addMessgroessen()
        {
            // A null order adds nothing, but Display.calculateMessgroessenParameters still runs
            // below.
            if (AppObjects.DisplaySettings.SensorOrder != null)
            {
                for (int i = 0; i < AppObjects.DisplaySettings.SensorOrder.Length; i++)
                {
                    if (AppObjects.VocParameters.isActive)
                    {
                        if (AppObjects.DisplaySettings.SensorOrder[i] == Sensor_List_t.VOCSensor)
                        {
                            // The slot is matched against the fixed enum member, but the value
                            // passed on is the parameter set's own sensorTyp.
                            Display.addMessgroesse(AppObjects.VocParameters.sensorTyp);
                        }
                    }

                    if (AppObjects.Co2Parameters.isActive)
                    {
                        if (AppObjects.DisplaySettings.SensorOrder[i] == Sensor_List_t.CO2SensorEE895)
                        {
                            Display.addMessgroesse(AppObjects.Co2Parameters.sensorTyp);
                        }
                    }

                    if (AppObjects.PressureParameters.isActive)
                    {
                        if (AppObjects.DisplaySettings.SensorOrder[i] == Sensor_List_t.DigitalPressureSensorSMI)
                        {
                            Display.addMessgroesse(AppObjects.PressureParameters.sensorTyp);
                        }
                    }
                    
                    if (AppObjects.HumidityParameters.isActive)
                    {
                        if (AppObjects.DisplaySettings.SensorOrder[i] == Sensor_List_t.HumiditySensor)
                        {
                            Display.addMessgroesse(AppObjects.HumidityParameters.sensorTyp);
                        }
                    }

                    if (AppObjects.TemperatureParameters.isActive)
                    {
                        if (AppObjects.DisplaySettings.SensorOrder[i] == Sensor_List_t.TemperatureSensor)
                        {
                            Display.addMessgroesse(AppObjects.TemperatureParameters.sensorTyp);
                        }
                    }

                    if (AppObjects.FlowParameters.isActive)
                    {
                        if (AppObjects.DisplaySettings.SensorOrder[i] == Sensor_List_t.flowSensor)
                        {
                            Display.addMessgroesse(AppObjects.FlowParameters.sensorTyp);
                        }
                    }
                }
            }
            // Runs after all additions, with or without a stored order.
            Display.calculateMessgroessenParameters();
        }

        /// <summary>
        /// Pushes the stored colors from AppObjects.DisplaySettings into the color picker.
        /// </summary>
        public void updateColors()
        {
            UserControlColorControll.setSelectedDisplayColors(AppObjects.DisplaySettings.DisplayColors);
        }

        /// <summary>
        /// Sends colors ("DCC") first and the sensor order ("DSO") second. The order is written
        /// only if the color write succeeded, and the local settings are updated and the button
        /// hidden only if both succeeded. With an empty port name, nothing happens.
        /// </summary>
        private async void btSend_Click(object sender, RoutedEventArgs e)
        {
            InternalData_DisplayColors selectedDisplayColors = UserControlColorControll.getSelectedDisplayColors();

            // Payload for the device: a byte per slot. tempSensorArray holds the same slots as
            // enum values for the local settings.
            InternalData_DisplaySensorOrder selectedSensors = new InternalData_DisplaySensorOrder();

            Sensor_List_t[] tempSensorArray = new Sensor_List_t[MesstechnikCommunication.NUMBER_OF_SENSORS];

            selectedSensors.ui8_activeSensors = new byte[MesstechnikCommunication.NUMBER_OF_SENSORS];

            // Every slot starts as NotImplementedSensor, so unused slots are filled. Example with
            // four slots and [CO2, VOC] displayed: [CO2, VOC, NotImplemented, NotImplemented].
            for (int i = 0; i < selectedSensors.ui8_activeSensors.Length; i++)
            {
                selectedSensors.ui8_activeSensors[i] = ((byte)Sensor_List_t.NotImplementedSensor);
                tempSensorArray[i] = Sensor_List_t.NotImplementedSensor;
            }


            // Before the first display change the list is null and all slots stay
            // NotImplementedSensor.
            if (sensorsOnDisplay != null)
            {
                for (int i = 0; i < sensorsOnDisplay.Count; i++)
                {
                    selectedSensors.ui8_activeSensors[i] = ((byte)sensorsOnDisplay[i]);
                    tempSensorArray[i] = sensorsOnDisplay[i];
                }
            }




            if (AppObjects.SerialPortName != "")
            {
                try
                {
                    // Each send opens its own connection, which is closed again below on both the
                    // success and the exception path.
                    await AppObjects.Communication.Connect(AppObjects.SerialPortName, MesstechnikCommunication.BAUDRATE);

                    bool b_writeSuccess;
                    // Repeats the write while the communication layer reports busy. Thread.Sleep
                    // blocks the calling thread for WAITTIMEWHENBUSY (5 ms) between attempts.
                    do
                    {
                        b_writeSuccess = await AppObjects.Communication.write_Payload_DisplayColors("DCC", selectedDisplayColors, 0);
                        if (MesstechnikCommunication.CommunicationWasBusy() == true)
                        {
                            System.Threading.Thread.Sleep(MesstechnikCommunication.WAITTIMEWHENBUSY);
                        }
                    }
                    while (MesstechnikCommunication.CommunicationWasBusy() == true);

                    // b_writeSuccess holds the result of the last attempt, made once the link no
                    // longer reports busy.
                    if (b_writeSuccess == true)
                    {
                        do
                        {
                            b_writeSuccess = await AppObjects.Communication.write_Payload_DisplaySensorOrder("DSO", selectedSensors, 0);
                            if (MesstechnikCommunication.CommunicationWasBusy() == true)
                            {
                                System.Threading.Thread.Sleep(MesstechnikCommunication.WAITTIMEWHENBUSY);
                            }
                        }
                        while (MesstechnikCommunication.CommunicationWasBusy() == true);
                    }

                    if (b_writeSuccess == true)
                    {
                        // Reads the whole settings value, changes only colors and order, and
                        // assigns it back, so the other fields keep their values.
                        DisplayParameters_t temp = AppObjects.DisplaySettings;
                        temp.DisplayColors = selectedDisplayColors;
                        temp.SensorOrder = tempSensorArray;
                        AppObjects.DisplaySettings = temp;
                        btSend.Visibility = Visibility.Collapsed;
                    }

                    // The error counter is reset after a completed exchange, even when a write
                    // returned false.
                    await AppObjects.Communication.Disconnect();
                    AppObjects.CommunicationErrorCount = 0;

                }
                catch (Exception exception)
                {
                    // On failure the connection is closed and the message is shown, but
                    // CommunicationErrorCount is left unchanged and AppObjects.DisplaySettings is
                    // not touched.
                    await AppObjects.Communication.Disconnect();
                    MessageBox.Show(exception.Message);
                }
            }
        }

        /// <summary>
        /// Loads colors ("DCC") and sensor order ("DSO") from the device into
        /// AppObjects.DisplaySettings. Each read is repeated while the link reports busy. With an
        /// empty port name, nothing is read.
        /// </summary>
        public async Task readDisplayData()
        {
            if (AppObjects.SerialPortName != "")
            {
                try
                {
                    await AppObjects.Communication.Connect(AppObjects.SerialPortName, MesstechnikCommunication.BAUDRATE);

                    InternalData_DisplayColors tempColors;
                    do
                    {
                        // tempColors keeps the result of the last attempt, made once the link is
                        // no longer busy.
                        tempColors = await AppObjects.Communication.read_Payload_DisplayColors("DCC", 0);
                        if (MesstechnikCommunication.CommunicationWasBusy() == true)
                        {
                            System.Threading.Thread.Sleep(MesstechnikCommunication.WAITTIMEWHENBUSY);
                        }
                    }
                    while (MesstechnikCommunication.CommunicationWasBusy() == true);

                    InternalData_DisplaySensorOrder tempSensorOrder;
                    do
                    {
                        tempSensorOrder = await AppObjects.Communication.read_Payload_DisplaySensorOrder("DSO", 0);
                        if (MesstechnikCommunication.CommunicationWasBusy() == true)
                        {
                            System.Threading.Thread.Sleep(MesstechnikCommunication.WAITTIMEWHENBUSY);
                        }
                    }
                    while (MesstechnikCommunication.CommunicationWasBusy() == true);


                    // The settings are assigned back only after both reads finish, so an exception
                    // during either read leaves them unchanged.
                    DisplayParameters_t display = AppObjects.DisplaySettings;

                    display.DisplayColors = tempColors;

                    // A new array of NUMBER_OF_SENSORS slots; any slot the received bytes do not
                    // cover keeps the enum's default value.
                    display.SensorOrder = new Sensor_List_t[MesstechnikCommunication.NUMBER_OF_SENSORS];

                    for (int i = 0; i < tempSensorOrder.ui8_activeSensors.Length; i++)
                    {
                        // Each received byte is cast straight to Sensor_List_t, mirroring the byte
                        // cast used when sending.
                        display.SensorOrder[i] = (Sensor_List_t)(tempSensorOrder.ui8_activeSensors[i]);
                    }

                    AppObjects.DisplaySettings = display;

                    await AppObjects.Communication.Disconnect();
                    AppObjects.CommunicationErrorCount = 0;
                }
                catch (Exception ex)
                {
                    // AppObjects.CommunicationError closes the connection.
                    AppObjects.CommunicationError(ex.Message);
                }
            }
        }

        #region Event-Werte an Parent weitergeben

        /// <summary>
        /// The forwarders re-raise with this control as sender, so subscribers never see the inner
        /// Display or the tile. When nothing is subscribed, the null check turns the call into a
        /// no-op.
        /// </summary>
        private void btSettingsVOCClicked(object sender, EventArgs e)
        {
            if (btSettingVOCClicked != null)
            {
                btSettingVOCClicked(this, EventArgs.Empty);
            }
        }

        private void btSettingsHumidityClicked(object sender, EventArgs e)
        {
            if (btSettingHumidityClicked != null)
            {
                btSettingHumidityClicked(this, EventArgs.Empty);
            }
        }

        private void btSettingsTemperatureClicked(object sender, EventArgs e)
        {
            if (btSettingTemperatureClicked != null)
            {
                btSettingTemperatureClicked(this, EventArgs.Empty);
            }
        }

        private void btSettingsPressureClicked(object sender, EventArgs e)
        {
            if (btSettingPressureClicked != null)
            {
                btSettingPressureClicked(this, EventArgs.Empty);
            }
        }

        private void btSettingsCo2Clicked(object sender, EventArgs e)
        {
            if (btSettingCo2Clicked != null)
            {
                btSettingCo2Clicked(this, EventArgs.Empty);
            }
        }

        private void btSettingsFlowClicked(object sender, EventArgs e)
        {
            if (btSettingFlowClicked != null)
            {
                btSettingFlowClicked(this, EventArgs.Empty);
            }
        }
        #endregion
    }
}

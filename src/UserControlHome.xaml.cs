/*
 * Shows device identity data from AppObjects.DeviceParameters and lets the user change the
 * customer serial number. readHomeData fetches the standard and valve data from the device only
 * while no software version is stored, and updateDisplayedData copies the stored values into the
 * labels. btSend_Click writes the edited serial number to the device and updates the stored copy
 * once the write succeeds. The send button appears after any text change and is hidden after a
 * refresh or a successful write.
 */
using MesstechnikCommunication;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Threading;

namespace FeelConsumerTool
{
    /// <summary>
    /// Interaktionslogik für UserControlHome.xaml
    /// </summary>
    public partial class UserControlHome : UserControl
    {
        public UserControlHome()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Only copies stored values; it does not contact the device, so readHomeData must have
        /// filled DeviceParameters first for the labels to show device data.
        /// </summary>
        public void updateDisplayedData()
        {
            DeviceParameters_t temp = AppObjects.DeviceParameters;
            lHardwareVersion.Content = temp.st_hardwareVersion;
            lSoftwareVersion.Content = temp.st_softwareVersion;
            lPartnumber.Content = temp.i32_partNumber.ToString();
            lSerialnumber.Content = temp.st_Sn;
            lTypKey.Content = temp.st_TypKey;
            lLastCalibration.Content = temp.st_lastCalibration;
            lNextCalibration.Content = temp.st_nextCalibration;
            // Assigning Text raises TextChanged, which shows btSend; hiding it on the next line
            // undoes that, so the order of these two lines matters.
            tbCustomerSerialNummber.Text = temp.st_SnCustomer;
            btSend.Visibility = Visibility.Collapsed;
            tbCustomerSerialNummber.MaxLength = MesstechnikCommunication.MAX_SN_LENGTH;
        }

        /// <summary>
        /// Acts as a one-time load: once a non-empty software version is stored, later calls make
        /// no connection. Both reads are single attempts without the busy retry used elsewhere.
        /// </summary>
        public async Task readHomeData()
        {
            if (AppObjects.SerialPortName != "")
            {
                try
                {
                    // The fields are filled on a copy and assigned back as a whole, so fields not
                    // read here keep their values.
                    DeviceParameters_t temp = AppObjects.DeviceParameters;

                    if (temp.st_softwareVersion == "" || temp.st_softwareVersion == null)
                    {
                        await AppObjects.Communication.Connect(AppObjects.SerialPortName, MesstechnikCommunication.BAUDRATE);

                        InternalData_Components_StandartData_t tempStandartData = await AppObjects.Communication.read_Payload_Components_StandartData("ASD");
                        InternalData_Valve_Component_t tempValveData = await AppObjects.Communication.read_Payload_Valve_Component("AVD");

                        temp.st_softwareVersion = tempStandartData.st_softwareVersion;
                        temp.st_hardwareVersion = tempStandartData.st_pcbVersion;
                        temp.i32_partNumber = tempStandartData.i32_partNumber;
                        temp.st_Sn = tempStandartData.st_Sn;
                        temp.st_SnCustomer = tempStandartData.st_SnCustomer;
                        temp.st_TypKey = tempStandartData.st_TypKey;
                        temp.st_nextCalibration = "toDo";
                        temp.st_lastCalibration = "toDo";
                        temp.b_AutoZeroing = tempValveData.b_AutoZeroing;
                        temp.ui32_AutoZeroingTime = tempValveData.ui32_AutoZeroingTime;

                        AppObjects.DeviceParameters = temp;
                        await AppObjects.Communication.Disconnect();
                        AppObjects.CommunicationErrorCount = 0;
                    }


                }
                catch (Exception ex)
                {
                    // Errors are routed to AppObjects.CommunicationError instead of a message box,
                    // matching readDisplayData.
                    AppObjects.CommunicationError(ex.Message);
                }
            }
        }

        /// <summary>
        /// Removes NUL characters from the text. Any change, including a programmatic one, marks
        /// the serial number as unsent.
        /// </summary>
        private void tbCustomerSerialNummber_TextChanged(object sender, TextChangedEventArgs e)
        {
            tbCustomerSerialNummber.Text = tbCustomerSerialNummber.Text.Replace("\0", "");
            btSend.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Writes the text box content with the "ACS" command, passing VOCSensor as the sensor
        /// argument, and retries while the link is busy. The stored serial number changes and the
        /// button hides only when the last attempt reports success.
        /// </summary>
        private async void btSend_Click(object sender, RoutedEventArgs e)
        {
            if (AppObjects.SerialPortName != "")
            {
                try
                {
                    await AppObjects.Communication.Connect(AppObjects.SerialPortName, MesstechnikCommunication.BAUDRATE);

                    bool b_writeSuccess;
                    do
                    {
                        b_writeSuccess = await AppObjects.Communication.write_Payload3_DataString("ACS", Sensor_List_t.VOCSensor, tbCustomerSerialNummber.Text);
                        if (MesstechnikCommunication.CommunicationWasBusy() == true)
                        {
                            System.Threading.Thread.Sleep(MesstechnikCommunication.WAITTIMEWHENBUSY);
                        }
                    }
                    while (MesstechnikCommunication.CommunicationWasBusy() == true);

                    if (b_writeSuccess == true)
                    {
                        DeviceParameters_t temp = AppObjects.DeviceParameters;
                        temp.st_SnCustomer = tbCustomerSerialNummber.Text;
                        AppObjects.DeviceParameters = temp;
                        btSend.Visibility = Visibility.Collapsed;
                    }

                    // Here the error counter is reset before disconnecting, the reverse of the
                    // other send paths.
                    AppObjects.CommunicationErrorCount = 0;
                    await AppObjects.Communication.Disconnect();
                }
                catch (Exception exception)
                {
                    // On failure the connection is closed and the message is shown. The stored
                    // serial number and the button stay as they were.
                    await AppObjects.Communication.Disconnect();
                    MessageBox.Show(exception.Message);
                }
            }
        }
    }
}

/*
 * Lists the serial ports that Windows reports, with one label and one connect button per port, and
 * rebuilds both stacks at construction and then every five seconds. Clicking a port's button
 * recovers the port name from the button's name, stores it in AppObjects with a new communication
 * object, and raises ConnectEvent for the main window. If the chosen port drops out of a later
 * scan, the selection is cleared and DisconnectEvent is raised once. A WMI query of
 * Win32_SerialPort offers a second way to list ports, keeping those whose provider type is a modem
 * device.
 */
using System.IO.Ports;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
namespace FeelConsumerTool
{
    public partial class UserControlConnect : UserControl
    {
        /// <summary>
        /// Private member variable
        /// </summary>
		private string s_SelectedComPort;

        // events
        public event EventHandler ConnectEvent; // event declaration
        /// <summary>
        /// Raised by the port scan, not by any button, when the selected port disappears.
        /// </summary>
        public event EventHandler DisconnectEvent;

        // timer for response time of devices
        private DispatcherTimer dispatcherTimer = new DispatcherTimer();

        // constructor
        public UserControlConnect()
        {
            // initialize
            InitializeComponent();

            // get new connections
            checkForConnections_Async();
            
            s_SelectedComPort = "";

            dispatcherTimer.Tick += dispatcherTimer_Tick_Async;
            // Every five seconds both stacks are cleared and rebuilt, so each port's button is a
            // new object after every scan.
            dispatcherTimer.Interval = new TimeSpan(0, 0, 5);
            dispatcherTimer.Start();
        }

        /// <summary>
        /// async void because an event handler can't return a Task. The awaited scan resumes on the
        /// UI thread, where the stacks are rebuilt.
        /// </summary>
        private async void dispatcherTimer_Tick_Async(Object? sender, EventArgs e)
        {
            await checkForConnections_Async();
        }

        // event caller

        // Connect event:
        private void myConnectEvent(EventArgs e)
        {
            // With no subscribers the event is null, so it is checked before invoking.
            if (ConnectEvent != null)
                ConnectEvent(this, e); // invoke parent event
        }
        private void myDisconnectEvent(EventArgs e)
        {
            if (DisconnectEvent != null)
                DisconnectEvent(this, e); // invoke parent event
        }

        //event handeling
        private void btConnect_Click(object sender, RoutedEventArgs e)
        {
            // The sender is one of the per-port buttons built in checkForConnections_Async.
            Button b = (Button)sender; // dynamic button gets the thing, because fun
            // Removing the prefix gives back the port: a button named btConnect_COM3 yields COM3.
            s_SelectedComPort = b.Name.Replace("btConnect_", ""); // set com port

            AppObjects.SerialPortName = s_SelectedComPort;
            // A new communication object is created on every click, after the port name it will
            // use has been stored.
            AppObjects.Communication = new MesstechnikCommunication();

            myConnectEvent(e); // call event
        }

        

        /// <summary>
        /// Async method that does the collecting of all the USBs
        /// </summary>
        /// <returns>List of device IDs</returns>
        private async Task<List<string>> GetUSBDevices()
        {
            List<string> devices = new List<string>(); // Liss of only the USB ports

            ManagementObjectCollection? collection;
            using (var searcher = new ManagementObjectSearcher(
                "Select * From Win32_SerialPort"))
            {
                // Get runs the WMI query. The searcher is disposed here, but its results stay in
                // the collection, which is disposed after the loop.
                collection = searcher.Get();
            }

            // Get only the valid Com ports:
            using (var enumerator = collection.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    var device = enumerator.Current;

                    // Each property read is pushed to the thread pool and awaited, so the WMI
                    // lookups don't run on the calling thread.
                    var ProviderType  = await Task.Run(() =>
                        {
                            return (string)device.GetPropertyValue("ProviderType");
                        });
                    var deviceId = await Task.Run(() =>
                        {
                            return (string)device.GetPropertyValue("DeviceID");
                        });
                    
                    // Only ports whose ProviderType is exactly "Modem Device" are kept. A null
                    // value compares unequal and is skipped.
                    if (ProviderType == "Modem Device")
                    {
                        devices.Add(deviceId);
                    }
                    
                }
            }
            collection.Dispose();

            return devices;
        }

        private async Task checkForConnections_Async()
        {

            bool b_selectedComportFound = false;

            // Both stacks are emptied before the rebuild, so the labels and buttons stay paired by
            // index.
            spComPorts.Children.Clear();
            spConnectButtons.Children.Clear();

            foreach (string t_port in await Task.Run(() => { return SerialPort.GetPortNames(); }))
            {
                Label label = new Label();
                Button btConnect = new Button();

                // Thickness is a struct, so this is a copy of the label's margin. Its top of 10 is
                // used for both the label and the button, so each row lines up.
                Thickness myMargin = label.Margin;
                myMargin.Top = 10;

                // label for port name
                label.Content = t_port;
                label.Foreground = new SolidColorBrush(Colors.White);
                label.Height = 30;
                label.HorizontalAlignment = HorizontalAlignment.Left;
                label.Margin = myMargin;

                // button for connection
                btConnect.Content = "connect";
                btConnect.Height = 30;
                btConnect.Width = 100;
                // The port name is stored in the button's name, and btConnect_Click later strips
                // the prefix off again.
                btConnect.Name = "btConnect_" + t_port;
                btConnect.Click += new RoutedEventHandler(btConnect_Click);
                btConnect.Style = FindResource("connectButtonTemplate") as Style;
                btConnect.Margin = myMargin;

                spComPorts.Children.Add(label);
                spConnectButtons.Children.Add(btConnect);

                if (s_SelectedComPort == t_port)
                {
                    b_selectedComportFound = true;
                }
            }

            // Raises a disconnect when the selected port vanishes, once: the selection is cleared.
            if (s_SelectedComPort != "" && b_selectedComportFound == false)
            {
                s_SelectedComPort = "";
                myDisconnectEvent(new EventArgs());
            }
        }
    }
}

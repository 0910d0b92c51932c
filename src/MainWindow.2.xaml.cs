/*
 * Runs the main window's navigation: a column of radio buttons swaps which of five user-control
 * screens is visible, records the choice in the Screen flags, and moves a rectangle and two
 * ellipses beside the checked button. Connecting, from either the connect screen's event or the
 * toolbar button, reads data for each screen on worker threads one after another, reveals the menu
 * and lands on Home. Disconnecting hides the menu and the screens and shows the connect screen
 * again. Two dispatcher timers run for the window's whole life. Automated readings start only when
 * the Sensors screen opens, and every other screen change and each disconnect stops them.
 */
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using System.Windows.Controls;
using System.Windows.Threading;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Legends;
using OxyPlot.Series;
using OxyPlot.Wpf;

namespace FeelConsumerTool
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Five flags naming the current screen. Screen is a mutable struct held in a field, so the
        /// handlers' member assignments change it in place. Each menu handler sets exactly one flag
        /// true. After construction all are false, and showActiveButton then falls back to Home.
        /// Disconnect leaves the flags as they are, and the Home handler run at the end of Connect
        /// overwrites them.
        /// </summary>
        private Screen MainScreen;

        /// <summary>
        /// Drives checkConnectionErrors every two seconds, whether or not a device is connected.
        /// </summary>
        private DispatcherTimer dispatcherTimer = new DispatcherTimer();
        /// <summary>
        /// Ticks once a second, but its handler moves the marker only while the Home button is
        /// visible.
        /// </summary>
        private DispatcherTimer showActiveButtonTimer = new DispatcherTimer();

        /// <summary>
        /// Wires the connect screen's events, starts both timers and subscribes to the Display
        /// screen's six settings events. No screen is selected here.
        /// </summary>
        public MainWindow()
        {
            
            InitializeComponent();

            //Connection
            UserControlConnect.ConnectEvent += UserControlConnect_connectEvent;
            UserControlConnect.DisconnectEvent += UserControlConnect_DisconnectEvent;

            // reset this
            this.MainScreen.Home = false;
            this.MainScreen.Sensors = false;
            this.MainScreen.Outputs = false;
            this.MainScreen.Display = false;
            this.MainScreen.Datalog = false;

            // enable stuff
            btDisplay.IsEnabled = true;

            // menu markner
            showActiveButtonTimer.Tick += new EventHandler(showActiveButton);
            showActiveButtonTimer.Interval = new TimeSpan(0, 0, 1);
            showActiveButtonTimer.Start();

            // check for connection error every 2 seconds
            dispatcherTimer.Tick += new EventHandler(checkConnectionErrors); // then call him event
            dispatcherTimer.Interval = new TimeSpan(0, 0, 2); // on time
            dispatcherTimer.Start();


            // settings event
            UserControlDisplay.btSettingVOCClicked += btSettingsVOCClicked;
            UserControlDisplay.btSettingTemperatureClicked += btSettingsTemperatureClicked;
            UserControlDisplay.btSettingHumidityClicked += btSettingsHumidityClicked;
            UserControlDisplay.btSettingPressureClicked += btSettingsPressureClicked;
            UserControlDisplay.btSettingCo2Clicked += btSettingsCo2Clicked;
            UserControlDisplay.btSettingFlowClicked += btSettingsFlowClicked;

        }

        /// <summary>
        /// The Home button is visible only between MainWindow_Connect and MainWindow_Disconnect, so
        /// the once-a-second re-placement happens only while the menu is shown.
        /// </summary>
        private void showActiveButton(Object? sender, EventArgs e)
        {
            if (btHome.Visibility == Visibility.Visible)
            {
                showActiveButton();
            }          
        }

        private void checkConnectionErrors(Object? sender, EventArgs e)
        {           
            // Three or more counted communication failures end the session; the counter is reset
            // only after the user dismisses the message box, since MessageBox.Show blocks until
            // then. The check pauses meanwhile, as ticks still arrive during the message box.
            if (AppObjects.CommunicationErrorCount >= 3)
            {
                dispatcherTimer.Stop();

                // Disconnect runs before the message box, so the menu and screens are already
                // hidden while the user reads the message.
                MainWindow_Disconnect();
               
                MessageBox.Show("Connection to the device lost");
                AppObjects.CommunicationErrorCount = 0;
                dispatcherTimer.Start();
            }
        }

        /// <summary>
        /// Raised after a port's connect button has stored the port name and created the
        /// communication object.
        /// </summary>
        private void UserControlConnect_connectEvent(object sender, EventArgs e)
        {
            MainWindow_Connect();
        }

        /// <summary>
        /// Raised by the connect screen's periodic scan when the selected serial port is no longer
        /// listed.
        /// </summary>
        private void UserControlConnect_DisconnectEvent(object sender, EventArgs e)
        {
            MainWindow_Disconnect();
        }

        private void btClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Shared with the title-area double-click handler, which toggles the same way.
        /// </summary>
        private void btMax_Click(object sender, RoutedEventArgs e)
        {
            if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
            }
            else
            {
                WindowState = WindowState.Maximized;
            }
        }

        private void btMin_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

       

        /// <summary>
        /// Resizing moves the menu buttons, so the marker is recomputed from their new coordinates.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            showActiveButton();
        }

        /// <summary>
        /// Also called at the end of MainWindow_Connect with a dummy sender. Unlike the other menu
        /// handlers, it checks its own button and shows the marker rectangle again after Disconnect
        /// hid it.
        /// </summary>
        private void btHome_Click(object sender, RoutedEventArgs e)
        {

            btHome.IsChecked = true;

            this.MainScreen.Home = true;
            this.MainScreen.Sensors = false;
            this.MainScreen.Outputs = false;
            this.MainScreen.Display = false;
            this.MainScreen.Datalog = false;

            this.UserControlSensors.Visibility = Visibility.Hidden;
            this.UserControlOutputs.Visibility = Visibility.Hidden;
            this.UserControlDisplay.Visibility = Visibility.Hidden;
            this.UserControlDatalog.Visibility = Visibility.Hidden;
            this.UserControlHome.Visibility = Visibility.Visible;

            // stopping automated readings when using another screen
            this.UserControlSensors.stopAutomatedReadings();

            this.UserControlHome.Visibility = Visibility.Visible;

            this.RectangleActiveButton.Visibility = Visibility.Visible;

            showActiveButton();
        }

        /// <summary>
        /// Reloads the sensor buttons and then starts automated readings. The six settings handlers
        /// at the end route through here before opening one sensor's settings.
        /// </summary>
        private void btSensors_Click(object sender, RoutedEventArgs e)
        {
            this.MainScreen.Home = false;
            this.MainScreen.Sensors = true;
            this.MainScreen.Outputs = false;
            this.MainScreen.Display = false;
            this.MainScreen.Datalog = false;

            this.UserControlSensors.Visibility = Visibility.Visible;
            this.UserControlHome.Visibility = Visibility.Hidden;
            this.UserControlOutputs.Visibility = Visibility.Hidden;
            this.UserControlDatalog.Visibility = Visibility.Hidden;
            this.UserControlDisplay.Visibility = Visibility.Hidden;

            showActiveButton();

            // reload sensor settings
            this.UserControlSensors.reloadSensorButtons();

            // restart automated readings
            this.UserControlSensors.startAutomatedReadings();
        }

        /// <summary>
        /// Reloads the output buttons on each visit, after the screen is made visible.
        /// </summary>
        private void btOutputs_Click(object sender, RoutedEventArgs e)
        {
            this.MainScreen.Home = false;
            this.MainScreen.Sensors = false;
            this.MainScreen.Outputs = true;
            this.MainScreen.Display = false;
            this.MainScreen.Datalog = false;

            this.UserControlOutputs.Visibility = Visibility.Visible;
            this.UserControlHome.Visibility = Visibility.Hidden;
            this.UserControlSensors.Visibility = Visibility.Hidden;
            this.UserControlDatalog.Visibility = Visibility.Hidden;
            this.UserControlDisplay.Visibility = Visibility.Hidden;

            showActiveButton();

            // reload output settings
            UserControlOutputs.reloadOutputButtons();

            // stopping automated readings when using another screen
            this.UserControlSensors.stopAutomatedReadings();

        }

        /// <summary>
        /// addMessgroessen and updateColors run on every visit, after the screen is made visible
        /// and the marker has moved.
        /// </summary>
        private void btDisplay_Click(object sender, RoutedEventArgs e)
        {
            // handling booleans
            this.MainScreen.Home = false;
            this.MainScreen.Sensors = false;
            this.MainScreen.Outputs = false;
            this.MainScreen.Display = true;
            this.MainScreen.Datalog = false;

            // handling visibilities
            this.UserControlDisplay.Visibility = Visibility.Visible;
            this.UserControlOutputs.Visibility = Visibility.Hidden;
            this.UserControlHome.Visibility = Visibility.Hidden;
            this.UserControlSensors.Visibility = Visibility.Hidden;
            this.UserControlDatalog.Visibility = Visibility.Hidden;

            showActiveButton();

            this.UserControlDisplay.addMessgroessen();
            this.UserControlDisplay.updateColors();


            // stopping automated readings when using another screen
            this.UserControlSensors.stopAutomatedReadings();
        }

        /// <summary>
        /// Unlike the other screens, nothing is reloaded on entry; only the visibilities and flags
        /// change.
        /// </summary>
        private void btDatalog_Click(object sender, RoutedEventArgs e)
        {
            this.MainScreen.Home = false;
            this.MainScreen.Sensors = false;
            this.MainScreen.Outputs = false;
            this.MainScreen.Display = false;
            this.MainScreen.Datalog = true;

            this.UserControlDatalog.Visibility = Visibility.Visible;
            this.UserControlOutputs.Visibility = Visibility.Hidden;
            this.UserControlHome.Visibility = Visibility.Hidden;
            this.UserControlSensors.Visibility = Visibility.Hidden;
            this.UserControlDisplay.Visibility = Visibility.Hidden;
            showActiveButton();

            // stopping automated readings when using another screen
            this.UserControlSensors.stopAutomatedReadings();
        }

        /// <summary>
        /// The first true flag in the order Home, Sensors, Outputs, Display, Datalog picks the
        /// button, and Home is the default when none is set. The button is checked, and the
        /// rectangle and two ellipses are placed from its position. All three share a 40-unit
        /// upward shift.
        /// </summary>
        private void showActiveButton()
        {
            RadioButton BtToShow = btHome;

            if (this.MainScreen.Home == true)
            {
                BtToShow = btHome;
            }
            else if (this.MainScreen.Sensors == true)
            {
                BtToShow = btSensors;
            }
            else if (this.MainScreen.Outputs == true)
            {
                BtToShow = btOutputs;
            }
            else if (this.MainScreen.Display == true)
            {
                BtToShow = btDisplay;
            }
            else if (this.MainScreen.Datalog == true)
            {
                BtToShow = btDatalog;
            }

            BtToShow.IsChecked = true;

            // Get the x and y coordinates of the element relative to the main window
            Point relativePoint = BtToShow.TransformToAncestor(this).Transform(new Point(0, 0));
            // Example: a button whose top is at Y = 140 gives yOffset = 100.
            double yOffset = relativePoint.Y - 40 ; //bc of margins, but maximizing screen keels this working

            // Left edge fixed at 206. With yOffset 100 and an ellipse height of 20, the top is 100
            // - 10 = 90.
            RectangleActiveButton.Margin = new Thickness(206, yOffset - (Ellipse1ActiveButton.ActualHeight / 2), 0, 0);

            // Ellipse 1 ends just above the button: 140 - 20 - 40 = 80.
            Ellipse1ActiveButton.Margin = new Thickness(160, relativePoint.Y - Ellipse1ActiveButton.ActualHeight - 40, 0, 0);

            // Ellipse 2 starts at the button's bottom edge: with a button height of 50, 140 + 50 -
            // 40 = 150.
            Ellipse2ActiveButton.Margin = new Thickness(160, relativePoint.Y + BtToShow.ActualHeight - 40, 0, 0);
        }


        /// <summary>
        /// Any left press that reaches the window itself starts a window drag, so the window can be
        /// moved from any area whose controls don't handle the press.
        /// </summary>
        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            this.DragMove();
        }

        /// <summary>
        /// The button's text holds the state. MainWindow_Connect sets it to "Disconnect" and
        /// MainWindow_Disconnect sets it back to "Connect", so comparing the text picks the
        /// opposite action.
        /// </summary>
        private void btConnect_Click(object sender, RoutedEventArgs e)
        {

            if (btConnect.Content.ToString() == "Connect")
            {
                MainWindow_Connect();

            }
            else
            {
                MainWindow_Disconnect();
               
            }
        }

        

        // ################# connection functions #################
        public async void MainWindow_Connect()
        {
            this.btConnect.Content = "Disconnect";


            this.UserControlConnect.Visibility = Visibility.Hidden;
            
            // Each read runs on the thread pool and is awaited before the next, in the order Home,
            // Sensors, Outputs, Display. After each await the method resumes on the UI thread, so
            // updateDisplayedData and the visibility changes below touch the controls from there.
            await Task.Run(this.UserControlHome.readHomeData);
            this.UserControlHome.updateDisplayedData();
            await Task.Run(this.UserControlSensors.readSensorData);
            await Task.Run(this.UserControlOutputs.readOutputData);
            await Task.Run(this.UserControlDisplay.readDisplayData);
            // The menu and the toolbar button appear only after all four reads have finished.
            this.btHome.Visibility = Visibility.Visible;
            this.btDisplay.Visibility = Visibility.Visible;
            this.btOutputs.Visibility = Visibility.Visible;
            this.btSensors.Visibility = Visibility.Visible;
            this.btConnect.Visibility = Visibility.Visible;



            // Selecting Home sets the flags, shows the Home screen, stops automated readings and
            // places the marker.
            btHome_Click(new object(), new RoutedEventArgs());
        }

        /// <summary>
        /// Called from the toolbar button, the connect screen's event and the error timer. It
        /// undoes Connect's visibility changes and unchecks every menu button.
        /// </summary>
        public void MainWindow_Disconnect()
        {
            this.btConnect.Content = "Connect";

            this.RectangleActiveButton.Visibility = Visibility.Hidden;
            // With the toolbar button hidden, a new connection can only start from the connect
            // screen.
            this.btConnect.Visibility = Visibility.Hidden;

            // set checked menu to 0
            this.btHome.IsChecked = false;
            this.btDatalog.IsChecked = false; ;
            this.btDisplay.IsChecked = false;
            this.btOutputs.IsChecked = false;
            this.btSensors.IsChecked = false;

            // Collapsed rather than Hidden, so the buttons take no layout space while
            // disconnected.
            this.btHome.Visibility = Visibility.Collapsed;
            this.btDatalog.Visibility = Visibility.Collapsed;;
            this.btDisplay.Visibility = Visibility.Collapsed;
            this.btOutputs.Visibility = Visibility.Collapsed;
            this.btSensors.Visibility = Visibility.Collapsed;

            this.UserControlHome.Visibility = Visibility.Hidden;
            this.UserControlSensors.Visibility = Visibility.Hidden;
            this.UserControlOutputs.Visibility = Visibility.Hidden;
            this.UserControlDisplay.Visibility = Visibility.Hidden;
            this.UserControlDatalog.Visibility = Visibility.Hidden;

            this.UserControlConnect.Visibility = Visibility.Visible;

            // stopping automated readings since they need a connection
            this.UserControlSensors.stopAutomatedReadings();
        }

        /// <summary>
        /// Re-places the marker whenever the connect screen is shown or hidden.
        /// </summary>
        private void UserControlConnect_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            showActiveButton();
        }

        private void Start_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            btMax_Click(sender, e);
        }

        /// <summary>
        /// Each settings handler first switches to the Sensors screen, which reloads its buttons
        /// and starts automated readings. It then calls that screen's own click handler for the
        /// chosen sensor.
        /// </summary>
        private void btSettingsVOCClicked(object sender, EventArgs e)
        {
            // show sensor page
            this.btSensors_Click(sender, new RoutedEventArgs());

            // open VOC settings in sensor user control
            this.UserControlSensors.btVOC_Click(sender, new RoutedEventArgs());
        }

        private void btSettingsHumidityClicked(object sender, EventArgs e)
        {
            // show sensor page
            this.btSensors_Click(sender, new RoutedEventArgs());

            // open Humidity settings in sensor user control
            this.UserControlSensors.btHumidity_Click(sender, new RoutedEventArgs());
        }

        private void btSettingsTemperatureClicked(object sender, EventArgs e)
        {
            // show sensor page
            this.btSensors_Click(sender, new RoutedEventArgs());

            // open temperature settings in sensor user control
            this.UserControlSensors.btTemperature_Click(sender, new RoutedEventArgs());
        }

        private void btSettingsPressureClicked(object sender, EventArgs e)
        {
            // show sensor page
            this.btSensors_Click(sender, new RoutedEventArgs());

            // open pressure settings in sensor user control
            this.UserControlSensors.btPressure_Click(sender, new RoutedEventArgs());
        }

        private void btSettingsCo2Clicked(object sender, EventArgs e)
        {
            // show sensor page
            this.btSensors_Click(sender, new RoutedEventArgs());

            // open CO2 settings in sensor user control
            this.UserControlSensors.btCo2_Click(sender, new RoutedEventArgs());
        }

        private void btSettingsFlowClicked(object sender, EventArgs e)
        {
            // show sensor page
            this.btSensors_Click(sender, new RoutedEventArgs());

            // open flow settings in sensor user control
            this.UserControlSensors.btFlow_Click(sender, new RoutedEventArgs());
        }

        /// <summary>
        /// If more than one flag were true, the order of the checks in showActiveButton, not the
        /// order of declaration here, decides which button is marked.
        /// </summary>
        private struct Screen
        {
            public bool Home;
            public bool Sensors;
            public bool Outputs;
            public bool Display;
            public bool Datalog;
        }
    }
}

/*
 * A hover tile for one sensor type. The constructor sets its label and icon from the sensor. Mouse
 * enter shows either the plus or the minus button, the settings button and any direction buttons
 * whose public flags are set, and lays them out in the grid by how many are shown. Mouse leave
 * hides them all again. Each button click only raises an event with the tile as sender, so the
 * owner sets the flags and handles the moves.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace FeelConsumerTool.UserControlls.UserInterfaces
{
    /// <summary>
    /// Interaction logic for UserControlScreenMessgroesse.xaml
    /// </summary>
    public partial class UserControlScreenMessgroesse : UserControl
    {
        /// <summary>
        /// Set once in the constructor. A sensor type that matches no branch there keeps the label
        /// and image the XAML gives them.
        /// </summary>
        public MesstechnikCommunication.Sensor_List_t Sensor;
        /// <summary>
        /// Read on every mouse enter: true shows the plus button, false shows the minus button, so
        /// only one of the two appears.
        /// </summary>
        public bool PlusActive;
        /// <summary>
        /// The four direction flags are cleared by the constructor and read on each mouse enter.
        /// Each flag set to true adds its button to the layout.
        /// </summary>
        public bool upActive;
        public bool downActive;
        public bool leftActive;
        public bool rightActive;
        public UserControlScreenMessgroesse(MesstechnikCommunication.Sensor_List_t sensor)
        {
            InitializeComponent();
            Sensor = sensor;
            this.HorizontalAlignment = HorizontalAlignment.Stretch;
            this.VerticalAlignment = VerticalAlignment.Stretch;
            upActive = false;
            downActive = false;
            leftActive = false;
            rightActive = false;

            // FindResource throws if the key is missing. The as-cast yields null if the resource
            // is not a BitmapImage.
            if (Sensor == MesstechnikCommunication.Sensor_List_t.DigitalPressureSensorSMI)
            {
                this.labelMessgroesse.Content = "Pressure";
                ImageMessgroesse.Source = FindResource("IconPressure") as BitmapImage;
            }
            else if (Sensor == MesstechnikCommunication.Sensor_List_t.VOCSensor)
            {
                this.labelMessgroesse.Content = "Voc";
                ImageMessgroesse.Source = FindResource("IconVoc") as BitmapImage;
            }
            else if (Sensor == MesstechnikCommunication.Sensor_List_t.HumiditySensor)
            {
                this.labelMessgroesse.Content = "Humidity";
                ImageMessgroesse.Source = FindResource("IconHumidity") as BitmapImage;
            }
            else if (Sensor == MesstechnikCommunication.Sensor_List_t.TemperatureSensor)
            {
                this.labelMessgroesse.Content = "Temperature";
                ImageMessgroesse.Source = FindResource("IconTemperature") as BitmapImage;
            }
            else if (Sensor == MesstechnikCommunication.Sensor_List_t.CO2SensorEE895)
            {
                this.labelMessgroesse.Content = "CO2";
                ImageMessgroesse.Source = FindResource("IconCo2") as BitmapImage;
            }
            else if (Sensor == MesstechnikCommunication.Sensor_List_t.flowSensor)
            {
                this.labelMessgroesse.Content = "Flow";
                ImageMessgroesse.Source = FindResource("IconFlow") as BitmapImage;
            }
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            // Starts at 2 because plus-or-minus and settings are always shown, and each active
            // direction adds one.
            uint number_of_Buttons = 2;
            if (this.PlusActive == true)
                btPlus.Visibility = Visibility.Visible;
            else
                btMinus.Visibility= Visibility.Visible;
            btSettings.Visibility = Visibility.Visible;
            if(leftActive == true)
            {
                btLeft.Visibility = Visibility.Visible;
                number_of_Buttons = number_of_Buttons + 1;
            }
            if (rightActive == true)
            {
                btRight.Visibility = Visibility.Visible;
                number_of_Buttons = number_of_Buttons + 1;
            }
            if (downActive == true)
            {
                btDown.Visibility = Visibility.Visible;
                number_of_Buttons = number_of_Buttons + 1;
            }
            if (upActive == true)
            {
                btUp.Visibility = Visibility.Visible;
                number_of_Buttons = number_of_Buttons + 1;
            }
            // Only when no direction button is shown do minus and settings stretch over both rows.
            if (number_of_Buttons == 2)
            {
                Grid.SetRowSpan(btMinus, 2);
                Grid.SetRowSpan(btSettings, 2);
            }
            else
            {
                Grid.SetRowSpan(btMinus, 1);
                Grid.SetRowSpan(btSettings, 1);
            }
            // With exactly one direction button, all four are moved to column 0 and span two
            // columns, so the one visible button fills the row. For example, only rightActive
            // gives a count of 3, and btRight fills columns 0 and 1.
            if (number_of_Buttons == 3)
            {
                Grid.SetColumn(btLeft, 0);
                Grid.SetColumn(btRight, 0);
                Grid.SetColumn(btDown, 0);
                Grid.SetColumn(btUp, 0);
                Grid.SetColumnSpan(btLeft, 2);
                Grid.SetColumnSpan(btRight, 2);
                Grid.SetColumnSpan(btDown, 2);
                Grid.SetColumnSpan(btUp, 2);
            }
            else
            {
                Grid.SetColumnSpan(btLeft, 1);
                Grid.SetColumnSpan(btRight, 1);
                Grid.SetColumnSpan(btDown, 1);
                Grid.SetColumnSpan(btUp, 1);
            }
            // With two direction buttons, left and up go to column 0 and right and down to column
            // 1. For five or six buttons, the columns are not set here and stay as the XAML or an
            // earlier hover left them.
            if (number_of_Buttons == 4)
            {
                Grid.SetColumn(btLeft, 0);
                Grid.SetColumn(btRight, 1);
                Grid.SetColumn(btDown, 1);
                Grid.SetColumn(btUp, 0);
            }

        }

        /// <summary>
        /// Hides every button regardless of the flags, so the next mouse enter rebuilds the layout
        /// from the current flags. Hidden keeps the buttons' layout space.
        /// </summary>
        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            btPlus.Visibility = Visibility.Hidden;
            btMinus.Visibility = Visibility.Hidden;
            btLeft.Visibility = Visibility.Hidden;
            btRight.Visibility = Visibility.Hidden;
            btSettings.Visibility = Visibility.Hidden;
            btDown.Visibility = Visibility.Hidden;
            btUp.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Raises the event only if it has subscribers, with this tile as sender and no data.
        /// </summary>
        private void btMinus_Click(object sender, RoutedEventArgs e)
        {
            if (btMinusClicked != null)
                btMinusClicked(this, EventArgs.Empty);
        }
        private void btSettings_Click(object sender, RoutedEventArgs e)
        {
            if (btSettingClicked != null)
                btSettingClicked(this, EventArgs.Empty);
        }
        public event EventHandler btPlusClicked;
        public event EventHandler btMinusClicked;
        public event EventHandler btSettingClicked;
        /// <summary>
        /// Left and up both raise PositionMinus, and right and down both raise PositionPlus. The
        /// horizontal and vertical arrows share one ordering direction.
        /// </summary>
        public event EventHandler PositionMinus;
        public event EventHandler PositionPlus;

        private void btRight_Click(object sender, RoutedEventArgs e)
        {
            if (PositionPlus != null)
                PositionPlus(this, EventArgs.Empty);
        }

        private void btLeft_Click(object sender, RoutedEventArgs e)
        {
            if (PositionMinus != null)
                PositionMinus(this, EventArgs.Empty);
        }

        private void btUp_Click(object sender, RoutedEventArgs e)
        {
            if (PositionMinus != null)
                PositionMinus(this, EventArgs.Empty);
        }

        private void btDown_Click(object sender, RoutedEventArgs e)
        {
            if (PositionPlus != null)
                PositionPlus(this, EventArgs.Empty);
        }

        private void btPlus_Click(object sender, RoutedEventArgs e)
        {
            if (btPlusClicked != null)
                btPlusClicked(this, EventArgs.Empty);
        }
    }


}

/*
 * Shows one output as a tile with an icon, the output's name and the sensor that feeds it, and
 * lets the user pick that sensor from a list. addSourceButton fills the gbSource panel with one
 * button per distinct sensor name. While the pointer is over the tile and more than one source
 * exists, btSource appears, and clicking it opens the panel. Picking a source writes its display
 * text into btSource.Content, which is the only place the choice is stored: getSource maps that
 * text back to a Sensor_List_t, so the strings in SensorTypToString and getSource must match.
 * Hover recolours the tile and icon the same way the image button does.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MesstechnikCommunication;
using Color = System.Drawing.Color;

namespace FeelConsumerTool.UserControlls.UserInterfaces

{
    /// <summary>
    /// Interaction logic for UserControllOutputButton.xaml
    /// </summary>
    public partial class UserControllOutputButton : UserControl
    {

        /// <summary>
        /// Holds the original icon, which mouse-leave restores. The hover handlers cast it to
        /// BitmapSource.
        /// </summary>
        ImageSource myImage;

        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Counts the source buttons added so far. It names each new button, and only above 1 is
        /// the source picker offered on hover.
        /// </summary>
        int i_SourcesCount = 0;
        public event RoutedEventHandler Click;
        /// <summary>
        /// openSourceSelection fires when the picker panel opens. closeSourceSelection fires when
        /// it closes, either because a source was chosen or because the tile was clicked.
        /// </summary>
        public event RoutedEventHandler openSourceSelection;
        public event RoutedEventHandler closeSourceSelection;
        public event RoutedEventHandler newSource ;

        public UserControllOutputButton()
        {
            InitializeComponent();
        }


        public void setImage(ImageSource Image)
        {
            this.myImage = Image;
            buttonImage.Source = myImage;
        }

        public void setOutputText(string Text)
        {
            lOutputName.Content = Text;
        }

        /// <summary>
        /// Writes both the label and btSource. getSource later reads only btSource, so any text not
        /// in its list reads back as NotImplementedSensor.
        /// </summary>
        public void setSource(string st_source)
        {
            lSource.Content = st_source;
            btSource.Content = st_source;
        }

        public void setSource(MesstechnikCommunication.Sensor_List_t sensor)
        {
            string st_source = SensorTypToString(sensor);

            lSource.Content = st_source;
            btSource.Content = st_source;
        }

        public MesstechnikCommunication.Sensor_List_t getSource()
        {
            // Any text not matched below, including "no source", falls back to
            // NotImplementedSensor. Example: after setSource(Sensor_List_t.CO2SensorEE895),
            // btSource holds "CO2" and this method returns CO2SensorEE895.
            MesstechnikCommunication.Sensor_List_t rtn = MesstechnikCommunication.Sensor_List_t.NotImplementedSensor;
            if (((string)btSource.Content) == "Temperature") 
            { 
                rtn = MesstechnikCommunication.Sensor_List_t.TemperatureSensor;
            }
            else if (((string)btSource.Content) == "CO2")
            {
                rtn = MesstechnikCommunication.Sensor_List_t.CO2SensorEE895;
            }
            else if (((string)btSource.Content) == "VOC")
            {
                rtn = MesstechnikCommunication.Sensor_List_t.VOCSensor;
            }
            else if (((string)btSource.Content) == "Pressure")
            {
                rtn = MesstechnikCommunication.Sensor_List_t.DigitalPressureSensorSMI;
            }
            else if (((string)btSource.Content) == "Flow")
            {
                rtn = MesstechnikCommunication.Sensor_List_t.flowSensor;
            }
            else if (((string)btSource.Content) == "Humidity")
            {
                rtn = MesstechnikCommunication.Sensor_List_t.HumiditySensor;
            }
            return rtn;
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // While the picker is open, a click on the tile closes it instead of raising Click.
            if (gbSource.Visibility != Visibility.Visible)
            {
                if (Click != null)
                {
                    Click(this, e);
                }
            }
            else
            {
                if (closeSourceSelection != null)
                {
                    closeSourceSelection(this, e);
                }
                gbSource.Visibility = Visibility.Hidden;
            }

        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            Background.Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0));
            lOutputName.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 255));
            lSource.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 255));
            // With one source or none there is nothing to choose, so the picker button stays
            // hidden and the label keeps showing the source name.
            if (i_SourcesCount > 1)
            {
                btSource.Visibility = Visibility.Visible;
                lSource.Content = "Source:";
            }

            BitmapSource bitmapsource = (BitmapSource)myImage;
            Bitmap image = BitmapFromSource(bitmapsource);
            // Uses the same red-channel threshold as the image button: R below 150 becomes opaque
            // white, and anything else becomes fully transparent.
            for (int x = 0; x < image.Width; x++)
            {
                for (int y = 0; y < image.Height; y++)
                {
                    Color cOldPix = image.GetPixel(x, y);
                    if (cOldPix.R < 150)
                    {
                        image.SetPixel(x, y, Color.FromArgb(255, 255, 255, 255));
                    }
                    else
                    {
                        image.SetPixel(x, y, Color.FromArgb(0, 0, 0, 0));
                    }
                }
            }
            buttonImage.Source = ConvertBitmap(image);
            image.Dispose();
        }

        /// <summary>
        /// Public overload that gives callers the same hover look without a mouse event. MouseLeave
        /// still undoes it.
        /// </summary>
        public void UserControl_MouseEnter(object sender)
        {
            Background.Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0));
            lOutputName.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 255));
            lSource.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 255));
            if (i_SourcesCount > 1)
            {
                btSource.Visibility = Visibility.Visible;
                lSource.Content = "Source:";
            }

            BitmapSource bitmapsource = (BitmapSource)myImage;
            Bitmap image = BitmapFromSource(bitmapsource);
            for (int x = 0; x < image.Width; x++)
            {
                for (int y = 0; y < image.Height; y++)
                {
                    Color cOldPix = image.GetPixel(x, y);
                    if (cOldPix.R < 150)
                    {
                        image.SetPixel(x, y, Color.FromArgb(255, 255, 255, 255));
                    }
                    else
                    {
                        image.SetPixel(x, y, Color.FromArgb(0, 0, 0, 0));
                    }
                }
            }
            buttonImage.Source = ConvertBitmap(image);
            image.Dispose();
        }

        /// <summary>
        /// Encodes the WPF image as BMP in memory and loads a GDI+ Bitmap from a separate copy of
        /// those bytes, and that copy outlives the using block.
        /// </summary>
        private Bitmap BitmapFromSource(BitmapSource bitmapsource)
        {
            Bitmap bitmap;
            using (MemoryStream outStream = new MemoryStream())
            {

                BmpBitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bitmapsource));
                enc.Save(outStream);
                bitmap = new Bitmap(new MemoryStream(outStream.ToArray()));

            }
            return bitmap;
        }

        private BitmapSource ConvertBitmap(Bitmap source)
        {
            // The GDI handle from GetHbitmap is deleted only after WPF has built its own bitmap
            // from it.
            IntPtr hBitmap = source.GetHbitmap();
            BitmapSource bitmapsource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                          hBitmap,
                          IntPtr.Zero,
                          System.Windows.Int32Rect.Empty,
                          BitmapSizeOptions.FromEmptyOptions());
            DeleteObject(hBitmap);
            return bitmapsource;
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            Background.Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 255));
            lOutputName.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0));
            lSource.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0));
            buttonImage.Source = myImage;
            btSource.Visibility = Visibility.Hidden;
            // Puts the chosen source name back in place of the "Source:" caption shown during
            // hover.
            lSource.Content = btSource.Content;


        }


        private void btSource_Click(object sender, RoutedEventArgs e)
        {
            gbSource.Visibility = Visibility.Visible;
            if (openSourceSelection != null)
            {
                openSourceSelection(this,e);
            }
        }

        /// <summary>
        /// Adds a picker button for the sensor unless one with the same display text already
        /// exists, so repeated calls for one sensor add it once. All unmapped sensors share "no
        /// source" and therefore add at most one button. Every child of wpNewSource is cast to
        /// Button, so nothing else may be placed there.
        /// </summary>
        public void addSourceButton(MesstechnikCommunication.Sensor_List_t sensor)
        {
            bool b_newSource=true;
            string st_newSourceText = SensorTypToString(sensor);

            foreach (Button bt in wpNewSource.Children)
            {
                if (((string)bt.Content) == st_newSourceText)
                {
                    b_newSource = false;
                }
            }
            if (b_newSource)
            {
                var newButton = new Button();
                newButton.Content = st_newSourceText;
                // The name uses the count before it is incremented, so the first button is
                // btSource0.
                newButton.Name = "btSource" + i_SourcesCount.ToString();
                newButton.Click += btSelectSource_Click;
                newButton.Style = this.FindResource("ButtonTemplate") as Style;
                newButton.Height = 30;
                newButton.MinWidth = 80;
                newButton.FontSize = 15;
                newButton.Margin = new Thickness(5, 0, 0, 5);
                wpNewSource.Children.Add(newButton);
                i_SourcesCount++;
            }
        }

        private void btSelectSource_Click(object sender, RoutedEventArgs e)
        {
            gbSource.Visibility = Visibility.Hidden;
            // The chosen button's text becomes the stored source. newSource is raised first, so
            // its handlers can already read the choice through getSource, and the panel close is
            // announced after it.
            btSource.Content = ((Button)sender).Content;
            if (newSource != null)
            {
                newSource(this, e);
            }
            if (closeSourceSelection != null)
            {
                closeSourceSelection(this, e);
            }
        }

        /// <summary>
        /// Gives the display text for each sensor. These strings also serve as the stored value, so
        /// they must stay in step with getSource and with the duplicate check in addSourceButton.
        /// </summary>
        private string SensorTypToString(MesstechnikCommunication.Sensor_List_t sensor)
        {
            string st_return = "";
            switch (sensor)
            {
                case Sensor_List_t.VOCSensor:
                    st_return = "VOC";
                    break;
                case Sensor_List_t.TemperatureSensor:
                    st_return = "Temperature";
                    break;
                case Sensor_List_t.HumiditySensor:
                    st_return = "Humidity";
                    break;
                case Sensor_List_t.DigitalPressureSensorSMI:
                    st_return = "Pressure";
                    break;
                case Sensor_List_t.CO2SensorEE895:
                    st_return = "CO2";
                    break;
                case Sensor_List_t.flowSensor:
                    st_return = "Flow";
                    break;
                case Sensor_List_t.NotImplementedSensor:
                default:
                    st_return = "no source";
                    break;
                
            }
            return st_return;
        }
    }
}

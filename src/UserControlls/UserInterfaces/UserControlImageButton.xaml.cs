/*
 * Provides a clickable tile that pairs a text label with an icon and switches to a dark look while
 * the pointer is over it. The constructor or setImage stores the icon in myImage. The mouse-enter
 * handler then builds a white-on-transparent copy by going through System.Drawing:
 * BitmapFromSource turns the WPF image into a GDI+ Bitmap, each pixel is thresholded, and
 * ConvertBitmap hands the result back to WPF. Mouse-leave puts back the stored original, so
 * myImage itself is never altered. Left mouse presses are forwarded as the public Click event.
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
using Color = System.Drawing.Color;


namespace FeelConsumerTool.UserControlls.UserInterfaces

{
    /// <summary>
    /// Interaction logic for UserControlImageButton.xaml
    /// </summary>
    public partial class UserControlImageButton : UserControl
    {
       
        /// <summary>
        /// Holds the unmodified icon so that mouse-leave can restore it after hover has replaced
        /// buttonImage.Source with a recoloured copy. MouseEnter casts it to BitmapSource, so it
        /// must be one.
        /// </summary>
        ImageSource myImage;

        /// <summary>
        /// Releases GDI handles; ConvertBitmap uses it to free the handle that GetHbitmap creates.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Raised on a left mouse press anywhere on the control, with the mouse event args passed
        /// straight through.
        /// </summary>
        public event RoutedEventHandler Click;
       
        public UserControlImageButton()
        {
            InitializeComponent();
        }

        public UserControlImageButton(string Text, ImageSource image)
        {
            InitializeComponent();
            Label.Content = Text;
            myImage = image;
            buttonImage.Source = myImage;
        }

        public void setImage(ImageSource Image)
        {
            this.myImage = Image;
            buttonImage.Source = myImage;
        }

        public void setText(string Text)
        {
            Label.Content = Text;
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Click != null)
            {
                Click(this, e);
            }
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            // The hover look is a black fill with white text, and MouseLeave sets it back to white
            // with black text.
            Background.Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0));
            Label.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 255));

            BitmapSource bitmapsource = (BitmapSource)myImage;
            Bitmap image = BitmapFromSource(bitmapsource);
            // The threshold looks only at the red channel. A pixel with R below 150, e.g. (100,
            // 200, 200), becomes opaque white, and one with R of 150 or more, e.g. (200, 0, 0),
            // becomes fully transparent, which gives a white icon on the black hover background.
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
            // ConvertBitmap has already copied the pixels into the WPF source, so the GDI+ bitmap
            // can be freed here.
            image.Dispose();
        }
        

        /// <summary>
        /// Round-trips through an in-memory BMP so System.Drawing can read the WPF bitmap. The
        /// Bitmap gets its own copy of the stream, since GDI+ reads it for the Bitmap's lifetime.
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

        /// <summary>
        /// Converts the recoloured System.Drawing bitmap back into a WPF source via a GDI bitmap
        /// handle, which is deleted once the source has copied it.
        /// </summary>
        private BitmapSource ConvertBitmap(Bitmap source)
        {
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
            Label.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0));
            // Restores the original icon. The recoloured copy is not kept, so each hover rebuilds
            // it from myImage.
            buttonImage.Source = myImage;

        }
    }
}

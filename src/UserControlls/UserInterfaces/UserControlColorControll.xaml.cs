using MesstechnikCommunication;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Xceed.Wpf.Toolkit;

namespace FeelConsumerTool.UserControlls.UserInterfaces
{
    /// <summary>
    /// Interaktionslogik für UserControlColorControll.xaml
    /// </summary>
    public partial class UserControlColorControll : UserControl
    {
        /// <summary>
        /// Holds the colours as packed 0xRRGGBB values. It is set only through
        /// setSelectedDisplayColors, so a picker handler that runs before that call writes into the
        /// default instance.
        /// </summary>
        private InternalData_DisplayColors DisplayColors;

        /// <summary>
        /// Event is fired, when the user change the color in the gui
        /// </summary>
        public event EventHandler ChangedEvent;

        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Constructor
        /// </summary>
        public UserControlColorControll()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Event fires when the color picker for the icon selecting is closed. --> set the icon color
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ColorPicker_Icon_Closed(object sender, RoutedEventArgs e)
        {
            if (this.ColorPicker_Icon.SelectedColor != null)
            {
                //set stroke
                this.Line_Icon.Stroke = new SolidColorBrush((System.Windows.Media.Color)this.ColorPicker_Icon.SelectedColor);               
                
                //change icon color
                BitmapSource bitmapSource = new BitmapImage(new Uri("pack://application:,,,/Ressources/Images/IconPressureBlack.png"));
                // The WPF image is round-tripped through a BMP stream so that System.Drawing's
                // GetPixel and SetPixel can be used on it.
                System.Drawing.Bitmap bitmap = BitmapFromSource(bitmapSource);
                // Every pixel is rewritten, so the result has no transparency. Dark pixels take
                // the icon colour and all others take the current background colour.
                for (int x = 0; x < bitmap.Width; x++)
                {
                    for (int y = 0; y < bitmap.Height; y++)
                    {
                        // Only the red channel is tested, so the source image is assumed to be
                        // greyscale. A pixel with red 149 becomes icon-coloured and one with red
                        // 150 becomes background-coloured.
                        if (bitmap.GetPixel(x,y).R < 150)
                        {
                            bitmap.SetPixel(x, y, System.Drawing.Color.FromArgb(255, ((System.Windows.Media.Color)this.ColorPicker_Icon.SelectedColor).R, ((System.Windows.Media.Color)this.ColorPicker_Icon.SelectedColor).G, ((System.Windows.Media.Color)this.ColorPicker_Icon.SelectedColor).B));
                        }
                        else
                        {
                            // This branch reads the background picker without a null check. If no
                            // background colour has been chosen yet, the cast throws.
                            bitmap.SetPixel(x, y, System.Drawing.Color.FromArgb(255, ((System.Windows.Media.Color)this.ColorPicker_Background.SelectedColor).R, ((System.Windows.Media.Color)this.ColorPicker_Background.SelectedColor).G, ((System.Windows.Media.Color)this.ColorPicker_Background.SelectedColor).B));
                        }
                    }
                }                
                
                // ConvertBitmap copies the pixels and frees its GDI handle; the bitmap is then
                // disposed.
                this.ImageIcon.Source = ConvertBitmap(bitmap);
                bitmap.Dispose();

                //save set vlaue
                UInt32 red   = ((System.Windows.Media.Color)this.ColorPicker_Icon.SelectedColor).R;
                // Blue and green are read in swapped order, but the shifts below place each
                // channel correctly.
                UInt32 blue  = ((System.Windows.Media.Color)this.ColorPicker_Icon.SelectedColor).B;
                UInt32 green = ((System.Windows.Media.Color)this.ColorPicker_Icon.SelectedColor).G;
                // The alpha is dropped when packing. For example R=0x00, G=0x77, B=0xBA packs to
                // 0x000077BA.
                this.DisplayColors.u32_IconColor = (red << 16) | (green << 8) | (blue << 0);

                //call config wirte event
                if (ChangedEvent != null)
                    ChangedEvent(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// converts a bitmap source to a bitmap imrage
        /// </summary>
        /// <param name="bitmapsource"></param>
        /// <returns></returns>
        private System.Drawing.Bitmap BitmapFromSource(BitmapSource bitmapsource)
        {
            // The Bitmap is created inside the using block on its own copy of the stream, which
            // stays open after outStream is disposed, as GDI+ needs for the Bitmap's lifetime.
            System.Drawing.Bitmap bitmap;
            using (MemoryStream outStream = new MemoryStream())
            {
                BmpBitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bitmapsource));
                enc.Save(outStream);
                bitmap = new System.Drawing.Bitmap(new MemoryStream(outStream.ToArray()));
            }
            return bitmap;
        }

        /// <summary>
        /// convert a bitmap system.drawaing to a bitmap source
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        private BitmapSource ConvertBitmap(System.Drawing.Bitmap source)
        {
            // The picture is created at its own pixel size, and no palette is passed. The GDI
            // handle is deleted once the picture has copied it.
            IntPtr hBitmap = source.GetHbitmap();
            BitmapSource bitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            DeleteObject(hBitmap);
            return bitmapSource;
        }

        /// <summary>
        /// Event fires when the color picker for the background selecting is closed. --> set the background color
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ColorPicker_Background_Closed(object sender, RoutedEventArgs e)
        {
            if (this.ColorPicker_Background.SelectedColor != null)
            {
                //set stroke
                this.Line_Background.Stroke = new SolidColorBrush((System.Windows.Media.Color)this.ColorPicker_Background.SelectedColor);

                //set background
                this.recBackground.Fill = new SolidColorBrush((System.Windows.Media.Color)this.ColorPicker_Background.SelectedColor);

                //save set vlaue
                UInt32 red   = ((System.Windows.Media.Color)this.ColorPicker_Background.SelectedColor).R;
                // Blue and green are read in swapped order, but the shifts place each channel
                // correctly.
                UInt32 blue  = ((System.Windows.Media.Color)this.ColorPicker_Background.SelectedColor).B;
                UInt32 green = ((System.Windows.Media.Color)this.ColorPicker_Background.SelectedColor).G;
                // Only the RGB bytes are stored, so the alpha from the picker is lost.
                this.DisplayColors.u32_backgroundColor = (red << 16) | (green << 8) | (blue << 0);
                // The bar background always follows the display background.
                this.DisplayColors.u32_BarBackgroundColor = this.DisplayColors.u32_backgroundColor;

                // The icon bitmap bakes in the background colour, so it is redrawn here. This call
                // can raise ChangedEvent a second time, because the icon handler raises it too
                // when an icon colour is set.
                ColorPicker_Icon_Closed(sender, e);

                //call config wirte event
                if (ChangedEvent != null)
                    ChangedEvent(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Event fires when the color picker for the fill selecting is closed. --> set the fill color
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ColorPicker_Fill_Closed(object sender, RoutedEventArgs e)
        {
            if (this.ColorPicker_Fill.SelectedColor != null)
            {
                //set stroke
                this.Line_Fill.Stroke = new SolidColorBrush((System.Windows.Media.Color)this.ColorPicker_Fill.SelectedColor);

                //set fill
                this.recFill.Fill = new SolidColorBrush((System.Windows.Media.Color)this.ColorPicker_Fill.SelectedColor);

                //save set vlaue
                UInt32 red   = ((System.Windows.Media.Color)this.ColorPicker_Fill.SelectedColor).R;
                // Blue and green are read in swapped order, but the shifts place each channel
                // correctly.
                UInt32 blue  = ((System.Windows.Media.Color)this.ColorPicker_Fill.SelectedColor).B;
                UInt32 green = ((System.Windows.Media.Color)this.ColorPicker_Fill.SelectedColor).G;
                this.DisplayColors.u32_BarColor = (red << 16) | (green << 8) | (blue << 0);
                // The bar colour for an active limit contact is kept equal to the normal bar
                // colour.
                this.DisplayColors.u32_BarLimitContactAktiveBarColor = this.DisplayColors.u32_BarColor;

                //call config wirte event
                if (ChangedEvent != null)
                    ChangedEvent(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Event fires when the color picker for the unit selecting is closed. --> set the unit color
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ColorPicker_Unit_Closed(object sender, RoutedEventArgs e)
        {
            if (this.ColorPicker_Unit.SelectedColor != null)
            {
                //set stroke
                this.Line_Unit.Stroke = new SolidColorBrush((System.Windows.Media.Color)this.ColorPicker_Unit.SelectedColor);

                //set color unit
                this.lUnit.Foreground = new SolidColorBrush((System.Windows.Media.Color)this.ColorPicker_Unit.SelectedColor);

                //save set vlaue
                UInt32 red   = ((System.Windows.Media.Color)this.ColorPicker_Unit.SelectedColor).R;
                // Blue and green are read in swapped order, but the shifts place each channel
                // correctly.
                UInt32 blue  = ((System.Windows.Media.Color)this.ColorPicker_Unit.SelectedColor).B;
                UInt32 green = ((System.Windows.Media.Color)this.ColorPicker_Unit.SelectedColor).G;
                this.DisplayColors.u32_LabelUnitColor = (red << 16) | (green << 8) | (blue << 0);

                //call config wirte event
                if (ChangedEvent != null)
                    ChangedEvent(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Event fires when the color picker for the value ,min, max, selecting is closed. --> set the value color
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ColorPicker_Value_Closed(object sender, RoutedEventArgs e)
        {
            if(this.ColorPicker_Value.SelectedColor != null)
            {
                //set stroke
                this.Line_Value.Stroke = new SolidColorBrush((System.Windows.Media.Color)this.ColorPicker_Value.SelectedColor);

                //set color value
                this.lValue.Foreground = new SolidColorBrush((System.Windows.Media.Color)this.ColorPicker_Value.SelectedColor);
                // Min and max share the value colour, and they are stored in the single field
                // u32_LabelValueColor.
                this.lMin.Foreground = new SolidColorBrush((System.Windows.Media.Color)this.ColorPicker_Value.SelectedColor);
                this.lMax.Foreground = new SolidColorBrush((System.Windows.Media.Color)this.ColorPicker_Value.SelectedColor);

                //save set vlaue
                UInt32 red   = ((System.Windows.Media.Color)this.ColorPicker_Value.SelectedColor).R;
                // Blue and green are read in swapped order, but the shifts place each channel
                // correctly.
                UInt32 blue  = ((System.Windows.Media.Color)this.ColorPicker_Value.SelectedColor).B;
                UInt32 green = ((System.Windows.Media.Color)this.ColorPicker_Value.SelectedColor).G;
                this.DisplayColors.u32_LabelValueColor = (red << 16) | (green << 8) | (blue << 0);

                //call config wirte event
                if (ChangedEvent != null)
                    ChangedEvent(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Event fires when the color picker for the frame selecting is closed. --> set the frame color
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ColorPicker_Frame_Closed(object sender, RoutedEventArgs e)
        {
            if (this.ColorPicker_Frame.SelectedColor != null)
            {
                //set stroke
                this.Line_Frame.Stroke = new SolidColorBrush((System.Windows.Media.Color)this.ColorPicker_Frame.SelectedColor);

                //set frame
                this.recFrame.Stroke = new SolidColorBrush((System.Windows.Media.Color)this.ColorPicker_Frame.SelectedColor);

                //save set vlaue
                UInt32 red   = ((System.Windows.Media.Color)this.ColorPicker_Frame.SelectedColor).R;
                // Blue and green are read in swapped order, but the shifts place each channel
                // correctly.
                UInt32 blue  = ((System.Windows.Media.Color)this.ColorPicker_Frame.SelectedColor).B;
                UInt32 green = ((System.Windows.Media.Color)this.ColorPicker_Frame.SelectedColor).G;
                this.DisplayColors.u32_FrameColor = (red << 16) | (green << 8) | (blue << 0);
                // The bar frame always follows the display frame colour.
                this.DisplayColors.u32_BarFrameColor = this.DisplayColors.u32_FrameColor;

                //call config wirte event
                if (ChangedEvent != null)
                    ChangedEvent(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// get all selected colors
        /// </summary>
        /// <returns></returns>
        public InternalData_DisplayColors getSelectedDisplayColors()
        {
            // This returns the stored instance itself, so its fields change as the user changes
            // colours.
            return this.DisplayColors;
        }

        /// <summary>
        /// set all selected colors
        /// </summary>
        /// <param name="colors"></param>
        public void setSelectedDisplayColors(InternalData_DisplayColors colors)
        {
            // The passed instance is kept, so later picker changes write into the caller's object.
            // This method does not raise ChangedEvent.
            this.DisplayColors = colors;

            //Background
            System.Windows.Media.Color color = System.Windows.Media.Color.FromRgb((byte)((this.DisplayColors.u32_backgroundColor >> 16) & 0xFF),
                                                                                  (byte)((this.DisplayColors.u32_backgroundColor >> 8) & 0xFF),
                                                                                  (byte)((this.DisplayColors.u32_backgroundColor >> 0) & 0xFF));

            //set stroke
            this.Line_Background.Stroke = new SolidColorBrush(color);

            //set background
            this.recBackground.Fill = new SolidColorBrush(color);

            //set the color-picker color
            this.ColorPicker_Background.SelectedColor = color;

            //Fill
            color = System.Windows.Media.Color.FromRgb((byte)((this.DisplayColors.u32_BarColor >> 16) & 0xFF),
                                                                                  (byte)((this.DisplayColors.u32_BarColor >> 8) & 0xFF),
                                                                                  (byte)((this.DisplayColors.u32_BarColor >> 0) & 0xFF));

            //set stroke
            this.Line_Fill.Stroke = new SolidColorBrush(color);

            //set fill
            this.recFill.Fill = new SolidColorBrush(color);

            //set the color-picker color
            this.ColorPicker_Fill.SelectedColor = color;

            //Unit
            color = System.Windows.Media.Color.FromRgb((byte)((this.DisplayColors.u32_LabelUnitColor >> 16) & 0xFF),
                                                                                  (byte)((this.DisplayColors.u32_LabelUnitColor >> 8) & 0xFF),
                                                                                  (byte)((this.DisplayColors.u32_LabelUnitColor >> 0) & 0xFF));

            //set stroke
            this.Line_Unit.Stroke = new SolidColorBrush(color);

            //set foreground
            this.lUnit.Foreground = new SolidColorBrush(color);

            //set the color-picker color
            this.ColorPicker_Unit.SelectedColor = color;

            //Value
            color = System.Windows.Media.Color.FromRgb((byte)((this.DisplayColors.u32_LabelValueColor >> 16) & 0xFF),
                                                                                  (byte)((this.DisplayColors.u32_LabelValueColor >> 8) & 0xFF),
                                                                                  (byte)((this.DisplayColors.u32_LabelValueColor >> 0) & 0xFF));

            //set stroke
            this.Line_Value.Stroke = new SolidColorBrush(color);

            //set foreground
            this.lValue.Foreground = new SolidColorBrush(color);
            this.lMin.Foreground = new SolidColorBrush(color);
            this.lMax.Foreground = new SolidColorBrush(color);

            //set the color-picker color
            this.ColorPicker_Value.SelectedColor = color;

            //Frame
            color = System.Windows.Media.Color.FromRgb((byte)((this.DisplayColors.u32_FrameColor >> 16) & 0xFF),
                                                                                  (byte)((this.DisplayColors.u32_FrameColor >> 8) & 0xFF),
                                                                                  (byte)((this.DisplayColors.u32_FrameColor >> 0) & 0xFF));

            //set stroke
            this.Line_Frame.Stroke = new SolidColorBrush(color);

            //set frame
            this.recFrame.Stroke = new SolidColorBrush(color);

            //set the color-picker color
            this.ColorPicker_Frame.SelectedColor = color;

            //Icon
            color = System.Windows.Media.Color.FromRgb((byte)((this.DisplayColors.u32_IconColor >> 16) & 0xFF),
                                                       (byte)((this.DisplayColors.u32_IconColor >> 8) & 0xFF),
                                                       (byte)((this.DisplayColors.u32_IconColor >> 0) & 0xFF));

            //set stroke
            this.Line_Icon.Stroke = new SolidColorBrush(color);

            //set the color-picker color
            this.ColorPicker_Icon.SelectedColor = color;

            // The icon is recoloured here through a palette rather than through pixel loops, so it
            // can differ from the result of the icon picker handler.
            BitmapSource bitmapSource = new BitmapImage(new Uri("pack://application:,,,/Ressources/Images/IconPressureBlack.png"));

            // Index 0 takes the icon colour and index 1 becomes transparent. Converting to 1 bit
            // per pixel picks the nearest palette entry for each pixel.
            BitmapPalette myPalette = new BitmapPalette( new List<System.Windows.Media.Color> { color, System.Windows.Media.Colors.Transparent });
            var source = new FormatConvertedBitmap(
                    bitmapSource, // original source
                    PixelFormats.Indexed1, // target format
                    myPalette, // color palette
                    0); // just leave 0

            //set icon color
            this.ImageIcon.Source = source;
        }

        /// <summary>
        /// set the default  colors
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btVALBEVIKColors_Click(object sender, RoutedEventArgs e)
        {
            // Each value is written as 0xAARRGGBB, but the unpacking in setSelectedDisplayColors
            // reads only the low 24 bits. For example 0xFF0077BA is shown as RGB 00,77,BA, and an
            // icon colour of 0x00000000 is shown as black.
            InternalData_DisplayColors colors = new InternalData_DisplayColors
            {
                u32_backgroundColor = 0xFFFFFFFF,
                u32_LabelValueColor = 0xFF0077BA,
                u32_BarBackgroundColor = 0xFFFFFFFF,
                u32_BarFrameColor = 0xFF878787,
                u32_FrameColor = 0xFF878787,
                u32_BarColor = 0xFF0077BA,
                u32_BarLimitContactAktiveBarColor = 0xFF0077BA,
                u32_BarLimitContactDeaktiveBarColor = 0xFF878787,
                u32_IconColor = 0x00000000,
                u32_LabelUnitColor = 0xFF0077BA,
            };

            // ChangedEvent is raised below, because setSelectedDisplayColors does not raise it.
            this.setSelectedDisplayColors(colors);

            //call config wirte event
            if (ChangedEvent != null)
                ChangedEvent(this, System.EventArgs.Empty);
        }
    }
}

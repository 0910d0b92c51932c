// Stand-in for the PngExporter of the NuGet package OxyPlot.Wpf, which no registry here serves.
// Written from its caller (MainViewModel in MainWindow.xaml.cs): Width, Height, ExportToBitmap and
// ExportToFile. The rendering is done by the PngExporter of the package OxyPlot.SkiaSharp.
using System.IO;
using System.Windows.Media.Imaging;

namespace OxyPlot.Wpf
{
    /// <summary>
    /// Renders a plot model to PNG, as a file or as a bitmap.
    /// </summary>
    public class PngExporter
    {
        /// <summary>
        /// Width of the picture in pixels.
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Height of the picture in pixels.
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// Renders the model and returns the picture as a bitmap.
        /// </summary>
        public BitmapSource ExportToBitmap(IPlotModel model)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                export(model, stream);
                stream.Position = 0;

                // OnLoad reads the whole picture now, so the stream may be closed afterwards
                return BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }
        }

        /// <summary>
        /// Renders the model into the PNG file fileName (an existing file is overwritten).
        /// </summary>
        public void ExportToFile(IPlotModel model, string fileName)
        {
            using (FileStream stream = File.Create(fileName))
            {
                export(model, stream);
            }
        }

        private void export(IPlotModel model, Stream stream)
        {
            OxyPlot.SkiaSharp.PngExporter exporter = new OxyPlot.SkiaSharp.PngExporter { Width = Width, Height = Height };
            exporter.Export(model, stream);
        }
    }
}

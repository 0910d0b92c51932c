/*
 * Holds an OxyPlot chart model in which each sensor kind gets its own line series, drawn against
 * its own value axis on the right. AddPoint looks up the series for a sensor by its title. On the
 * first point for a sensor it calls addyAxis to create a keyed axis labelled with the unit, then
 * gives the new series the same key, so the keys in the two methods must stay in step. Each added
 * point triggers a redraw. The chart can be rendered as a 600 by 400 pixel PNG to the clipboard or
 * to a file.
 */
using System.Windows;
using System.Windows.Controls;

using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Wpf;
using System.Collections.Generic;
using System.Timers;

namespace FeelConsumerTool
{
    /// <summary>
    /// Owns the PlotModel and the lists of axes and series it has added, so series lookups and axis
    /// tier numbering read these lists rather than the model.
    /// </summary>
    public class MainViewModel
    {
        /// <summary>
        /// The setter is private: the model object is created once in the constructor, and axes and
        /// series are added to it in place.
        /// </summary>
        public PlotModel Model { get; private set; }
        OxyPlot.Axes.Axis xAxis;

        /// <summary>
        /// Right-hand axes in creation order; its count sets the tier of the next axis.
        /// </summary>
        List<OxyPlot.Axes.Axis> yAxis = new List<OxyPlot.Axes.Axis>();
        /// <summary>
        /// Receives the matched or new series on every AddPoint call, so one series can appear in
        /// it several times; the search in AddPoint only needs each sensor's series to be present
        /// at least once.
        /// </summary>
        List<OxyPlot.Series.LineSeries> lineSeries = new List<OxyPlot.Series.LineSeries>();

        public MainViewModel()
        {
            this.Model = new PlotModel();
            this.Model.Background = OxyColor.FromRgb(0xFF, 0xFF, 0xFF);
            // The legend lists series by their Title, which AddPoint sets to names such as CO2 or
            // Pressure.
            var legend = new OxyPlot.Legends.Legend();
            legend.LegendFont = "Interstate - Regular";
            legend.LegendFontSize = 20;
            this.Model.Legends.Add(legend);

        }

        public void exportToClipboard()
        {
            // Renders at a fixed 600 by 400 pixels whatever the on-screen chart size;
            // Clipboard.SetImage needs an STA thread such as the UI thread.
            var pngExporter = new PngExporter { Width = 600, Height = 400 };
            System.Windows.Clipboard.SetImage(pngExporter.ExportToBitmap(this.Model));
        }
        public void exportToFile(string fileName)
        {
            // Same fixed-size rendering written as PNG to fileName; nothing is caught here, so
            // exporter errors reach the caller.
            var pngExporter = new PngExporter { Width = 600, Height = 400 };
            pngExporter.ExportToFile(this.Model, fileName);
        }

        /// <summary>
        /// Plots one (x, y) point for a sensor, creating that sensor's series and axis on first
        /// use. Unit is only read on first use, when it goes into the axis title; a different unit
        /// on later calls is ignored.
        /// </summary>
        public void AddPoint(MesstechnikCommunication.Sensor_List_t Sensor, double x, double y, string Unit)
        {


            // Starts as a fresh series and is replaced by the stored one if the search finds it,
            // so a new series object only survives when the sensor has none yet.
            OxyPlot.Series.LineSeries series = new OxyPlot.Series.LineSeries();
            bool b_seriesExist = false;
            // Matches by the fixed title each sensor kind is given below, e.g. a CO2SensorEE895
            // point matches the series titled CO2; the titles here and in the creation branch must
            // stay identical.
            foreach (var item in lineSeries)
            {

                if (item.Title == "VOC")
                {
                    if (Sensor == MesstechnikCommunication.Sensor_List_t.VOCSensor)
                    {
                        series = item;
                        b_seriesExist = true;
                    }
                }
                else if (item.Title == "Pressure")
                {
                    if (Sensor == MesstechnikCommunication.Sensor_List_t.DigitalPressureSensorSMI)
                    {
                        series = item;
                        b_seriesExist = true;
                    }
                }
                else if (item.Title == "CO2")
                {
                    if (Sensor == MesstechnikCommunication.Sensor_List_t.CO2SensorEE895)
                    {
                        series = item;
                        b_seriesExist = true;
                    }
                }
                else if (item.Title == "Humidity")
                {
                    if (Sensor == MesstechnikCommunication.Sensor_List_t.HumiditySensor)
                    {
                        series = item;
                        b_seriesExist = true;
                    }
                }
                else if (item.Title == "Temperature")
                {
                    if (Sensor == MesstechnikCommunication.Sensor_List_t.TemperatureSensor)
                    {
                        series = item;
                        b_seriesExist = true;
                    }
                }
            }
            // First point for this sensor: the axis is created and added to the model before the
            // series that refers to its key.
            if (!b_seriesExist)
            {
                addyAxis(Sensor, Unit);
                // Each YAxisKey equals the Key addyAxis gives the same sensor (VOC to VAxis,
                // Pressure to PAxis and so on), which puts the series on its own axis. A sensor
                // outside these five leaves the series untitled, so the search never finds it and
                // each later point builds another series and axis.
                if (Sensor == MesstechnikCommunication.Sensor_List_t.VOCSensor)
                {
                    series.Title = "VOC";
                    series.MarkerType = OxyPlot.MarkerType.Circle;
                    series.YAxisKey = "VAxis";

                }
                else if (Sensor == MesstechnikCommunication.Sensor_List_t.DigitalPressureSensorSMI)
                {
                    series.Title = "Pressure";
                    series.MarkerType = OxyPlot.MarkerType.Circle;
                    series.YAxisKey = "PAxis";
                }
                else if (Sensor == MesstechnikCommunication.Sensor_List_t.CO2SensorEE895)
                {
                    series.Title = "CO2";
                    series.MarkerType = OxyPlot.MarkerType.Circle;
                    series.YAxisKey = "CAxis";

                }
                else if (Sensor == MesstechnikCommunication.Sensor_List_t.HumiditySensor)
                {
                    series.Title = "Humidity";
                    series.MarkerType = OxyPlot.MarkerType.Circle;
                    series.YAxisKey = "HAxis";

                }
                else if (Sensor == MesstechnikCommunication.Sensor_List_t.TemperatureSensor)
                {
                    series.Title = "Temperature";
                    series.MarkerType = OxyPlot.MarkerType.Circle;
                    series.YAxisKey = "TAxis";

                }
            }
            // Points are appended in arrival order; the series is not sorted by x.
            series.Points.Add(new DataPoint(x, y));
            lineSeries.Add(series);
            // Only a newly made series is added to the chart; one that already has a PlotModel as
            // its parent is not added again.
            if (!b_seriesExist && lineSeries[lineSeries.Count - 1].Parent is not OxyPlot.PlotModel)
            {
                this.Model.Series.Add(lineSeries[lineSeries.Count - 1]);
            }
            // Passing true makes OxyPlot re-read the series data before redrawing, so the new
            // point appears.
            Model.InvalidatePlot(true);
        }
        /// <summary>
        /// Creates one linear axis for the sensor, titled with the sensor name and unit and given
        /// the key the series uses; e.g. CO2SensorEE895 with ppm gives the title CO2 [ppm] and the
        /// key CAxis.
        /// </summary>
        public void addyAxis(MesstechnikCommunication.Sensor_List_t Sensor, string Unit)
        {
            // This local shadows the yAxis list field, so the list is reached through this.yAxis.
            OxyPlot.Axes.Axis yAxis = new OxyPlot.Axes.LinearAxis();
            // All axes share the right side; PositionTier then moves each one outward, tier 0 for
            // the first next to the plot, tier 1 beyond it, and so on.
            yAxis.Position = AxisPosition.Right;
            yAxis.Font = "Interstate - Regular";
            yAxis.FontSize = 20;

            // Modify the PositionTier property to place the new axis to the right
            yAxis.PositionTier = this.yAxis.Count;

            if (Sensor == MesstechnikCommunication.Sensor_List_t.VOCSensor)
            {
                yAxis.Title = "Voc";
                yAxis.Key = "VAxis";
            }
            else if (Sensor == MesstechnikCommunication.Sensor_List_t.DigitalPressureSensorSMI)
            {
                yAxis.Title = "Pressure";
                yAxis.Key = "PAxis";
            }
            else if (Sensor == MesstechnikCommunication.Sensor_List_t.CO2SensorEE895)
            {
                yAxis.Title = "CO2";
                yAxis.Key = "CAxis";

            }
            else if (Sensor == MesstechnikCommunication.Sensor_List_t.HumiditySensor)
            {
                yAxis.Title = "Humidity";
                yAxis.Key = "HAxis";

            }
            else if (Sensor == MesstechnikCommunication.Sensor_List_t.TemperatureSensor)
            {
                yAxis.Title = "Temperature";
                yAxis.Key = "TAxis";
            }
            // Unit is inserted as given, so an empty Unit yields a title such as CO2 [].
            yAxis.Title = yAxis.Title + " [" + Unit + "]";
            this.Model.Axes.Add(yAxis);
            // Adding to the list raises the count, which the next axis takes as its tier.
            this.yAxis.Add(yAxis);
        }
    }
}

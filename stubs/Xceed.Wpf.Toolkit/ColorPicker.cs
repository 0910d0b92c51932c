// Stand-in for the ColorPicker of the NuGet package Extended.Wpf.Toolkit (assembly
// Xceed.Wpf.Toolkit), which no registry here serves. Written from its callers
// (UserControlColorControll.xaml and .xaml.cs): SelectedColor and the Closed event.
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// A drop-down list of the named colours, each shown as a swatch with its name. A colour set
    /// from code that the list lacks is added to it (named by its hex value).
    /// </summary>
    public class ColorPicker : ComboBox
    {
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register("SelectedColor", typeof(Color?), typeof(ColorPicker),
                                        new PropertyMetadata(null, SelectedColorChanged));

        public static readonly RoutedEvent ClosedEvent =
            EventManager.RegisterRoutedEvent("Closed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ColorPicker));

        // Swatch and name of an item; the items are KeyValuePair<string, Color> (name, colour)
        private const string st_ItemTemplate =
            "<DataTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'>" +
            "<StackPanel Orientation='Horizontal'>" +
            "<Rectangle Width='16' Height='16' Margin='0,0,5,0' Stroke='Gray'>" +
            "<Rectangle.Fill><SolidColorBrush Color='{Binding Value}'/></Rectangle.Fill>" +
            "</Rectangle>" +
            "<TextBlock Text='{Binding Key}' VerticalAlignment='Center'/>" +
            "</StackPanel>" +
            "</DataTemplate>";

        public ColorPicker()
        {
            ItemTemplate = (DataTemplate)XamlReader.Parse(st_ItemTemplate);

            foreach (PropertyInfo property in typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static))
            {
                Items.Add(new KeyValuePair<string, Color>(property.Name, (Color)property.GetValue(null)));
            }
        }

        /// <summary>
        /// The chosen colour, null while none is chosen.
        /// </summary>
        public Color? SelectedColor
        {
            get { return (Color?)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        /// <summary>
        /// Raised when the drop-down closes.
        /// </summary>
        public event RoutedEventHandler Closed
        {
            add { AddHandler(ClosedEvent, value); }
            remove { RemoveHandler(ClosedEvent, value); }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            if (SelectedItem is KeyValuePair<string, Color> item)
            {
                SelectedColor = item.Value;
            }
        }

        protected override void OnDropDownClosed(EventArgs e)
        {
            base.OnDropDownClosed(e);
            RaiseEvent(new RoutedEventArgs(ClosedEvent, this));
        }

        private static void SelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorPicker picker = (ColorPicker)d;
            Color? color = (Color?)e.NewValue;

            if (color == null)
            {
                picker.SelectedItem = null;
                return;
            }

            // The shown item already has this colour (Aqua and Cyan are one colour, for example)
            if (picker.SelectedItem is KeyValuePair<string, Color> selected && selected.Value == color.Value)
            {
                return;
            }

            foreach (KeyValuePair<string, Color> item in picker.Items)
            {
                if (item.Value == color.Value)
                {
                    picker.SelectedItem = item;
                    return;
                }
            }

            KeyValuePair<string, Color> newItem = new KeyValuePair<string, Color>(color.Value.ToString(), color.Value);
            picker.Items.Add(newItem);
            picker.SelectedItem = newItem;
        }
    }
}

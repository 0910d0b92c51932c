using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace FeelConsumerTool.UserControlls.UserInterfaces
{
    /// <summary>
    /// Interaktionslogik für UserControlDoubleRadioButton.xaml
    /// </summary>
    public partial class UserControlDoubleRadioButton : UserControl
    {
        /// <summary>
        /// true when the left side is checked
        /// </summary>
        private Boolean leftChecked = true;

        /// <summary>
        /// true when the right side is checked
        /// </summary>
        private Boolean rightChecked = false;

        /// <summary>
        /// Event fires when one of the sides getting checked
        /// </summary>
        public event RoutedEventHandler Click;

        /// <summary>
        /// Constructor
        /// </summary>
        public UserControlDoubleRadioButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// set the text for the left side
        /// </summary>
        /// <param name="text"></param>
        public void setLeftText(String text)
        {
            this.lLeft.Content = text;
        }

        /// <summary>
        /// set the text for the right side
        /// </summary>
        /// <param name="text"></param>
        public void setRightText(String text)
        {
            this.lRight.Content = text;
        }

        /// <summary>
        /// set the left checked
        /// </summary>
        /// <param name="value"></param>
        public void setLeftChecked(Boolean value)
        {
            // The two flags are always kept opposite to each other. Calling setLeftChecked(false)
            // is the same as calling setRightChecked(true).
            this.leftChecked = value;
            this.rightChecked = !value;

            if(value == true)
            {
                this.ellipseLeft.Fill = new SolidColorBrush(Colors.White);
                this.rectangleLeft.Fill = new SolidColorBrush(Colors.White);
                this.ellipseRight.Fill = new SolidColorBrush(Colors.Black);
                this.rectangleRight.Fill = new SolidColorBrush(Colors.Black);
                this.lLeft.Foreground = new SolidColorBrush(Colors.Black);
                this.lRight.Foreground = new SolidColorBrush(Colors.White);
            }
            else
            {
                this.ellipseLeft.Fill = new SolidColorBrush(Colors.Black);
                this.rectangleLeft.Fill = new SolidColorBrush(Colors.Black);
                this.ellipseRight.Fill = new SolidColorBrush(Colors.White);
                this.rectangleRight.Fill = new SolidColorBrush(Colors.White);
                this.lLeft.Foreground = new SolidColorBrush(Colors.White);
                this.lRight.Foreground = new SolidColorBrush(Colors.Black);
            }

            // Click is raised even when the state does not change and when the change comes from
            // code rather than the user. Handlers must therefore tolerate repeated calls.
            if (Click != null)
                Click(this, new RoutedEventArgs());
        }

        /// <summary>
        /// set the right checked
        /// </summary>
        /// <param name="value"></param>
        public void setRightChecked(Boolean value)
        {
            this.rightChecked = value;
            this.leftChecked = !value;

            if (value == true)
            {
                this.ellipseLeft.Fill = new SolidColorBrush(Colors.Black);
                this.rectangleLeft.Fill = new SolidColorBrush(Colors.Black);
                this.ellipseRight.Fill = new SolidColorBrush(Colors.White);
                this.rectangleRight.Fill = new SolidColorBrush(Colors.White);
                this.lLeft.Foreground = new SolidColorBrush(Colors.White);
                this.lRight.Foreground = new SolidColorBrush(Colors.Black);
            }
            else
            {
                this.ellipseLeft.Fill = new SolidColorBrush(Colors.White);
                this.rectangleLeft.Fill = new SolidColorBrush(Colors.White);
                this.ellipseRight.Fill = new SolidColorBrush(Colors.Black);
                this.rectangleRight.Fill = new SolidColorBrush(Colors.Black);
                this.lLeft.Foreground = new SolidColorBrush(Colors.Black);
                this.lRight.Foreground = new SolidColorBrush(Colors.White);
            }

            if (Click != null)
                Click(this, new RoutedEventArgs());
        }

        /// <summary>
        /// get the selected value for the left
        /// </summary>
        /// <returns></returns>
        public Boolean getLeftChecked()
        {
            // This is always the opposite of getRightChecked.
            return this.leftChecked;
        }

        /// <summary>
        /// get the right selected value
        /// </summary>
        /// <returns></returns>
        public Boolean getRightChecked()
        {
            return this.rightChecked;
        }

        /// <summary>
        /// Event fires the user selects the left side
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ellipseLeft_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the side that is already selected does nothing and raises no event.
            if(this.leftChecked == false)
            {
                // Both flags are flipped because exactly one side is checked at any time.
                this.leftChecked = !this.leftChecked;
                this.rightChecked = !this.rightChecked;

                //set colors left
                this.ellipseLeft.Fill = new SolidColorBrush(Colors.White);
                this.rectangleLeft.Fill = new SolidColorBrush(Colors.White);
                this.ellipseRight.Fill = new SolidColorBrush(Colors.Black);
                this.rectangleRight.Fill = new SolidColorBrush(Colors.Black);
                this.lLeft.Foreground = new SolidColorBrush(Colors.Black);
                this.lRight.Foreground = new SolidColorBrush(Colors.White);

                // The mouse event args are passed on, so a handler receives MouseButtonEventArgs
                // from a click but a plain RoutedEventArgs from the set methods.
                if (Click != null)
                    Click(this, e);
            }
        }

        /// <summary>
        /// Event fires the user selects the right side
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ellipseRight_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the side that is already selected does nothing and raises no event.
            if (this.rightChecked == false)
            {
                // Both flags are flipped because exactly one side is checked at any time.
                this.leftChecked = !this.leftChecked;
                this.rightChecked = !this.rightChecked;

                //set colors right
                this.ellipseLeft.Fill = new SolidColorBrush(Colors.Black);
                this.rectangleLeft.Fill = new SolidColorBrush(Colors.Black);
                this.ellipseRight.Fill = new SolidColorBrush(Colors.White);
                this.rectangleRight.Fill = new SolidColorBrush(Colors.White);
                this.lLeft.Foreground = new SolidColorBrush(Colors.White);
                this.lRight.Foreground = new SolidColorBrush(Colors.Black);

                if (Click != null)
                    Click(this, e);
            }
        }
    }
}

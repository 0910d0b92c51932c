using System.Windows;
using System.Windows.Threading;

namespace FeelConsumerTool
{
    public partial class SplashScreen : Window
    {
        // Timer to close the window
        private System.Windows.Threading.DispatcherTimer timer;
        MainWindow Window;

        public SplashScreen()
        {
            InitializeComponent();

            

            // The main window is created during the splash so its construction overlaps the
            // three-second delay.
            Window = new MainWindow();
            AppObjects.MainWindow = Window;
            
            timer = new System.Windows.Threading.DispatcherTimer();
            timer.Tick += dispatcherTimer_Tick;
            timer.Interval = new System.TimeSpan(0, 0, 0, 3, 0);
            timer.Start();
        }

        private void dispatcherTimer_Tick(object sender, System.EventArgs e)
        {
            // The splash closes before the main window shows; closing the last window before
            // another exists could end the app under the default shutdown mode. One tick only.
            timer.Stop();
            Close();
            Window.Show();
        }
    }
}

using System.Windows.Controls;
namespace FeelConsumerTool
{
    /// <summary>
    /// Interaction logic for UserControlDatalog.xaml
    /// </summary>
    public partial class UserControlDatalog : UserControl
    {
        
        /// <summary>
        /// Only initializes the XAML; this page has no code-behind logic.
        /// </summary>
        public UserControlDatalog()
        {
            InitializeComponent(); 
        }

       
    }
}

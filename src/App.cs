/*
 * Declares the WPF application class; its constructor does no work of its own.
 */
using System.Windows;

namespace FeelConsumerTool
{
    public partial class App : Application
    {
        public App()
        {
        }
    }
}

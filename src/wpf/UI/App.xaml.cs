using System.Windows;

namespace ObvoTia.wpf.UI
{
    /// <summary>
    /// Starts MainWindow.
    /// </summary>
    public partial class App : Application
    {
    }
}

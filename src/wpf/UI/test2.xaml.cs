/*
 * A WPF window whose constructor builds its content from the paired XAML markup.
 */
namespace ObvoTia.wpf.UI {
    using System.Windows;
    
    
    /// <summary>
    /// test2
    /// </summary>
    public sealed partial class test2 : Window {
        
        public test2() {
            // Loads the XAML-defined elements; without this call the window shows nothing.
            this.InitializeComponent();
        }
    }
}

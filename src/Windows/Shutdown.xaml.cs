using System.Windows;

namespace MA.Windows
{
    /// <summary>
    /// Asks whether to close the program when the main window is closed.
    /// </summary>
    public partial class Shutdown : Window
    {
        public Shutdown()
        {
            InitializeComponent();
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.GetMainWindowReference().CloseApp();
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }
    }
}

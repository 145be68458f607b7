using System.Windows;
using System.Windows.Controls;

namespace MA.Windows
{
    /// <summary>
    /// Shows an unhandled error over the main window; ErrorManager fills ErrorText.
    /// </summary>
    public partial class ErrorReport : UserControl
    {
        public ErrorReport()
        {
            InitializeComponent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Hidden;
            MainWindow.GetMainWindowReference().ErrorReportBackground.Visibility = Visibility.Hidden;
        }
    }
}

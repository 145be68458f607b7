using System.Diagnostics;
using System.Windows;
using MA.Misc;

namespace MA
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)

        {

            Process pProcess = Process.GetCurrentProcess();
            // A count above one means another process with this executable's name is already
            // running.
            if (Process.GetProcessesByName(pProcess.ProcessName).Length > 1)
            {
                MessageBox.Show("Application is already running.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                Application.Current.Shutdown();
                // Only this start is refused; the running copy and its error log stay as they are.
                return;
            }
            base.OnStartup(e);

            ErrorManager.CleanLog();
        }

        /// <summary>
        /// This handles exceptions thrown on the UI thread.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {

            new ErrorManager(2, e.Exception.StackTrace, e.Exception.Message);
            // Marking the exception handled keeps the program running after the error has been
            // logged.
            e.Handled = true;
        }
    }
}

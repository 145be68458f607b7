using System;
using System.IO;
using System.Reflection;
using System.Windows;

namespace MA.Misc
{
    /// <summary>
    /// Appends each error to a log file in the folder of the running assembly, beside Settings.db.
    /// Type 2 (unhandled exceptions on the UI thread) is also shown in the main window's error
    /// report.
    /// </summary>
    public class ErrorManager
    {
        private static readonly object LogLock = new object();

        private static readonly string LogFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ErrorLog.txt");

        public ErrorManager(int type, string stackTrace, string message)
        {
            lock (LogLock)
            {
                File.AppendAllText(LogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + type + "] " + message + Environment.NewLine + stackTrace + Environment.NewLine);
            }
            if (type == 2)
            {
                ShowReport(message);
            }
        }

        /// <summary>
        /// Kept apart from the constructor so that logging runs where WPF doesn't.
        /// </summary>
        private static void ShowReport(string message)
        {
            MainWindow main = MainWindow.GetMainWindowReference();
            if (main == null)
            {
                return;
            }
            main.ErrorReport.ErrorText.Text = message;
            main.ErrorReport.Visibility = Visibility.Visible;
            main.ErrorReportBackground.Visibility = Visibility.Visible;
        }

        public static void CleanLog()
        {
            lock (LogLock)
            {
                File.WriteAllText(LogFile, "");
            }
        }
    }
}

using System;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows;
using MA.Misc;

namespace MA.Windows
{
    /// <summary>
    /// Checks on a background thread whether the website offers a newer version, and if so offers
    /// to open the website.
    /// </summary>
    public class Update
    {
        public Update()
        {
            new Thread(CheckVersion) { IsBackground = true }.Start();
        }

        private void CheckVersion()
        {
            try
            {
                string webversion;
                using (var client = new WebClient())
                {
                    webversion = client.DownloadString(Settings.CSSWEBSITE + "/version.txt").Trim();
                }
                string currentversion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;

                if (int.Parse(webversion.Replace(".", "")) > int.Parse(currentversion.Replace(".", "")))
                {
                    if (MessageBox.Show("Version " + webversion + " of " + Settings.AppName + " is available. Open the website?",
                        Settings.AppName, MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                    {
                        Process.Start(Settings.CSSWEBSITE);
                    }
                }
            }
            catch (Exception)
            {
                // No network or no version file: the program goes on without the check.
            }
        }
    }
}

/*
 * Backs the settings panel. On load it fills the combo boxes and check boxes from the main
 * window's CurrentSessionSettings, and afterwards each control handler writes its value back with
 * UpdateSetting, mostly as "True"/"False" or as the selected item's text. Congregations are added
 * and deleted through the same settings object, and the grid is reloaded after each change. A
 * timer started on load polls the connected displays every five seconds on a worker thread, moves
 * onto the UI thread through the captured SynchronizationContext, and keeps the timer window on
 * the chosen monitor. Other handlers run the recorder's audio dialogs, move the media folder,
 * toggle volume and PTZ control, and animate the sub-panels.
 */
using MA.Media;
using MA.Misc;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace MA.Sections
{
    /// <summary>
    /// Interaction logic for SettingsMenu.xaml
    /// </summary>
    public partial class SettingsMenu : UserControl
    {
        public SettingsMenu()
        {
            InitializeComponent();
        }

        /// <summary>
        /// UpdateMonitorsList runs on a timer thread and sends all of its work through this
        /// context, so it must be captured on the UI thread before the first tick.
        /// </summary>
        SynchronizationContext uiContext; //To update UI from a non-UI thread because monitor detection is done in background

        /// <summary>
        /// Mirrors the MonthsToDelete setting. The starting 3 only holds until UserControl_Loaded
        /// replaces it; the plus and minus buttons step it and save it.
        /// </summary>
        public int monthstodelete = 3;
        /// <summary>
        /// Holds the displays from the last poll in the same order as the items of
        /// TimerMonitorList, so the list's SelectedIndex indexes straight into it.
        /// </summary>
        public List<Displays.DisplayInfo> AvailableVideoMonitors = new List<Displays.DisplayInfo>();

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Taken before the monitor timer is created further down, so the first tick can never
            // see it unset.
            uiContext = SynchronizationContext.Current;

            //Set languages and congregations             
            var SelectableLanguages = MainWindow.GetMainWindowReference().CurrentSessionSettings.GetAllLanguages();
            languagenew.ItemsSource = SelectableLanguages;
            // Defaults to the first language; addcongregation_Click sends
            // languagenew.SelectedValue as the new congregation's language.
            languagenew.SelectedIndex = 0;
            var Congregations = MainWindow.GetMainWindowReference().CurrentSessionSettings.GetCongregations();
            // The grid rows keep the order that GetCongregations returns, and deletecong_Click
            // relies on that to map the selected row to an Id.
            congregationgrid.ItemsSource = Congregations;

            //Get available audio inputs:
            MediaRecorder.GetAudioInputs();
            MediaRecorder.GetAudioInputsSimple(); //Get list of audio inputs with a friendly usable name
            audioinputselector.ItemsSource = MediaRecorder.AudioInputDevices;

            //Get available Ptz protocols
            List<string> ptzProtocols = new List<string>();
            // These exact strings are stored as PtzProtocol and compared in
            // PtzProtocol_SelectionChanged, so renaming one here breaks both the restored
            // selection and the panel switching.
            ptzProtocols.Add("RS485 Pelco D");
            ptzProtocols.Add("RS485 Pelco P");
            ptzProtocols.Add("HTTP Panasonic AW");
            PtzProtocol.ItemsSource = ptzProtocols;

            //Get available Com Ports
            string[] ArrayComPortsNames = SerialPort.GetPortNames();
            // Lists only the serial ports present right now; a saved port that is absent leaves
            // PtzComPorts with no selection.
            PtzComPorts.ItemsSource = ArrayComPortsNames;

            //Set available Com Baud rates
            string[] comBaudRates = { "2400", "4800", "9600", "19200", "38400", "57600", "115200", "230400" };
            // The rates are kept as strings so that a stored PtzComBaudRate such as "9600" matches
            // an item by plain equality.
            PtzComBaudRate.ItemsSource = comBaudRates;

            //Get numbers from 0 to 99 for the Ids
            List<string> camIds = new List<string>();
            // Builds the items "0" to "99"; a stored PtzCamId outside that range stays unselected.
            for (int i = 0; i < 100; i++)
            {
                camIds.Add(i.ToString());
            }
            PtzCamId.ItemsSource = camIds;

            deletemonths.Text = MainWindow.GetMainWindowReference().CurrentSessionSettings.GetSetting("MonthsToDelete");
            // int.Parse with the invariant culture throws if the stored value isn't an integer,
            // and that exception ends the rest of this method.
            monthstodelete = int.Parse(MainWindow.GetMainWindowReference().CurrentSessionSettings.GetSetting("MonthsToDelete"), CultureInfo.InvariantCulture);

            // bool.Parse accepts only "True" or "False" (case and surrounding spaces ignored),
            // which is the form the Checked handlers write through IsChecked.ToString().
            autodeleterec.IsChecked = bool.Parse(MainWindow.GetMainWindowReference().CurrentSessionSettings.GetSetting("AutoDeleteRecordings"));

            StartUpCheck.IsChecked = bool.Parse(MainWindow.GetMainWindowReference().CurrentSessionSettings.GetSetting("Startup"));

            EnableVolumeControl.IsChecked = bool.Parse(MainWindow.GetMainWindowReference().CurrentSessionSettings.GetSetting("VolControl"));
            // The volume settings button can be used only while volume control is on;
            // EnableVolumeControl_Checked keeps the two in step later.
            VolumeControlBt.IsEnabled = bool.Parse(MainWindow.GetMainWindowReference().CurrentSessionSettings.GetSetting("VolControl"));

            settingspassword.Text = MainWindow.GetMainWindowReference().CurrentSessionSettings.GetSetting("SettingsPassword");
            rcpassword.Text = MainWindow.GetMainWindowReference().CurrentSessionSettings.GetSetting("RemoteControlPassword");

            MediaLocationText.Text = MainWindow.GetMainWindowReference().CurrentSessionSettings.GetSetting("MediaLocation");

            //Show and configure available Ptz Settings            
            PtzCheck.IsChecked = bool.Parse(MainWindow.GetMainWindowReference().CurrentSessionSettings.GetSetting("EnablePtzControl"));
            // The stored string selects only when it equals one of the protocol items; otherwise
            // the box stays at index -1, with no fallback like the audio boxes below have.
            PtzProtocol.SelectedItem = MainWindow.GetMainWindowReference().CurrentSessionSettings.GetSetting("PtzProtocol");
            PtzComPorts.SelectedItem = MainWindow.GetMainWindowReference().CurrentSessionSettings.GetSetting("PtzComPort");

            PtzComBaudRate.SelectedItem = MainWindow.GetMainWindowReference().CurrentSessionSettings.GetSetting("PtzComBaudRate");
            PtzCamId.SelectedItem = MainWindow.GetMainWindowReference().CurrentSessionSettings.GetSetting("PtzCamId");
            CamIPInput.Text = MainWindow.GetMainWindowReference().CurrentSessionSettings.GetSetting("PtzCamIp");

            // Matching is by exact name, so if the saved device is no longer listed the check
            // below falls back to the first device.
            audioinputselector.SelectedItem = MainWindow.GetMainWindowReference().CurrentSessionSettings.GetSetting("RecAudioDevice");
            if (audioinputselector.SelectedIndex == -1) //If no setting is found, set to default first device
            {
                audioinputselector.SelectedIndex = 0;
            }

            // Bitrate labels are saved and restored as these exact strings, for example "128k".
            List<string> bitrates = new List<string>();
            bitrates.Add("96k");
            bitrates.Add("128k");
            bitrates.Add("192k");
            bitrates.Add("256k");

            audiobitrate.ItemsSource = bitrates;
            audiobitrate.SelectedItem = MainWindow.GetMainWindowReference().CurrentSessionSettings.GetSetting("AudioSettingsBitrate");

            if (audiobitrate.SelectedIndex == -1) //If no setting is found, set to default first bitrate
            {
                audiobitrate.SelectedIndex = 0;
            }

            //Monitor detection
            var monitorDetectionTimer = new System.Timers.Timer();
            monitorDetectionTimer.Elapsed += UpdateMonitorsList; //Update list event
            monitorDetectionTimer.Interval = 5000; //Update time
            monitorDetectionTimer.Enabled = true;
            AutoOpenTimerMonitor.IsChecked = bool.Parse(MainWindow.GetMainWindowReference().CurrentSessionSettings.GetSetting("MonitorTimerAuto"));

            //Show version num
            string version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            VersionLabel.Content = version;
        }

        /// <summary>
        /// The placeholder label comes back only when the box is left empty; the MouseDown and
        /// PreviewMouseDown handlers below hide it again.
        /// </summary>
        private void newcongpassword_LostFocus(object sender, RoutedEventArgs e)
        {
            if (newcongpassword.Text == "")
            {
                passwordlabel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Same rule as the password box: the placeholder returns only for an empty name.
        /// </summary>
        private void newcongname_LostFocus(object sender, RoutedEventArgs e)
        {
            if (newcongname.Text == "")
            {
                namelabel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// The Id comes from a fresh GetCongregations list at the grid's SelectedIndex, so that
        /// list must keep the order shown in the grid. For example, selecting row 2 deletes element
        /// [2] of the new list.
        /// </summary>
        private void deletecong_Click(object sender, RoutedEventArgs e)
        {
            if (congregationgrid.SelectedIndex < 0) // No congregation selected
            {
                MainWindow.GetMainWindowReference().Alert((string)Resources["DeleteCongBtAlert1"], 1); //Please select a congregation to continue
                return;
            }

            var Cong = MainWindow.GetMainWindowReference().CurrentSessionSettings.GetCongregations();

            // DeleteCongregation returns 0 on success and 1 on error, and any other value raises
            // no alert. Once past the selection check, the grid reloads in every case.
            switch (MainWindow.GetMainWindowReference().CurrentSessionSettings.DeleteCongregation(Cong[congregationgrid.SelectedIndex].Id))
            {
                case 0:
                    MainWindow.GetMainWindowReference().Alert((string)Resources["DeleteCongBtAlert2"], 0); //Congregation deleted
                    break;
                case 1:
                    MainWindow.GetMainWindowReference().Alert((string)Resources["DeleteCongBtAlert3"], 1); //Error deleting congregation
                    break;
            }

            congregationgrid.ItemsSource = MainWindow.GetMainWindowReference().CurrentSessionSettings.GetCongregations();
        }

        private void addcongregation_Click(object sender, RoutedEventArgs e)
        {
            // Names shorter than four characters are refused: "Abc" (3) shows the alert, while
            // "Abcd" is inserted. The password isn't checked and may be empty.
            if (newcongname.Text.Length < 4)
            {
                MainWindow.GetMainWindowReference().Alert((string)Resources["AddCongBtAlert1"], 1); //Name should have more than 3 Characters!
            }
            else //Insert new congregation
            {
                // InsertCongregation uses the same 0/1 result codes as DeleteCongregation; the
                // grid is reloaded only on this branch.
                switch (MainWindow.GetMainWindowReference().CurrentSessionSettings.InsertCongregation(newcongname.Text, languagenew.SelectedValue.ToString(), newcongpassword.Text))
                {
                    case 0:
                        MainWindow.GetMainWindowReference().Alert((string)Resources["AddCongBtAlert2"], 0); //Congregation Added!
                        break;
                    case 1:
                        MainWindow.GetMainWindowReference().Alert((string)Resources["AddCongBtAlert3"], 1); //Error
                        break;
                }

                congregationgrid.ItemsSource = MainWindow.GetMainWindowReference().CurrentSessionSettings.GetCongregations();
            }
        }

        /// <summary>
        /// The label lies over the name box as a placeholder. Focus is deferred at ContextIdle
        /// priority so that it is given after the current mouse input has been handled, not inside
        /// this handler.
        /// </summary>
        private void namelabel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            namelabel.Visibility = Visibility.Hidden;
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(delegate ()
            {
                newcongname.Focus();
            }));
        }

        private void passwordlabel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            passwordlabel.Visibility = Visibility.Hidden;
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(delegate ()
            {
                newcongpassword.Focus();

            }));
        }

        /// <summary>
        /// Hides the placeholder when the box itself is clicked; preview events arrive before the
        /// text box handles the click.
        /// </summary>
        private void newcongname_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            namelabel.Visibility = Visibility.Hidden;
        }

        private void newcongpassword_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            passwordlabel.Visibility = Visibility.Hidden;
        }

        private void audiosettings_Click(object sender, RoutedEventArgs e)
        {
            // Results 0 and 2 need no message, while 1 and 3 each raise their own alert.
            switch (MediaRecorder.AudioInputSettings(audioinputselector.SelectedItem.ToString()))
            {
                case 0:
                    break;
                case 1:
                    MainWindow.GetMainWindowReference().Alert((string)Resources["AudioSettingsButtonAlert1"], 0); //Error finding default audio settings
                    break;
                case 2:
                    break;
                case 3: //This device do not have default audio settings
                    MainWindow.GetMainWindowReference().Alert((string)Resources["AudioSettingsButtonAlert2"], 0);
                    break;
            }
        }

        private void audiocrossbarsettings_Click(object sender, RoutedEventArgs e)
        {
            switch (MediaRecorder.AudioCrossbarWindow(audioinputselector.SelectedItem.ToString()))
            {
                case 0: //Ok
                    // On success the chosen crossbar pin is saved as RecAudioPin through a new
                    // Settings instance, not through CurrentSessionSettings.
                    var mainSettings = new Settings();
                    mainSettings.UpdateSetting("RecAudioPin", MediaRecorder.SelectedPinAudio.ToString());
                    break;

                case 1: //Error
                    MainWindow.GetMainWindowReference().Alert((string)Resources["AudioCrossbarButtonAlert1"], 0); //No crossbars found
                    break;
                case 2: //Error
                    MainWindow.GetMainWindowReference().Alert((string)Resources["AudioCrossbarButtonAlert2"], 0); //This device do not have configurable audio inputs
                    break;
                case 3:
                    break;
                case 4: //Error
                    MainWindow.GetMainWindowReference().Alert((string)Resources["AudioCrossbarButtonAlert3"], 0); //Error configuring audio pins option
                    break;
            }
        }

        private void audiobitrate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Stores a label such as "192k", the same string that UserControl_Loaded selects by.
            MainWindow.GetMainWindowReference().CurrentSessionSettings.UpdateSetting("AudioSettingsBitrate", audiobitrate.SelectedValue.ToString());
        }

        private void audioinputselector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Saves the device name that UserControl_Loaded matches against AudioInputDevices on
            // the next load.
            MainWindow.GetMainWindowReference().CurrentSessionSettings.UpdateSetting("RecAudioDevice", audioinputselector.SelectedValue.ToString());
            // AudioInputDevicesSimple is indexed in parallel with AudioInputDevices. Both lists must
            // have the same order and length, or this reads the wrong name or goes out of range.
            SimpleName.Content = MediaRecorder.AudioInputDevicesSimple[audioinputselector.SelectedIndex];
        }

        private void deletemonthsmore_Click(object sender, RoutedEventArgs e)
        {
            // Raises the period by one month with a cap of 9: from 8 it becomes 9 and is saved,
            // and from 9 the click does nothing. A loaded value above 9 can't be raised but can be
            // lowered one step at a time.
            if (monthstodelete < 9)
            {
                monthstodelete++;
                deletemonths.Text = monthstodelete.ToString();
                MainWindow.GetMainWindowReference().CurrentSessionSettings.UpdateSetting("MonthsToDelete", deletemonths.Text);
            }
        }

        private void deletemonthsless_Click(object sender, RoutedEventArgs e)
        {
            // Lowers the period with a floor of 2: from 3 it becomes 2 and is saved, and from 2
            // the click does nothing.
            if (monthstodelete > 2)
            {
                monthstodelete--;
                deletemonths.Text = monthstodelete.ToString();
                MainWindow.GetMainWindowReference().CurrentSessionSettings.UpdateSetting("MonthsToDelete", deletemonths.Text);
            }
        }

        private void autodeleterec_Checked(object sender, RoutedEventArgs e)
        {
            // Writes the current state as "True" or "False", so the value is right whichever way
            // the box changed.
            MainWindow.GetMainWindowReference().CurrentSessionSettings.UpdateSetting("AutoDeleteRecordings", autodeleterec.IsChecked.ToString());
        }

        private void settingspassword_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Saved on every keystroke, so each partial entry is written as it is typed.
            MainWindow.GetMainWindowReference().CurrentSessionSettings.UpdateSetting("SettingsPassword", settingspassword.Text);
        }

        private void rcpassword_TextChanged(object sender, TextChangedEventArgs e)
        {
            MainWindow.GetMainWindowReference().CurrentSessionSettings.UpdateSetting("RemoteControlPassword", rcpassword.Text);
        }



        private void PtzCheck_Checked(object sender, RoutedEventArgs e)
        {
            // Saved as "True"/"False"; HideBt_Click compares it with the string "True" to decide
            // whether to restart PTZ.
            MainWindow.GetMainWindowReference().CurrentSessionSettings.UpdateSetting("EnablePtzControl", PtzCheck.IsChecked.ToString());
        }

        private void PtzProtocol_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MainWindow.GetMainWindowReference().CurrentSessionSettings.UpdateSetting("PtzProtocol", PtzProtocol.SelectedValue.ToString());

            // The Panasonic entry shows the IP panel and hides the serial one, and both Pelco
            // entries do the opposite. Any other value leaves both panels as they are.
            if (PtzProtocol.SelectedValue.ToString() == "HTTP Panasonic AW")
            {
                PTZIp.Visibility = Visibility.Visible;
                PTZSerial.Visibility = Visibility.Collapsed;
            }

            if (PtzProtocol.SelectedValue.ToString() == "RS485 Pelco D" || PtzProtocol.SelectedValue.ToString() == "RS485 Pelco P")
            {
                PTZIp.Visibility = Visibility.Collapsed;
                PTZSerial.Visibility = Visibility.Visible;
            }
        }

        private void PtzComPorts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Stores the port name exactly as SerialPort.GetPortNames listed it, for example
            // "COM3".
            MainWindow.GetMainWindowReference().CurrentSessionSettings.UpdateSetting("PtzComPort", PtzComPorts.SelectedValue.ToString());
        }

        private void PtzComBaudRate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MainWindow.GetMainWindowReference().CurrentSessionSettings.UpdateSetting("PtzComBaudRate", PtzComBaudRate.SelectedValue.ToString());
        }

        private void PtzCamId_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MainWindow.GetMainWindowReference().CurrentSessionSettings.UpdateSetting("PtzCamId", PtzCamId.SelectedValue.ToString());
        }

        private void CamIPInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Saved as typed, with no check on the address format.
            MainWindow.GetMainWindowReference().CurrentSessionSettings.UpdateSetting("PtzCamIp", CamIPInput.Text);
        }

        private void StartUpCheck_Checked(object sender, RoutedEventArgs e)
        {
            // The startup shortcut is created or removed right after the setting is saved, so the
            // two change together.
            MainWindow.GetMainWindowReference().CurrentSessionSettings.UpdateSetting("Startup", StartUpCheck.IsChecked.ToString());

            if (StartUpCheck.IsChecked == true)
            {
                Settings.CreateStartupShortcut();
            }
            else
            {
                Settings.DeleteStartupShortcut();
            }
        }

        private void ChangeMediaLocationBt_Click(object sender, RoutedEventArgs e)
        {
            // Menus are kept from hiding while the modal folder dialog and the move are in
            // progress. The flag is set back once MoveFile returns or fails.
            MainWindow.GetMainWindowReference().AllowToHideMenus = false;
            // The main window's copy dialog is shown before MoveFile runs. MoveFile hides it on
            // success, and the catch block hides it on failure.
            var folderDialog = new System.Windows.Forms.FolderBrowserDialog();
            folderDialog.ShowDialog();

            // ShowDialog's result isn't checked; only a non-blank SelectedPath starts the move.
            if (!string.IsNullOrWhiteSpace(folderDialog.SelectedPath))
            {
                MainWindow.GetMainWindowReference().copybackground.Visibility = Visibility.Visible;
                MainWindow.GetMainWindowReference().copydialog.Visibility = Visibility.Visible;
                // The button is shared, so the handler is attached once.
                MainWindow.GetMainWindowReference().copydialogbutton.Click -= Copydialogbutton_Click;
                MainWindow.GetMainWindowReference().copydialogbutton.Click += Copydialogbutton_Click;
                MainWindow.GetMainWindowReference().copydialogprogressbar.IsIndeterminate = true;
                MainWindow.GetMainWindowReference().copydialogtext.Text = (string)Resources["MediaLocationMoveProgress"];

                try
                {
                    // The old location comes from the MediaLocation setting, so that setting must
                    // still name the folder that holds MA.
                    MoveFile(MainWindow.GetMainWindowReference().CurrentSessionSettings.GetSetting("MediaLocation"), folderDialog.SelectedPath);
                }
                catch (Exception)
                {
                    // Directory.Move can't cross drives or replace an MA folder; the media folder
                    // stays where it was.
                    MainWindow.GetMainWindowReference().copybackground.Visibility = Visibility.Hidden;
                    MainWindow.GetMainWindowReference().copydialog.Visibility = Visibility.Hidden;
                    MainWindow.GetMainWindowReference().Alert((string)Resources["MediaLocationMoveError"], 2);
                }
            }


            // Also reached when the dialog is cancelled or no folder is chosen.
            MainWindow.GetMainWindowReference().AllowToHideMenus = true;
        }

        private void Copydialogbutton_Click(object sender, RoutedEventArgs e)
        {
            return;
        }

        private void EnableVolumeControl_Checked(object sender, RoutedEventArgs e)
        {
            MainWindow.GetMainWindowReference().CurrentSessionSettings.UpdateSetting("VolControl", EnableVolumeControl.IsChecked.ToString());

            if (EnableVolumeControl.IsChecked.ToString() == "True")
            {
                MainWindow.GetMainWindowReference().StageA.VolumeContainer.StartConnection();
                VolumeControlBt.IsEnabled = true;
            }
            else //False
            {
                MainWindow.GetMainWindowReference().StageA.VolumeContainer.Visibility = Visibility.Hidden;
                MainWindow.GetMainWindowReference().StageA.VolumeContainer.CloseConnection();
                VolumeControlBt.IsEnabled = false;
            }
        }

        private void MoveFile(string sourceFolder, string destinationFolder)
        {
            // Moves the MA subfolder of sourceFolder into destinationFolder: with "D:\Media" and
            // "E:\Store", "D:\Media\MA" becomes "E:\Store\MA". The setting keeps the parent
            // folder, not the MA folder itself.
            Directory.Move(sourceFolder + "\\MA", destinationFolder + "\\MA"); //Change the folder name, if it is changed on the source code

            var directory = new DirectoryInfo(sourceFolder + "\\MA");

            // DirectoryInfo caches its state, so Refresh is needed on each 100 ms pass or Exists
            // would never change. The loop blocks the calling thread, here the UI thread, until
            // the old folder is gone.
            while (directory.Exists)
            {
                Thread.Sleep(100);
                directory.Refresh();
            }

            Console.WriteLine("Folder moved to " + destinationFolder);

            // Reached only after the old folder has disappeared. If Directory.Move throws, this
            // line is never reached and the setting keeps the old path.
            MainWindow.GetMainWindowReference().CurrentSessionSettings.UpdateSetting("MediaLocation", destinationFolder);
            MainWindow.GetMainWindowReference().copybackground.Visibility = Visibility.Hidden;
            MainWindow.GetMainWindowReference().copydialog.Visibility = Visibility.Hidden;
        }

        private void UpdateMonitorsList(object sender, System.Timers.ElapsedEventArgs e)
        {
            //Update from a non-UI thread
            uiContext.Send(x => {


                var MonitorNamesList = new List<string>();
                // The list is replaced on every tick. Its order becomes the item order of
                // TimerMonitorList, which TimerMonitorList_SelectionChanged depends on.
                AvailableVideoMonitors = MA.Misc.Displays.QueryDisplays();
                for (int i = 0; i < AvailableVideoMonitors.Count; i++) //Make items to show
                {
                    // Builds items such as "(2) Name (1920x1080)" from the first run of digits in
                    // DeviceName, the friendly name and the resolution.
                    MonitorNamesList.Add("(" + Regex.Match(AvailableVideoMonitors[i].DeviceName, @"\d+").Value + ") " + AvailableVideoMonitors[i].FriendlyName + " (" + AvailableVideoMonitors[i].ScreenWidth.ToString() + "x" + AvailableVideoMonitors[i].ScreenHeight.ToString() + ")");
                }

                TimerMonitorList.ItemsSource = MonitorNamesList; //Update monitors name list
                // The selection is restored by matching the saved MonitorTimerName text. Because
                // the resolution is part of the text, a display whose resolution changed no longer
                // matches, SelectedIndex stays -1, and nothing is repositioned.
                TimerMonitorList.SelectedValue = MainWindow.GetMainWindowReference().CurrentSessionSettings.GetSetting("MonitorTimerName"); //Select current value from conf file

                if (TimerMonitorList.SelectedIndex > -1)
                {
                    // Repositions only when the window has drifted: its Left differs from the
                    // monitor's left edge, or it isn't maximized. Passing a null sender and args
                    // works because the handler reads only TimerMonitorList.
                    if ((MainWindow.GetMainWindowReference().TimerMonitor.Left != AvailableVideoMonitors[TimerMonitorList.SelectedIndex].MonitorLeft) //If monitor coords are different than those in the conf file
                        || (MainWindow.GetMainWindowReference().TimerMonitor.WindowState != WindowState.Maximized)) //Or if the window is not maximized
                    {
                        TimerMonitorList_SelectionChanged(null, null); //Set monitor coords again
                    }
                }
            }, null);
        }

        private void TimerMonitorList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Places the timer window on the selected monitor, using the AvailableVideoMonitors
            // entry at the same index.
            if (TimerMonitorList.SelectedIndex > -1)
            {

                // The window is moved only when MonitorTimerAuto is "True"; otherwise only the
                // name is saved. While auto is off and the window isn't maximized, every
                // UpdateMonitorsList tick calls this again and just re-saves the name.
                if (MainWindow.GetMainWindowReference().CurrentSessionSettings.GetSetting("MonitorTimerAuto") == "True")
                {
                    MainWindow.GetMainWindowReference().TimerMonitor.Left = AvailableVideoMonitors[TimerMonitorList.SelectedIndex].MonitorLeft;
                    MainWindow.GetMainWindowReference().TimerMonitor.Top = AvailableVideoMonitors[TimerMonitorList.SelectedIndex].MonitorTop;
                    // The window goes back to Normal so that the new Left/Top take effect and
                    // maximizing fills the monitor it now sits on. The borderless style is set
                    // before maximizing so the maximized window has no frame.
                    MainWindow.GetMainWindowReference().TimerMonitor.WindowState = WindowState.Normal;
                    MainWindow.GetMainWindowReference().TimerMonitor.WindowStyle = WindowStyle.None;
                    MainWindow.GetMainWindowReference().TimerMonitor.WindowState = WindowState.Maximized;
                    MainWindow.GetMainWindowReference().TimerMonitor.ResizeMode = ResizeMode.NoResize;
                }
                // Any exception from saving is discarded, so the placement above still stands.
                try { MainWindow.GetMainWindowReference().CurrentSessionSettings.UpdateSetting("MonitorTimerName", TimerMonitorList.SelectedValue.ToString()); } catch (Exception) { } //Update current selected monitor name
            }
            else
            {
                // With no monitor selected, the timer window is minimized.
                MainWindow.GetMainWindowReference().TimerMonitor.WindowState = WindowState.Minimized;
            }
        }

        private void AutoOpenTimerMonitor_Checked(object sender, RoutedEventArgs e)
        {
            // Saves the flag that TimerMonitorList_SelectionChanged checks. Turning it off
            // minimizes the timer window; turning it on leaves placement to the next monitor poll,
            // which finds the window not maximized and places it.
            MainWindow.GetMainWindowReference().CurrentSessionSettings.UpdateSetting("MonitorTimerAuto", AutoOpenTimerMonitor.IsChecked.ToString());

            if (AutoOpenTimerMonitor.IsChecked == false)
                MainWindow.GetMainWindowReference().TimerMonitor.WindowState = WindowState.Minimized; //Hide timer monitor
        }

        private void showcongregationmenu(object sender, MouseButtonEventArgs e)
        {

            // Hides whichever of the other two panels is visible with the "hide2" storyboard; no
            // panel is shown here.
            if (audiovideosettings.Visibility == Visibility.Visible)
            {
                var sb = this.FindResource("hide2") as Storyboard;
                if (sb != null)
                {
                    sb.Begin(audiovideosettings);

                }
            }

            if (functionssettings.Visibility == Visibility.Visible)
            {
                var sb = this.FindResource("hide2") as Storyboard;
                if (sb != null)
                {
                    sb.Begin(functionssettings);

                }
            }

        }

        private void showfunctionsmenu(object sender, MouseButtonEventArgs e)
        {

            if (audiovideosettings.Visibility == Visibility.Visible)
            {
                var sb = this.FindResource("hide2") as Storyboard;
                if (sb != null)
                {
                    sb.Begin(audiovideosettings);

                }
            }

            // "show2" runs only when the panel is exactly Hidden, so a Collapsed panel would not
            // be shown by this check.
            if (functionssettings.Visibility == Visibility.Hidden)
            {
                var sb = this.FindResource("show2") as Storyboard;
                if (sb != null)
                {
                    sb.Begin(functionssettings);
                }
            }

        }

        private void showaudiovideomenu(object sender, MouseButtonEventArgs e)
        {

            // Works like showfunctionsmenu with the two panels swapped.
            if (audiovideosettings.Visibility == Visibility.Hidden)
            {
                var sb = this.FindResource("show2") as Storyboard;
                if (sb != null)
                {
                    sb.Begin(audiovideosettings);
                }
            }

            if (functionssettings.Visibility == Visibility.Visible)
            {

                var sb = this.FindResource("hide2") as Storyboard;
                if (sb != null)
                {
                    sb.Begin(functionssettings);
                }
            }

        }

        private void VolumeControlBt_Click(object sender, RoutedEventArgs e)
        {
            // Opens a new volume settings window on each click, and calls InitSettings after Show.
            var w = new VolumeSettings();
            w.Show();
            w.InitSettings();
        }

        private void HideBt_Click(object sender, RoutedEventArgs e)
        {
            // Closing the settings needs at least one congregation in the grid; otherwise an alert
            // is raised and the panel stays open. The main window's list is refilled first, and
            // when there is exactly one congregation it is preselected.
            if (congregationgrid.Items.Count > 0)
            {
                MainWindow.GetMainWindowReference().CongregationList.ItemsSource = MainWindow.GetMainWindowReference().CurrentSessionSettings.GetCongregationNames(); //Update congregations list before hiding the settings screen

                if (MainWindow.GetMainWindowReference().CurrentSessionSettings.GetCongregationNames().Count == 1)   //If there is only 1 congregation
                {
                    MainWindow.GetMainWindowReference().CongregationList.SelectedIndex = 0; //Select it
                }

                var sb1 = this.FindResource("hide1") as Storyboard;
                if (sb1 != null)
                {
                    // The same "hide1" storyboard is started on both the background and the
                    // container.
                    sb1.Begin(MainWindow.GetMainWindowReference().SettingsBackground);
                    sb1.Begin(MainWindow.GetMainWindowReference().SettingsMenuContainer);
                }

                // Compared with the string "True" that PtzCheck_Checked writes; while PTZ is
                // enabled, the controller is restarted each time the settings close.
                if (MainWindow.GetMainWindowReference().CurrentSessionSettings.GetSetting("EnablePtzControl") == "True")
                {
                    MainWindow.GetMainWindowReference().StageA.PTZContainer.RestartPTZ();
                }
            }
            else
            {
                MainWindow.GetMainWindowReference().Alert((string)Resources["HideSettingsCongAlert"], 3);
            }
        }
    }
}

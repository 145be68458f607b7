using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using MA.Misc;
using MA.Media;

namespace MA.Sections
{
    /// <summary>
    /// Interaction logic for Recordings.xaml
    /// </summary>
    public partial class Recordings : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Variables, containers...
        /// </summary>
        List<string> SelectedFiles = new List<string>(),ToDeleteUSB = new List<string>();        
        List<USBDevice> AvailableDisks = new List<USBDevice>();

        public Recordings()
        {
            InitializeComponent();
            // Captured here so that worker tasks and the timer can marshal UI updates back to this
            // thread. The constructor must therefore run on the UI thread.
            uiContext = SynchronizationContext.Current;
        }

        public SynchronizationContext uiContext;
        private ObservableCollection<BoolStringClass> CongregationRecordings { get; set; }
        private ObservableCollection<BoolStringClass> FilesOnUSB { get; set; }                 
        public bool ContinueTimer = true;
        CancellationTokenSource CopyCancellation = new CancellationTokenSource();
        System.Timers.Timer DriveScanTimer;

        /// <summary>
        /// Performed everytime the section is loaded
        /// </summary>
        public void InitSettings()
        {
            LoadRecordings();

            // System.Timers.Timer raises Elapsed on a thread-pool thread every 3 s. That is why
            // DriveScanTimer_Elapsed wraps all of its work in uiContext.Send. One timer serves
            // every call.
            if (DriveScanTimer == null)
            {
                DriveScanTimer = new System.Timers.Timer { Interval = 3000 };
                DriveScanTimer.Elapsed += DriveScanTimer_Elapsed;
                DriveScanTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Performed when ending the program
        /// </summary>
        public void Close()
        {
            // This kills every process named ffmpeg on the machine, not just the ones started from
            // this screen.
            foreach(Process p in Process.GetProcessesByName("ffmpeg"))
            {
                p.Kill();
            }
        }

        public void LoadRecordings()
        {
            // The reloaded list starts unchecked, and so does the selection.
            SelectedFiles = new List<string>();
            CongregationRecordings = new ObservableCollection<BoolStringClass>();
            // The folder is MediaLocation + "\MA\Recordings\" + the name of the congregation
            // selected in CongregationList. CreateDirectory does nothing if the folder exists, and
            // it guarantees the GetFiles call below has a folder to read on first use.
            Directory.CreateDirectory(MainWindow.GetMainWindowReference().CurrentSessionSettings.GetSetting("MediaLocation") + "\\MA\\Recordings\\" + MainWindow.GetMainWindowReference().CurrentSessionSettings.GetCongregations()[MainWindow.GetMainWindowReference().CongregationList.SelectedIndex].Name.ToString());
            foreach (string filename in Directory.GetFiles(MainWindow.GetMainWindowReference().CurrentSessionSettings.GetSetting("MediaLocation") + "\\MA\\Recordings\\" + MainWindow.GetMainWindowReference().CurrentSessionSettings.GetCongregations()[MainWindow.GetMainWindowReference().CongregationList.SelectedIndex].Name.ToString()))
            {
                // Only the displayed Title has underscores turned into hyphens. Path keeps the
                // real file name so that delete and copy hit the actual file.
                CongregationRecordings.Add(new BoolStringClass() { Title = Path.GetFileNameWithoutExtension(filename).Replace("_","-"), Path = filename, IsSelected = false });
            }

            RecordingsList.ItemsSource = CongregationRecordings;
        }

        /// <summary>
        /// DOCK >>   REC BUTTON ACTIONS >> 
        /// </summary>
        /// 
        public void StartRecording_Click(object sender, RoutedEventArgs e)
        {
            // MediaRecorder.StartRecording runs off the UI thread, so the click handler returns
            // without waiting for it.
            Task.Factory.StartNew(() => // Start the recording in another thread
            {
                MediaRecorder.StartRecording();
            }
            );

            StopRecording.Visibility = Visibility.Visible;
            StartRecording.Visibility = Visibility.Hidden;

            // Activate buttons after 10 seconds of recording
            StopRecording.IsEnabled = false;
            // Start and Stop are re-enabled by ActivateRecButtons after 10 s. USBCopy and Delete
            // stay disabled until ResetRecordVisual runs.
            StartRecording.IsEnabled = false;
            USBCopy.IsEnabled = false;
            DeleteButton.IsEnabled = false;
            Task.Factory.StartNew(() => // Wait for the buttons in another thread
            {
                ActivateRecButtons();
            }
            );

            // Reloads recordings list
            LoadRecordings();
        }

        public void ResetRecordVisual() // use this if ffmpeg is forced to stop
        {
            // Setting this to false ends the while loop in RecordingDuration, which stops the
            // elapsed-time updates.
            ContinueTimer = false;
            StopRecording.Visibility = Visibility.Hidden;
            StartRecording.Visibility = Visibility.Visible;
            StopRecording.IsEnabled = true;
            StartRecording.IsEnabled = true;
            USBCopy.IsEnabled = true;
            DeleteButton.IsEnabled = true;

            LoadRecordings();
        }

        /// <summary>
        /// Waits 10 seconds and then activates REC buttons
        /// </summary>
        private void ActivateRecButtons()
        {
            // This sleep blocks only the worker task started in StartRecording_Click, never the UI
            // thread.
            Thread.Sleep(10000);

            // Send blocks the worker until the UI thread has applied the change.
            uiContext.Send(x =>
            {
                StopRecording.IsEnabled = true;
                StartRecording.IsEnabled = true;  
            }, null);            
        }

        public void StopRecording_Click(object sender, RoutedEventArgs e)
        {
            MediaRecorder.StopRecording();            
        }

        /// <summary>
        ///  <<DOCK
        /// </summary>
        private void HideUsbSelectorHolder_Click(object sender, RoutedEventArgs e)
        {
            USBSelectorHolder.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Explorer DockUP visual actions
        /// </summary>
        private void HideUSBExplorer_Click(object sender, RoutedEventArgs e)
        {
            USBAvailableDevices.UnselectAll();// trick to makesure
            FileManagerHolder.Visibility = Visibility.Hidden;
        }

        private void DeleteUSBFile_Click(object sender, RoutedEventArgs e)
        {
            // make sure you have at least one file selected!!
            if (ToDeleteUSB.Count == 0)
            {
                // ToDeleteUSB holds the paths checked in CurrentDeviceList, rebuilt by the
                // ItemUSBCheck handlers.
                MainWindow.GetMainWindowReference().Alert((string)Resources["USBDeviceError1"], 0);
                return;
            }

            foreach (string filepath in ToDeleteUSB)
            {
                File.Delete(filepath);                
            }
            // This pause runs on the UI thread, so the screen is frozen for 1 s before the alert
            // appears.
            System.Threading.Thread.Sleep(1000);

            MainWindow.GetMainWindowReference().Alert((string)Resources["USBDeviceSuccessDel"], 0);

            // Reload file list
            USBAvailableDevices_SelectionChanged(null, null);
        }

        /// <summary>
        /// FILE MANAGER
        /// </summary>
        /// 
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // The whole list is rebuilt from every item's IsSelected flag rather than adding or
            // removing one path. This keeps SelectedFiles equal to the current check state and
            // never holds duplicates.
            SelectedFiles = new List<string>();
            foreach (BoolStringClass item in RecordingsList.Items)
            {
                if (item.IsSelected == true)
                    SelectedFiles.Add(item.Path);
            }
        }

        private void CheckBoxZone_Checked(object sender, RoutedEventArgs e)
        {
            SelectedFiles = new List<string>();
            foreach (BoolStringClass item in RecordingsList.Items)
            {
                if (item.IsSelected == true)
                    SelectedFiles.Add(item.Path);
            }
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // make sure you have at least one file selected!!
            if (SelectedFiles.Count == 0)
            {
                MainWindow.GetMainWindowReference().Alert((string)Resources["USBDeviceError2"], 0);
                return;
            }

            // build list string
            string filesstring = "";
            foreach (string filepath in SelectedFiles)
            {
                // Each name is followed by ", ", so the string ends with a trailing separator, for
                // example "a.mp3, b.mp3, ".
                filesstring += Path.GetFileName(filepath) + ", ";
            }

            // Begin dialog
            (this.FindResource("show1") as System.Windows.Media.Animation.Storyboard).Begin(MainWindow.GetMainWindowReference().generalbackground);
            (this.FindResource("show1") as System.Windows.Media.Animation.Storyboard).Begin(MainWindow.GetMainWindowReference().generalalert);
            MainWindow.GetMainWindowReference().generalalerttext.Text = string.Format((string)Resources["USBDeviceQuestDel"], filesstring);
            // The Yes button belongs to the main window and is shared. DeleteFiles removes this
            // handler first thing, so one confirmation deletes the files only once.
            MainWindow.GetMainWindowReference().YesGeneralDialog.Click += DeleteFiles;

        }

        private void DeleteFiles(object sender, RoutedEventArgs e)
        {
            // End dialog
            MainWindow.GetMainWindowReference().YesGeneralDialog.Click -= DeleteFiles;
            (this.FindResource("hide1") as System.Windows.Media.Animation.Storyboard).Begin(MainWindow.GetMainWindowReference().generalbackground);
            (this.FindResource("hide1") as System.Windows.Media.Animation.Storyboard).Begin(MainWindow.GetMainWindowReference().generalalert);
            // Deletes the recordings listed in SelectedFiles when the dialog was confirmed.
            // LoadRecordings below empties the list.
            foreach (string file in SelectedFiles)
            {
                File.Delete(file);
            }

            System.Threading.Thread.Sleep(1000);
            MainWindow.GetMainWindowReference().Alert((string)Resources["USBDeviceSuccessDel"], 0);

            // Reload file list
            LoadRecordings();
        }

        public void RecordingDuration()
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            // The first update comes after 1 s. The loop keeps going until ContinueTimer is false.
            while (ContinueTimer)
            {
                Thread.Sleep(1000);
                TimeSpan elapsed = sw.Elapsed;
                // Shows hours and minutes only, not seconds. For example, 1 h 5 min 40 s displays
                // as "01:05".
                string elapsedTime = String.Format("{0:00}:{1:00}", elapsed.Hours, elapsed.Minutes);

                // Post queues the update without waiting, so this loop never blocks on the UI
                // thread.
                uiContext.Post(x => EleapsedTimeDisplay.Content = elapsedTime,null);
            }
        }

        private void ShowFileManager_Click(object sender, RoutedEventArgs e)
        {
            RecordingsList.Visibility = Visibility.Visible;
            ShowFileManager.Visibility = Visibility.Hidden;
            HideFileManager.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// File copy section...
        /// </summary>
        /// 
        private void ItemUSBCheck_Checked(object sender, RoutedEventArgs e)
        {
            // Rebuilt from the check state on every change, the same way as SelectedFiles.
            ToDeleteUSB = new List<string>();
            foreach (BoolStringClass item in CurrentDeviceList.Items)
            {
                if (item.IsSelected == true)
                    ToDeleteUSB.Add(item.Path);
            }
        }

        private void ItemUSBCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            ToDeleteUSB = new List<string>();
            foreach (BoolStringClass item in CurrentDeviceList.Items)
            {
                if (item.IsSelected == true)
                    ToDeleteUSB.Add(item.Path);
            }
        }

        /// <summary>
        /// Check for removable drives and show the device selector.
        /// </summary>
        private void USBCopy_Click(object sender, RoutedEventArgs e)
        {
            // List all available devices              
            AvailableDisks = new List<USBDevice>();
            System.IO.DriveInfo[] allDrives = System.IO.DriveInfo.GetDrives();

            // Count how many available devices are there
            foreach (DriveInfo d in allDrives)
            {
                if (d.DriveType == DriveType.Removable)
                {
                    // VolumeLabel and TotalSize throw for a removable drive with no media or that
                    // is not ready. The catch leaves such drives out of the list.
                    try
                    {
                        USBDevice item = new USBDevice();
                        // The name reads "(E:\) LABEL (size)". If that is longer than 25
                        // characters, it is rebuilt with the label first and passed to SpliceText
                        // with a limit of 25.
                        item.Name = "(" + d.Name + ") " + d.VolumeLabel + " (" + Misc.Misc.FormatByteCount((UInt64)d.TotalSize) + ")";
                        if (item.Name.Length > 25)
                            item.Name = Misc.Misc.SpliceText("(" + d.VolumeLabel + ") " + d.Name + " (" + Misc.Misc.FormatByteCount((UInt64)d.TotalSize) + ")", 25);
                        item.Path = d.Name;
                        AvailableDisks.Add(item);
                    }
                    catch (Exception) { }
                }
            }

            // Update USB Explorer device list
            USBAvailableDevices.ItemsSource = AvailableDisks;
            // AvailableDisks and the ListBox share one order, so a SelectedIndex from the list
            // indexes AvailableDisks directly.
            USBSelectorHolder.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Updates USB list every established time
        /// </summary>
        private void DriveScanTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // The whole drive scan runs inside Send, so it executes on the UI thread while the
            // timer thread waits.
            uiContext.Send(x =>
            {
                AvailableDisks = new List<USBDevice>();
                System.IO.DriveInfo[] allDrives = System.IO.DriveInfo.GetDrives();

                foreach (DriveInfo d in allDrives)
                {
                    if (d.DriveType == DriveType.Removable)
                    {
                        try
                        {
                            USBDevice item = new USBDevice();
                            item.Name = "(" + d.Name + ") " + d.VolumeLabel + " (" + Misc.Misc.FormatByteCount((UInt64)d.TotalSize) + ")";
                            if (item.Name.Length > 25)
                                item.Name = Misc.Misc.SpliceText("(" + d.VolumeLabel + ") " + d.Name + " (" + Misc.Misc.FormatByteCount((UInt64)d.TotalSize) + ")", 25);
                            item.Path = d.Name;
                            AvailableDisks.Add(item);
                        }
                        catch (Exception) { }
                    }
                }

                // Update USB Explorer device list
                if (FileManagerHolder.Visibility == Visibility.Visible) // If Explorer is visible, dont update but verify there are no changes
                {
                    // While a device's files are shown, the ListBox items are left in place so the
                    // current selection is not reset. If the drive count changes, the explorer is
                    // hidden instead.
                    if (USBAvailableDevices.Items.Count != AvailableDisks.Count) // something changed, we need to update devices
                    {
                        FileManagerHolder.Visibility = Visibility.Hidden;
                    }
                }
                else // Otherwise update it anyway
                {
                    // Replacing ItemsSource here keeps the selector in step with drives that were
                    // plugged in or removed.
                    USBAvailableDevices.ItemsSource = AvailableDisks;
                }


            }, null);
        }

        private void SelectUsbDevice_Click(object sender, RoutedEventArgs e)
        {
            // make sure you have at least one file selected!!
            if(SelectedFiles.Count == 0)
            {
                MainWindow.GetMainWindowReference().Alert((string)Resources["USBDeviceError1"], 0);
                return;
            }
            if (USBAvailableDevices.SelectedIndex < 0)
            {
                MainWindow.GetMainWindowReference().Alert((string)Resources["USBDeviceError5"], 0);
                return;
            }

            // Copydialogbutton_Click cancels the copy and hides its dialog. The button is shared,
            // so the handler is attached once, and each copy gets a token of its own.
            MainWindow.GetMainWindowReference().copydialogbutton.Click -= Copydialogbutton_Click;
            MainWindow.GetMainWindowReference().copydialogbutton.Click += Copydialogbutton_Click;
            CopyCancellation = new CancellationTokenSource();

            // Avaliable disks are in the same order as we find them in the list
            Task.Factory.StartNew(() => // Perform the copying in another thread
            {
                int CurrentDevice = 0;
                // SelectedIndex belongs to a UI control, so it is read through Send from inside
                // the task.
                uiContext.Send(x =>
                {
                    CurrentDevice = USBAvailableDevices.SelectedIndex;
                    Console.WriteLine(USBAvailableDevices.SelectedIndex);
                }, null);

                // Copies the checked recordings (SelectedFiles), not the files on the device. The
                // destination is the root of the drive at that index in AvailableDisks.
                CopyMultipleFiles(SelectedFiles, AvailableDisks[CurrentDevice].Path);
            }
            );
        }

        private void Copydialogbutton_Click(object sender, RoutedEventArgs e)
        {
            CopyCancellation.Cancel();
            MainWindow.GetMainWindowReference().copybackground.Visibility = Visibility.Hidden;
            MainWindow.GetMainWindowReference().copydialog.Visibility = Visibility.Hidden;
        }

        private void CopyMultipleFiles(List<string> FilePathsToCopy, string DestinationPath)
        {
            // verifies if destination exists and if not create it
            Directory.CreateDirectory(DestinationPath);

            // counter
            int filestotal = FilePathsToCopy.Count;
            bool CopyItem = true;
            int filesfinished = 0;

            // Update visual for first time
            uiContext.Send(x =>
            {
                MainWindow.GetMainWindowReference().copydialogtext.Text = string.Format((string)Resources["USBDeviceCopyProgress"], filesfinished, filestotal);
                MainWindow.GetMainWindowReference().copydialogprogressbar.IsIndeterminate = false;
                MainWindow.GetMainWindowReference().copydialogprogressbar.Value = filesfinished;
                MainWindow.GetMainWindowReference().copydialogprogressbar.Maximum = filestotal;
                MainWindow.GetMainWindowReference().copybackground.Visibility = Visibility.Visible;
                MainWindow.GetMainWindowReference().copydialog.Visibility = Visibility.Visible;
            }, null);

            string fileswitherror = "";
            // Each file is tried exactly once, because the inner loop always sets CopyItem to
            // false after one attempt. filesfinished counts attempts, whether they succeeded or
            // failed. Cancelling stops before the next file.
            while (filesfinished < filestotal && !CopyCancellation.IsCancellationRequested)
            {
                // Try to copy file
                CopyItem = true;
                while (CopyItem)
                {
                    try
                    {
                        // File.Copy without overwrite throws if a file of the same name already
                        // exists on the drive. That case is reported like any other failure.
                        File.Copy(Path.GetFullPath(FilePathsToCopy[filesfinished]), DestinationPath + @"\" + Path.GetFileName(FilePathsToCopy[filesfinished]));
                    }
                    catch (Exception err)
                    {
                        // file could be busy...
                        fileswitherror += ", " + Path.GetFileName(FilePathsToCopy[filesfinished]);
                        uiContext.Send(x =>
                        {
                            MainWindow.GetMainWindowReference().Alert(string.Format((string)Resources["USBDeviceError3"],fileswitherror, DestinationPath), 2);
                            new ErrorManager(1,err.StackTrace,err.Message);
                        }, null);
                    }
                    CopyItem = false;
                }

                // End copying, we need to verify if everything is ok
                filesfinished++;
                // Update visual for every file copied
                uiContext.Send(x =>
                {
                    MainWindow.GetMainWindowReference().copydialogtext.Text = string.Format((string)Resources["USBDeviceCopyProgress"], filesfinished, filestotal);
                    MainWindow.GetMainWindowReference().copydialogprogressbar.Value = filesfinished;
                }, null);
            }

            // Update visual for the end
            uiContext.Send(x =>
            {
                MainWindow.GetMainWindowReference().copybackground.Visibility = Visibility.Hidden;
                MainWindow.GetMainWindowReference().copydialog.Visibility = Visibility.Hidden;
                // Refreshes the listing of the selected device so newly copied files appear. It
                // runs on the UI thread because it touches controls.
                USBAvailableDevices_SelectionChanged(null, null);
            }, null);
        }
  
        /// <summary>
        /// Show available files when selecting a device
        /// </summary>
        private void USBAvailableDevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // trick to prevent empty index error
            if (USBAvailableDevices.SelectedIndex < 0)
            {
                return;
            }

            // get a list of available files
            FilesOnUSB = new ObservableCollection<BoolStringClass>();

            try
            {
                // This first call only checks that the drive can be read, for example that it is
                // still plugged in and ready. An IOException shows an alert and leaves the current
                // list untouched.
                System.IO.Directory.GetFiles(AvailableDisks[USBAvailableDevices.SelectedIndex].Path);
            }
            catch (IOException)
            {
                MainWindow.GetMainWindowReference().Alert((string)Resources["USBDeviceError4"],1);
                return;
            }

            foreach (string filename in System.IO.Directory.GetFiles(AvailableDisks[USBAvailableDevices.SelectedIndex].Path))
            {
                string substring = System.IO.Path.GetFileName(filename);
                substring = substring.Replace("_", "-");
                // Long file names are shortened to 25 characters for display. Path still holds the
                // full name.
                if (substring.Length > 25)
                    substring = Misc.Misc.SpliceText(substring, 25);
                FilesOnUSB.Add(new BoolStringClass() { Title = substring, Path = filename, IsSelected = false });
            }

            CurrentDeviceList.ItemsSource = FilesOnUSB;
            ToDeleteUSB = new List<string>();
            CurrentUSBTitle.Content = AvailableDisks[USBAvailableDevices.SelectedIndex].Name;
            // Showing FileManagerHolder switches DriveScanTimer_Elapsed into its compare-only mode.
            FileManagerHolder.Visibility = Visibility.Visible;
        }

        private void HideFileManager_Click(object sender, RoutedEventArgs e)
        {
            HideFileManager.Visibility = Visibility.Hidden;
            RecordingsList.Visibility = Visibility.Hidden;
            ShowFileManager.Visibility = Visibility.Visible;
            FileManagerHolder.Visibility = Visibility.Hidden;
            USBSelectorHolder.Visibility = Visibility.Hidden;
        }

        public class BoolStringClass
        {
            public string Title { get; set; }
            public string Path { get; set; }
            public bool IsSelected { get; set; }
        }

        public class USBDevice
        {
            public string Path { get; set; }
            public string Name { get; set; }
        }
    }
}

/*
 * Builds the main window: it applies a UI translation chosen from the system language and records
 * whether a touch device is present. It makes sure the media folder exists, starts a timer monitor
 * and a remote control server on the configured HTTP port, and sizes itself from app settings. On
 * load it fills the congregation list, shows or hides the volume and PTZ panels from settings, and
 * deletes recordings whose file-name date is older than a configured number of months. Login
 * checks the selected entry's password, then StartSession creates that entry's recordings folder,
 * reapplies the translation for its language and initializes the stage containers. Alerts, dialogs
 * and panels open and close through the "show1" and "hide1" storyboards. A window close request is
 * canceled and a shutdown window is shown instead, while CloseApp stops the components and ends
 * the process.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace MA
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		//allow reference
		private static MainWindow MainWindowReference;
		/// <summary>
		/// When true, Window_Deactivated may hide the stage and top bar; MenuJWBt_Click sets it
		/// back to true before forcing that hide.
		/// </summary>
		public bool AllowToHideMenus = true;
		/// <summary>
		/// One settings object serves every method here; its values are strings, so flags are
		/// compared as the text "True" or "False".
		/// </summary>
		public Misc.Settings CurrentSessionSettings = new Misc.Settings();
		public Monitor.Timer TimerMonitor = new Monitor.Timer();
		/// <summary>
		/// Created once and shown on every close request in place of closing; it also receives each
		/// merged translation dictionary.
		/// </summary>
		Windows.Shutdown CloseWindow = new Windows.Shutdown();
		public RemoteControl.RemoteControl RemoteControlServer;
        
        

		public MainWindow()
		{
			this.InitializeComponent();
			// Set before anything else, so GetMainWindowReference returns this window to other
			// code even while the rest of the constructor runs.
			MainWindowReference = this;

			//Translate
			CultureInfo myCurrentCulture = Thread.CurrentThread.CurrentCulture;
			// The thread culture's two-letter code (for example "en") is mapped to a MEPS value
			// and then to a translation file. The merge must happen before the Alert below,
			// because that alert reads its text from these resources.
			UpdateTranslationOnUI(
				CurrentSessionSettings.GetTranslationFileByMeps(
					CurrentSessionSettings.GetMepsBySystem(myCurrentCulture.TwoLetterISOLanguageName))
				);

			//check tablet     
			if (Tablet.TabletDevices.Cast<TabletDevice>().Any(dev => dev.Type == TabletDeviceType.Touch))
			{
				// Stored as text; Login compares it with "True" to decide whether to open the
				// on-screen keyboard.
				CurrentSessionSettings.UpdateSetting("IsTouchscreen", "True");
			}
			else
			{
				CurrentSessionSettings.UpdateSetting("IsTouchscreen", "False");
			}
			//check media folder
			if (!Directory.Exists(CurrentSessionSettings.GetSetting("MediaLocation")))
			{
				// Type 2 selects the error alert.
				Alert((string)Resources["MediaLocationError1"], 2);
				// Falls back to the user's Personal (Documents) folder and creates the MA
				// subfolder under it, which the recordings path later builds on.
				CurrentSessionSettings.UpdateSetting("MediaLocation",
					Environment.GetFolderPath(Environment.SpecialFolder.Personal));
				Directory.CreateDirectory(CurrentSessionSettings.GetSetting("MediaLocation") + "\\MA\\");
			}

			TimerMonitor.Show();
			RemoteControlServer = new RemoteControl.RemoteControl();
			// int.Parse throws if HTTPPort is missing or not numeric, and it does so here in the
			// constructor.
			RemoteControlServer.Start(int.Parse(ConfigurationManager.AppSettings["HTTPPort"]));
			this.WindowState = WindowState.Normal;
			new Windows.Update();


			// StartY and StartX must be present and be integers, or the constructor throws.
			this.Top = int.Parse(ConfigurationManager.AppSettings["StartY"]);
			this.Left = int.Parse(ConfigurationManager.AppSettings["StartX"]);
		    
			// An empty StartWidth means the window takes the full width of the primary screen.
			if (ConfigurationManager.AppSettings["StartWidth"] != "")
			{
				this.Width = int.Parse(ConfigurationManager.AppSettings["StartWidth"]);
			}
			else
			{
				this.Width = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
			}

			if (ConfigurationManager.AppSettings["StartHeight"] != "")
			{
				this.Height = int.Parse(ConfigurationManager.AppSettings["StartHeight"]);
			}
			else
			{
				// With an empty StartHeight the window fills the rest of the screen below its top,
				// less 40: on a 1080-pixel screen with StartY 0, the height is 1080 - 0 - 40 =
				// 1040.
				this.Height = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height -
							  int.Parse(ConfigurationManager.AppSettings["StartY"]) - 40;
			}

		}	
		#region SessionFormat
		public static MainWindow GetMainWindowReference()
		{
			return MainWindowReference;
		}

		/// <summary>
		/// Loads a resource dictionary from a relative URI and merges it into the window and into
		/// the child elements that hold their own resources. It runs once in the constructor and
		/// again in StartSession, each time adding another dictionary; in WPF the last merged
		/// dictionary wins on lookup, so the session language overrides the system one.
		/// </summary>
		private void UpdateTranslationOnUI(string FileURL)
		{
			var file = new ResourceDictionary();
			file.Source = new Uri(FileURL, UriKind.Relative);
			this.Resources.MergedDictionaries.Add(file);
			this.SettingsMenuPanel.Resources.MergedDictionaries.Add(file);
		    // Headers are copied as strings, so they show whichever dictionary was merged last
		    // when this ran, and the grid needs at least five columns.
		    this.SettingsMenuPanel.congregationgrid.Columns[0].Header = (string) this.Resources["AccountsTableHeader1"];
		    this.SettingsMenuPanel.congregationgrid.Columns[1].Header = (string)this.Resources["AccountsTableHeader2"];
		    this.SettingsMenuPanel.congregationgrid.Columns[2].Header = (string)this.Resources["AccountsTableHeader3"];
		    this.SettingsMenuPanel.congregationgrid.Columns[3].Header = (string)this.Resources["AccountsTableHeader4"];
		    this.SettingsMenuPanel.congregationgrid.Columns[4].Header = (string)this.Resources["AccountsTableHeader5"];
            CloseWindow.Resources.MergedDictionaries.Add(file);
			StageA.RecordingsContainer.Resources.MergedDictionaries.Add(file);
			StageA.VolumeContainer.Resources.MergedDictionaries.Add(file);
			StageA.TimerContainer.Resources.MergedDictionaries.Add(file);
			StageA.PTZContainer.Resources.MergedDictionaries.Add(file);
		}


		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// GetCongregationNames is called three times here; each count check uses a fresh
			// result.
			CongregationList.ItemsSource = CurrentSessionSettings.GetCongregationNames();
			//jump login
			if (CurrentSessionSettings.GetCongregationNames().Count == 1)
			{
				// With exactly one entry it is preselected, so Login can proceed without a manual
				// choice.
				CongregationList.SelectedIndex = 0;
			}
			//open admin temp panel
			if (CurrentSessionSettings.GetCongregationNames().Count == 0)
			{
				// With no entries the settings panel opens directly, without the admin password
				// dialog.
				SettingsBackground.Visibility = Visibility.Visible;
				SettingsMenuContainer.Visibility = Visibility.Visible;
			}
			//check audio connection + vol menus
			if (CurrentSessionSettings.GetSetting("VolControl") == "True")
			{
				// Only the exact text "True" enables the volume connection; any other value hides
				// the volume panel and the four channel outputs.
				StageA.VolumeContainer.StartConnection();
			}
			else
			{
				this.StageA.VolumeContainer.Visibility = Visibility.Hidden;
				this.StageA.ChOut01.Visibility = Visibility.Hidden;
				this.StageA.ChOut02.Visibility = Visibility.Hidden;
				this.StageA.ChOut03.Visibility = Visibility.Hidden;
				this.StageA.ChOut04.Visibility = Visibility.Hidden;
			}
			//Enable ptz buton
			if (CurrentSessionSettings.GetSetting("EnablePtzControl") == "True")
			{
				this.StageA.PTZContainer.Visibility = Visibility.Visible;
			}
			else
			{
				this.StageA.PTZContainer.Visibility = Visibility.Hidden;
			}

			//Delete old files
			if (CurrentSessionSettings.GetSetting("AutoDeleteRecordings") == "True")
			{
				// MonthsToDelete must parse as an integer, or loading throws.
				var monthsToKeep = Int32.Parse(CurrentSessionSettings.GetSetting("MonthsToDelete"));
				// Creating the folder first keeps GetFiles from failing on a first run when no
				// recordings exist yet.
				Directory.CreateDirectory(CurrentSessionSettings.GetSetting("MediaLocation") + "\\MA\\Recordings\\");
				// AllDirectories includes the per-congregation subfolders that StartSession
				// creates.
				string[] recordings = Directory.GetFiles(CurrentSessionSettings.GetSetting("MediaLocation") + "\\MA\\Recordings\\", "*.*", SearchOption.AllDirectories);
				// With monthsToKeep 3 the cutoff is three months before now; any file whose name
				// date falls before it is deleted.
				var deleteBefore = DateTime.Now.AddMonths(-monthsToKeep);

				foreach (var file in recordings)
				{
					var fi = new FileInfo(file);
					// Only the first "dd-dd-dddd" pattern in the file name counts; files without
					// one are kept.
					Regex rx = new Regex(@"\d{2}-\d{2}-\d{4}");
					Match match = rx.Match(fi.Name);
					if (match.Success)
					{
						// Convert.ToDateTime follows the current culture, so whether the first
						// pair is read as day or month depends on the system settings, and an
						// impossible value throws here.
						if (DateTime.Compare(Convert.ToDateTime(match.ToString()), deleteBefore) < 0)
						{
							File.Delete(file);
						}
					}
				}
			}

			//Close audio and ptz menu
			if ((StageA.VolumeContainer.Visibility != Visibility.Visible)
				&& (StageA.PTZContainer.Visibility != Visibility.Visible)
			   )
			{
				// When neither panel is visible, the stage chrome and menu buttons are hidden and
				// the timer and recordings widgets are moved to fixed left and right margins.
				this.StageBackground.Visibility = Visibility.Hidden;
				this.StageA.Ruller1.Visibility = Visibility.Hidden;
				this.StageA.Ruller2.Visibility = Visibility.Hidden;
				this.MenuVolumeBt.Visibility = Visibility.Hidden;
				this.MenuJWBt.Visibility = Visibility.Hidden;
				var timerMargin = this.StageA.TimerViewbox.Margin;
				// WidgetTopMargin1 and WidgetTopMargin2 must parse as doubles.
				timerMargin.Top = double.Parse(ConfigurationManager.AppSettings["WidgetTopMargin1"]);
				timerMargin.Left = 300;
				timerMargin.Right = 1040;
				this.StageA.TimerViewbox.Margin = timerMargin;

				var recordingsMargin = this.StageA.RecordingsViewbox.Margin;
				recordingsMargin.Top = double.Parse(ConfigurationManager.AppSettings["WidgetTopMargin2"]);
				recordingsMargin.Left = 850;
				recordingsMargin.Right = 405;
				this.StageA.RecordingsViewbox.Margin = recordingsMargin;

				this.stageviewbox.VerticalAlignment = VerticalAlignment.Top;
			}
		}
		#endregion
		#region LoginProcess
		/// <summary>
		/// Runs on each login attempt. For a protected entry the first call opens the password box;
		/// a later call with the right password starts the session. Entries without a password
		/// start at once.
		/// </summary>
		public void Login(object sender, RoutedEventArgs e)
		{
			try
			{
				if (CurrentSessionSettings.GetCongregations()[CongregationList.SelectedIndex].Password.Length > 0)
				{
					// The show animation runs only while the box is hidden, so repeated attempts
					// don't restart it.
					if (CongregationPasswordInput.Visibility == Visibility.Hidden)
					{
						//Init keyboard input visual
						(this.FindResource("show1") as Storyboard).Begin(CongregationPasswordInput);
						(this.FindResource("show1") as Storyboard).Begin(CongregationPasswordInputBackground);
					}

					if (CurrentSessionSettings.GetSetting("IsTouchscreen") == "True" && (CongregationPasswordInput.Visibility == Visibility.Hidden))
					{
						//open windows keyboard
						Misc.VirtualKeyboardManager.OpenKeyboard();
					    (this.FindResource("moveuptextbox") as Storyboard).Begin(CongregationPasswordInput);
					    (this.FindResource("moveupback") as Storyboard).Begin(CongregationPasswordInputBackground);
					}

	                //focus on input             
	                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(delegate ()
					{
	                    // Focus is deferred to ContextIdle priority so that it is applied after
	                    // the pending layout and animation work.
	                    CongregationPasswordInput.Focus();
					}));

					// Plain string equality; because the stored password is non-empty in this
					// branch, an empty input never matches.
					if (CongregationPasswordInput.Password == CurrentSessionSettings.GetCongregations()[CongregationList.SelectedIndex].Password)
	                {                
						//Complete keyboard visual input
						(this.FindResource("hide1") as Storyboard).Begin(CongregationPasswordInput);
						(this.FindResource("hide1") as Storyboard).Begin(CongregationPasswordInputBackground);
						// Cleared so the next login starts with an empty box.
						CongregationPasswordInput.Password = "";

	                    if (CurrentSessionSettings.GetSetting("IsTouchscreen") == "True" && (CongregationPasswordInput.Visibility == Visibility.Visible))
	                    {
	                        Misc.VirtualKeyboardManager.CloseKeyboard();
							
	                        (this.FindResource("movedowntextbox") as Storyboard).Begin(CongregationPasswordInput);
	                        (this.FindResource("movedownback") as Storyboard).Begin(CongregationPasswordInputBackground);
	                    }
	 
	                    StartSession();
					}
				}
				else
				{
					// For an entry without a password, any box still open from an earlier
					// selection is closed along with the touch keyboard.
					if (CurrentSessionSettings.GetSetting("IsTouchscreen") == "True" && (CongregationPasswordInput.Visibility == Visibility.Visible))
					{
						(this.FindResource("hide1") as Storyboard).Begin(CongregationPasswordInput);
						(this.FindResource("hide1") as Storyboard).Begin(CongregationPasswordInputBackground);

						Misc.VirtualKeyboardManager.CloseKeyboard();
						(this.FindResource("movedowntextbox") as Storyboard).Begin(CongregationPasswordInput);
						(this.FindResource("movedownback") as Storyboard).Begin(CongregationPasswordInputBackground);
					}

					// An ArgumentOutOfRangeException raised while indexing the congregation list
					// is caught below, and the attempt then ends without a session.
					StartSession();
				}
			}
			catch (ArgumentOutOfRangeException)
			{
			}
		}

		/// <summary>
		/// The recordings folder, for example MediaLocation\MA\Recordings\&lt;Name&gt;, and the
		/// static MEPS language are set before the containers are initialized, so both are in place
		/// when InitSettings runs.
		/// </summary>
		private void StartSession()
		{
			//init vault
			Directory.CreateDirectory(CurrentSessionSettings.GetSetting("MediaLocation") + "\\MA\\Recordings\\" +
									  CurrentSessionSettings.GetCongregations()[CongregationList.SelectedIndex].Name.ToString());

			//init configuration for session export formmat
			Misc.Settings.CurrentCongregationMEPSLanguage = CurrentSessionSettings.GetLanguageMEPSbyName(
			   CurrentSessionSettings.GetCongregations()[CongregationList.SelectedIndex].Language.ToString());

			//check translation availability
			UpdateTranslationOnUI(
				CurrentSessionSettings.GetTranslationFileByMeps(CurrentSessionSettings.GetLanguageMEPSbyName(CurrentSessionSettings.GetCongregations()[CongregationList.SelectedIndex].Language.ToString()))
				);

			//init vault {viewmodel updater}
			this.StageA.RecordingsContainer.InitSettings();
			//load session monitor data
			this.StageA.TimerContainer.InitSettings();

			//close login panel
			(this.FindResource("hide1") as Storyboard).Begin(this.loginpanel);
			(this.FindResource("hide1") as Storyboard).Begin(this.loginpanelbackground);
		}

		#endregion

		#region SessionClose
		public void CloseApp()
		{
			// Each shutdown step has its own try block, so a failure in one still lets the others
			// run.
			try
			{
				this.StageA.RecordingsContainer.Close();
			}
			catch (Exception ex)
			{

			}

			try
			{
				this.StageA.PTZContainer.StopPTZ();
			}
			catch (Exception ex)
			{

			}

			try
			{
				this.StageA.VolumeContainer.CloseConnection();
			}
			catch (Exception ex)
			{
			}
			// Ends the process with exit code 0 directly, so the canceling Window_Closing handler
			// does not block it.
			Environment.Exit(0);
			Process.GetCurrentProcess().Close();
		}

		#endregion

		#region ActionNotifications

		/// <summary>
		/// Type 0 is info, 1 warning and 2 error; any other value falls back to info.
		/// </summary>
		public void Alert(string text, int type)
		{
			switch (type)
			{
				case 0:
					this.infoalerttext.Text = text;
					(this.FindResource("show1") as Storyboard).Begin(this.infobackground);
					(this.FindResource("show1") as Storyboard).Begin(this.infoalert);
					break;
				case 1:
					this.warningalerttext.Text = text;
					(this.FindResource("show1") as Storyboard).Begin(this.warningbackground);
					(this.FindResource("show1") as Storyboard).Begin(this.warningalert);
					break;
				case 2:
					this.erroralerttext.Text = text;
					(this.FindResource("show1") as Storyboard).Begin(this.errorbackground);
					(this.FindResource("show1") as Storyboard).Begin(this.erroralert);
					break;
				default:
                    this.infoalerttext.Text = text;
					(this.FindResource("show1") as Storyboard).Begin(this.infobackground);
					(this.FindResource("show1") as Storyboard).Begin(this.infoalert);
                    break;
			}
		}

		/// <summary>
		/// Each kind is checked on its own, so several visible alerts close together.
		/// </summary>
		public void AlertClose(object sender, RoutedEventArgs e)
		{
			if (this.warningalert.Visibility == Visibility.Visible)
			{
				(this.FindResource("hide1") as Storyboard).Begin(this.warningbackground);
				(this.FindResource("hide1") as Storyboard).Begin(this.warningalert);
			}
			if (this.erroralert.Visibility == Visibility.Visible)
			{
				(this.FindResource("hide1") as Storyboard).Begin(this.errorbackground);
				(this.FindResource("hide1") as Storyboard).Begin(this.erroralert);
			}
			if (this.infoalert.Visibility == Visibility.Visible)
			{
				(this.FindResource("hide1") as Storyboard).Begin(this.infobackground);
				(this.FindResource("hide1") as Storyboard).Begin(this.infoalert);
			}
		}

        private void NoGeneralDialog_Click(object sender, RoutedEventArgs e)
        {
            (this.FindResource("hide1") as Storyboard).Begin(this.generalalert);
            (this.FindResource("hide1") as Storyboard).Begin(this.generalbackground);
        }
        #endregion

        private void Window_Closing(object sender, CancelEventArgs e)
		{
			// Canceling keeps this window open; the Shutdown window is shown instead.
			e.Cancel = true;
			CloseWindow.Show();
		}	
		
		private void Window_Activated(object sender, EventArgs e)
		{
		}
		
		private void Window_Deactivated(object sender, EventArgs e)
		{
			//reset onminimize
			if (ConfigurationManager.AppSettings["CanMinimize"] != "False")
			{
				if (StageA.VolumeContainer.Visibility == Visibility.Visible
					|| StageA.PTZContainer.Visibility == Visibility.Visible)
				{
					// The stage is hidden only while a volume or PTZ panel is visible and hiding
					// is allowed; the volume button is re-enabled so the stage can be reopened.
					if (AllowToHideMenus)
					{
						this.StageA.Visibility = Visibility.Hidden;
						TopBar.Visibility = Visibility.Hidden;
						TopBarLine.Visibility = Visibility.Hidden;
						StageBackground.Visibility = Visibility.Hidden;
						MenuVolumeBt.IsEnabled = true;
					}
				}
			}
		}

		private void AdminPasswordInput_TextInput(object sender, EventArgs e)
		{
			// Checked on every text input, so settings open as soon as the typed text equals the
			// password, with no submit step.
			if (AdminPasswordInput.Password == CurrentSessionSettings.GetSetting("SettingsPassword"))
			{
				AdminPasswordInput.Password = "";
				(this.FindResource("show1") as Storyboard).Begin(this.SettingsBackground);
				(this.FindResource("show1") as Storyboard).Begin(this.SettingsMenuContainer);
				(this.FindResource("hide1") as Storyboard).Begin(this.AdminPasswordBackground);
				(this.FindResource("hide1") as Storyboard).Begin(this.AdminPassword);
			}
		}

		private void AdminPasswordCancel_Click(object sender, RoutedEventArgs e)
		{
			AdminPasswordInput.Password = "";
			(this.FindResource("hide1") as Storyboard).Begin(this.AdminPasswordBackground);
			(this.FindResource("hide1") as Storyboard).Begin(this.AdminPassword);
		}

		private void OpenSettings()
		{
			// An empty settings password skips the admin dialog.
			if (CurrentSessionSettings.GetSetting("SettingsPassword") != "")
			{
				(this.FindResource("show1") as Storyboard).Begin(this.AdminPasswordBackground);
				(this.FindResource("show1") as Storyboard).Begin(this.AdminPassword);
			}
			else
			{
				(this.FindResource("show1") as Storyboard).Begin(this.SettingsBackground);
				(this.FindResource("show1") as Storyboard).Begin(this.SettingsMenuContainer);
			}
		}

		private void SettingsButton_Click(object sender, RoutedEventArgs e)
		{
			OpenSettings();
		}

		private void MenuVolumeBt_Click(object sender, RoutedEventArgs e)
		{

			// Brings back the stage hidden by Window_Deactivated; the button stays disabled until
			// the next deactivation re-enables it.
			if (StageA.VolumeContainer.Visibility == Visibility.Visible
				|| StageA.PTZContainer.Visibility == Visibility.Visible)
			{
				// The title comes from the NavVolumeButton resource of the most recently merged
				// translation.
				this.TopBarTitle.Content = (string)this.Resources["NavVolumeButton"];
				this.TopBar.Visibility = Visibility.Visible;
				this.TopBarLine.Visibility = Visibility.Visible;
				this.StageBackground.Visibility = Visibility.Visible;

				this.StageA.Ruller1.Visibility = Visibility.Visible;
				this.StageA.Ruller2.Visibility = Visibility.Visible;
			}
			else
			{
				this.StageA.Ruller1.Visibility = Visibility.Hidden;
				this.StageA.Ruller2.Visibility = Visibility.Hidden;
				this.MenuJWBt.Visibility = Visibility.Hidden;
				this.MenuVolumeBt.Visibility = Visibility.Hidden;
			}
			this.MenuVolumeBt.IsEnabled = false;
			this.StageA.Visibility = Visibility.Visible;
			this.MenuJWBt.Visibility = Visibility.Visible;
		}

		private void MenuJWBt_Click(object sender, RoutedEventArgs e)
		{
			AllowToHideMenus = true;
			// Reuses the deactivation logic to collapse the stage; that handler does not read its
			// arguments, so null is passed.
			Window_Deactivated(null, null);
			MenuJWBt.Visibility = Visibility.Hidden;
		}


		private void NoShutDownDialog_Click(object sender, RoutedEventArgs e)
		{
			(this.FindResource("hide1") as Storyboard).Begin(this.ShutDownDialog);
			(this.FindResource("hide1") as Storyboard).Begin(this.ShutDownDialogBackground);
		}

		private void YesShutDownDialog_Click(object sender, RoutedEventArgs e)
		{
			(this.FindResource("hide1") as Storyboard).Begin(this.ShutDownDialog);
			(this.FindResource("hide1") as Storyboard).Begin(this.ShutDownDialogBackground);
			// Schedules a Windows shutdown eight seconds out with no console window; it has to
			// start before CloseApp, because CloseApp ends the process.
			Process.Start(new ProcessStartInfo("shutdown", "/s /t 8") { CreateNoWindow = true, UseShellExecute = false });
			CloseApp();
		}

		/// <summary>
		/// Only opens the confirmation dialog; the Yes and No handlers act on it.
		/// </summary>
		private void ShutDownButton_Click(object sender, RoutedEventArgs e)
		{
			(this.FindResource("show1") as Storyboard).Begin(this.ShutDownDialog);
			(this.FindResource("show1") as Storyboard).Begin(this.ShutDownDialogBackground);
		}

        /// <summary>
        /// The context menu opens settings as the settings button does, behind the admin password.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
			OpenSettings();
		}


   
	}
}

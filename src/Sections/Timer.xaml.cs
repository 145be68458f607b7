/*
 * Counts down from a chosen number of minutes and shows the remaining time in two labels on this
 * control and in a monitor label on the main window. InitSettings builds the preset list: two
 * fixed presets on weekends, and on other days presets parsed from a downloaded daily page, with a
 * built-in list if the download fails. Choosing a preset, the increment and decrement buttons, or
 * ChangeTimeAPI set TimerElapsedSeconds and TimerTotalSeconds. Start runs a one-second timer whose
 * handler decrements the count and passes the label updates to the UI thread through the context
 * captured in UserControl_Loaded, so Loaded must run before Start. The up and down buttons step
 * through the presets and show a name preview, which a two-second DispatcherTimer then hides.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Timers;
using System.Threading;

namespace MA.Sections
{
    /// <summary>
    /// Lógica de interacción para Timer.xaml
    /// </summary>
    public partial class Timer : UserControl
    {
        // Control vars
        private SynchronizationContext uiContext;
        /// <summary>
        /// Raises Elapsed on a worker thread rather than the UI thread, which is why
        /// MainTimer_Elapsed routes its label changes through uiContext.
        /// </summary>
        public System.Timers.Timer MainTimer = new System.Timers.Timer();
        /// <summary>
        /// TimerElapsedSeconds is the remaining time and goes negative once time runs out.
        /// TimerTotalSeconds holds the starting length and is read only for the ten-percent warning
        /// colour.
        /// </summary>
        public long TimerElapsedSeconds, TimerTotalSeconds;
        /// <summary>
        /// Replaced by InitSettings and bound as the list's ItemsSource there.
        /// </summary>
        public List<TimePresets> presets = new List<TimePresets>();
        //DispatcherTimer
        private System.Windows.Threading.DispatcherTimer dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// Constructor
        /// </summary>
        public Timer()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Control Load Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Captured here because Loaded runs on the UI thread. MainTimer_Elapsed calls Send on
            // it, so it stays null until this handler has run.
            uiContext = SynchronizationContext.Current;
            // 1000 ms matches the one-second decrement made on each Elapsed.
            MainTimer.Interval = 1000;
            MainTimer.Elapsed += MainTimer_Elapsed;
        }

        /// <summary>
        /// Rebuilds and binds the presets and wires the Tick handler of the preview timer, so it
        /// must run before the up and down preset buttons are used.
        /// </summary>
        public void InitSettings()
        {
            #region Crear select de presets
            presets = new List<TimePresets>();
            // Weekend days get only the two fixed presets and skip the download. The single |
            // evaluates both comparisons but gives the same result as ||.
            if (DateTime.Today.DayOfWeek == DayOfWeek.Saturday | DateTime.Today.DayOfWeek == DayOfWeek.Sunday)
            {
                presets.Add(new TimePresets() { Minutes = "30", Name = Resources["WeekendMeetP1"] as string});
                presets.Add(new TimePresets() { Minutes = "60", Name = Resources["WeekendMeetP2"] as string });
            }
            else
            {
                // If the download fails, doc stays empty. The parse loop below then adds nothing,
                // and only the fallback list is used.
                HtmlAgilityPack.HtmlDocument doc = new HtmlAgilityPack.HtmlDocument();
                string source;
                try
                {
                    using (var client = new System.Net.WebClient())
                    {
                        client.Encoding = System.Text.Encoding.UTF8;
                        // The path ends in today's local date written as year/month/day with no
                        // zero padding. The UTF-8 setting makes non-ASCII item names decode
                        // correctly.
                        source = client.DownloadString("https://wol.jw.org/jw-tpo/wol/dt/r296/lp-tpo/" + DateTime.Now.ToString("yyyy/M/d"));
                        doc.LoadHtml(source);
                    }
                }
                catch (Exception)
                {
                    // Any exception from the download or LoadHtml lands here and gives fifteen
                    // built-in presets, listed in display order, with names taken from resources.
                    presets.Add(new TimePresets() { Minutes = "3", Name = Resources["WeekMeetP1"] as string });
                    presets.Add(new TimePresets() { Minutes = "10", Name = Resources["WeekMeetP2"] as string });
                    presets.Add(new TimePresets() { Minutes = "8", Name = Resources["WeekMeetP3"] as string });
                    presets.Add(new TimePresets() { Minutes = "4", Name = Resources["WeekMeetP4"] as string });
                    presets.Add(new TimePresets() { Minutes = "2", Name = Resources["WeekMeetP5"] as string });
                    presets.Add(new TimePresets() { Minutes = "4", Name = Resources["WeekMeetP6"] as string });
                    presets.Add(new TimePresets() { Minutes = "6", Name = Resources["WeekMeetP7"] as string });
                    presets.Add(new TimePresets() { Minutes = "15", Name = Resources["WeekMeetP8"] as string });
                    presets.Add(new TimePresets() { Minutes = "5", Name = Resources["WeekMeetP9"] as string });
                    presets.Add(new TimePresets() { Minutes = "7", Name = Resources["WeekMeetP10"] as string });
                    presets.Add(new TimePresets() { Minutes = "8", Name = Resources["WeekMeetP11"] as string });
                    presets.Add(new TimePresets() { Minutes = "10", Name = Resources["WeekMeetP12"] as string });
                    presets.Add(new TimePresets() { Minutes = "15", Name = Resources["WeekMeetP13"] as string });
                    presets.Add(new TimePresets() { Minutes = "30", Name = Resources["WeekMeetP14"] as string });
                    presets.Add(new TimePresets() { Minutes = "3", Name = Resources["WeekMeetP15"] as string });
                }
                // Each li with a name before "min." becomes a preset. For "Talk (10 min.)" the
                // character three before "min." is "1", not "(", so Minutes is "10" and Name is
                // "Talk ". For "Talk (5 min.)" that character is "(", so Minutes is "5" and Name
                // is "Talk".
                foreach (HtmlAgilityPack.HtmlNode link in doc.DocumentNode.Descendants("li"))
                {
                    // Only the first "min." in each item's text is used. The minimum of four keeps
                    // the offsets -2, -3 and -4 used below within the string.
                    if (link.InnerText.IndexOf("min.") >= 4)
                    {
                        TimePresets Preset = new TimePresets();
                        if (link.InnerText.Substring(link.InnerText.IndexOf("min.") - 3, 1) == "(")
                        {
                            Preset.Minutes = link.InnerText.Substring(link.InnerText.IndexOf("min.") - 2, 1);
                        }
                        else
                        {
                            // Joins the characters three and two before "min.", so at most two
                            // digits of minutes are read.
                            Preset.Minutes = link.InnerText.Substring(link.InnerText.IndexOf("min.") - 3, 1) + link.InnerText.Substring(link.InnerText.IndexOf("min.") - 2, 1);
                        }
                        // Name is cut four characters before "min.", so items with fewer than four
                        // characters before it are left out above.
                        Preset.Name = link.InnerText.Substring(0, link.InnerText.IndexOf("min.") - 4);
                        presets.Add(Preset);
                    }
                }
            }

            // Setting index 0 changes the selection, which lets the SelectionChanged handler load
            // the first preset's length into the counters and labels.
            TimePresetsList.ItemsSource = presets;
            TimePresetsList.SelectedIndex = 0;

            dispatcherTimer.Tick += dispatcherTimer_Tick;
            // The preview stays up for two seconds after the last up or down press, because those
            // handlers restart this timer on every press.
            dispatcherTimer.Interval = new TimeSpan(0, 0, 2);
            #endregion
        }
        /// <summary>
        /// Plays hide1 on the preview and stops itself, so the storyboard runs once for each burst
        /// of preset presses.
        /// </summary>
        private void dispatcherTimer_Tick(Object sender, EventArgs e)
        {
            (this.FindResource("hide1") as Storyboard).Begin(TimerPresetPreview);
            dispatcherTimer.Stop();
        }
        /// <summary>
        /// Timer interval event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The decrement happens before formatting, so the first tick after Start already shows
            // one second less. The count keeps going below zero to measure overtime.
            TimerElapsedSeconds--;
            TimeSpan t = TimeSpan.FromSeconds(TimerElapsedSeconds);
            // Past zero the TimeSpan parts go negative. For -5 s this gives "00:-05", and the "-"
            // test below detects overtime. Whole hours count as minutes, so 61 minutes show as 61.
            string ElapsedTime = string.Format("{0:00}:{1:00}", (int)t.TotalMinutes, t.Seconds);
            // Send waits for the UI thread to finish this delegate before the timer thread
            // continues, so label updates are applied in tick order.
            this.uiContext.Send(x =>
            {
                //Check time remain
                if (ElapsedTime.Contains("-"))
                {
                    // Overtime turns all three labels red.
                    AssigmentTimerLabel.Foreground = System.Windows.Media.Brushes.Red;
                    AssigmentTimerLabel2.Foreground = System.Windows.Media.Brushes.Red;
                    MainWindow.GetMainWindowReference().TimerMonitor.part.Foreground = System.Windows.Media.Brushes.Red;
                }
                else if (TimerElapsedSeconds < (TimerTotalSeconds * 0.1))
                {
                    // Yellow appears once the remaining time drops below a tenth of the total. For
                    // a 600 s total the threshold is 60.0, so 60 s stays black and 59 s turns
                    // yellow.
                    AssigmentTimerLabel.Foreground = System.Windows.Media.Brushes.Yellow;
                    AssigmentTimerLabel2.Foreground = System.Windows.Media.Brushes.Yellow;
                    MainWindow.GetMainWindowReference().TimerMonitor.part.Foreground = System.Windows.Media.Brushes.Yellow;
                }
                else
                {
                    AssigmentTimerLabel.Foreground = System.Windows.Media.Brushes.Black;
                    AssigmentTimerLabel2.Foreground = System.Windows.Media.Brushes.Black;
                    MainWindow.GetMainWindowReference().TimerMonitor.part.Foreground = System.Windows.Media.Brushes.White;
                }
                // The minus sign is removed before display, so overtime appears as time counting
                // up in red. For -65 s, "-01:-05" becomes "01:05".
                ElapsedTime = ElapsedTime.Replace("-", "");
                AssigmentTimerLabel.Content = ElapsedTime;
                AssigmentTimerLabel2.Content = ElapsedTime;
                //Send to API
                MainWindow.GetMainWindowReference().TimerMonitor.part.Content = ElapsedTime;
            }, null);
        }
        /// <summary>
        /// Selection Changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TimePresetsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selector = sender as Selector;
            // Scrolling keeps the newly selected preset visible when the up and down buttons
            // change the selection.
            if (selector is ListBox)
            {
                (selector as ListBox).ScrollIntoView(selector.SelectedItem);
            }
            TimePresets item = TimePresetsList.SelectedItem as TimePresets;
            // If Minutes fails int.Parse, both counters keep their previous values and the labels
            // below show that earlier time.
            try
            {
                TimerElapsedSeconds = (int.Parse(item.Minutes) * 60);
                TimerTotalSeconds = (int.Parse(item.Minutes) * 60);
            }
            catch (Exception)
            {
            }
            //Update Label
            TimeSpan t = TimeSpan.FromSeconds(TimerElapsedSeconds);
            // Uses t.Minutes, the part within the hour, unlike the other handlers, which use
            // TotalMinutes. For 3600 s this reads "00:00", so the next check writes "60:00"
            // instead.
            string ElapsedTime = string.Format("{0:00}:{1:00}", t.Minutes, t.Seconds);
            if(item.Minutes == "60")
            {
                ElapsedTime = "60:00";
            }
            AssigmentTimerLabel.Content = ElapsedTime;
            AssigmentTimerLabel2.Content = ElapsedTime;
            //Send to API
            MainWindow.GetMainWindowReference().TimerMonitor.part.Content = ElapsedTime;
            // A newly chosen length starts a fresh countdown, so any yellow or red from an earlier
            // run is cleared. The monitor label uses white here, unlike the black of the local
            // labels.
            AssigmentTimerLabel.Foreground = System.Windows.Media.Brushes.Black;
            AssigmentTimerLabel2.Foreground = System.Windows.Media.Brushes.Black;
            MainWindow.GetMainWindowReference().TimerMonitor.part.Foreground = System.Windows.Media.Brushes.White;
        }
        /// <summary>
        /// Sets the length from an outside minutes string, but only when the increment button is
        /// enabled. Start disables that button and Stop enables it again, so a running countdown is
        /// never changed. A string that is not a number throws from int.Parse.
        /// </summary>
        public void ChangeTimeAPI(string minutes)
        {
            if (AssigmentTimerIncrementButton.IsEnabled)
            {
                TimerElapsedSeconds = int.Parse(minutes) * 60;
                TimerTotalSeconds = int.Parse(minutes) * 60;
                //Update Label
                TimeSpan t = TimeSpan.FromSeconds(TimerElapsedSeconds);
                // TotalMinutes keeps lengths over an hour readable: 90 gives "90:00".
                string ElapsedTime = string.Format("{0:00}:{1:00}", (int)t.TotalMinutes, t.Seconds);
                AssigmentTimerLabel.Content = ElapsedTime;
                AssigmentTimerLabel2.Content = ElapsedTime;
                //Send to API
                MainWindow.GetMainWindowReference().TimerMonitor.part.Content = ElapsedTime;
                AssigmentTimerLabel.Foreground = System.Windows.Media.Brushes.Black;
                AssigmentTimerLabel2.Foreground = System.Windows.Media.Brushes.Black;
                MainWindow.GetMainWindowReference().TimerMonitor.part.Foreground = System.Windows.Media.Brushes.White;
            }
        }
        /// <summary>
        /// Start Button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void AssigmentTimerStartButton_Click(object sender, RoutedEventArgs e)
        {
            // Start does not reset the counters, so Stop followed by Start resumes from the
            // remaining time, including overtime.
            MainTimer.Start();
            // These controls stay disabled while the timer runs. ChangeTimeAPI reads the increment
            // button's state as its "not running" test.
            TimePresetsList.IsEnabled = false;
            TimePresetsDown.IsEnabled = false;
            TimePresetsDown2.IsEnabled = false;
            TimePresetsUp.IsEnabled = false;
            TimePresetsUp2.IsEnabled = false;
            AssigmentTimerIncrementButton.IsEnabled = false;
            AssigmentTimerDecrementButton.IsEnabled = false;
            AssigmentTimerStartButton.Visibility = Visibility.Hidden;
            AssigmentTimerStartButton2.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Pause/Stop Button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void AssigmentTimerStopButton_Click(object sender, RoutedEventArgs e)
        {
            // Pauses without touching the counters and enables the controls that Start disabled.
            MainTimer.Stop();
            TimePresetsList.IsEnabled = true;
            TimePresetsDown.IsEnabled = true;
            TimePresetsUp2.IsEnabled = true;
            TimePresetsUp.IsEnabled = true;
            TimePresetsDown2.IsEnabled = true;
            AssigmentTimerIncrementButton.IsEnabled = true;
            AssigmentTimerDecrementButton.IsEnabled = true;
            AssigmentTimerStartButton.Visibility = Visibility.Visible;
            AssigmentTimerStartButton2.Visibility = Visibility.Visible;
        }
        private void AssigmentTimerIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            // Reads the label text back as "MM:SS": characters 0–1 give the minutes and 3–4 the
            // seconds. For "05:30" that is 5 and 30, giving 5*60+60+30 = 390 s.
            int minutes = int.Parse(AssigmentTimerLabel.Content.ToString()[0].ToString() + AssigmentTimerLabel.Content.ToString()[1].ToString());
            int seconds = int.Parse(AssigmentTimerLabel.Content.ToString()[3].ToString() + AssigmentTimerLabel.Content.ToString()[4].ToString());
            TimerElapsedSeconds = (minutes * 60) + 60 + seconds;
            // Both counters are set, so the ten-percent warning threshold follows the new length.
            TimerTotalSeconds = (minutes * 60) + 60 + seconds;
            //Update Label
            TimeSpan t = TimeSpan.FromSeconds(TimerTotalSeconds);
            string ElapsedTime = string.Format("{0:00}:{1:00}", (int)t.TotalMinutes, t.Seconds);
            AssigmentTimerLabel.Content = ElapsedTime;
            AssigmentTimerLabel2.Content = ElapsedTime;
            //Send to API
            MainWindow.GetMainWindowReference().TimerMonitor.part.Content = ElapsedTime;
            AssigmentTimerLabel.Foreground = System.Windows.Media.Brushes.Black;
            AssigmentTimerLabel2.Foreground = System.Windows.Media.Brushes.Black;
            MainWindow.GetMainWindowReference().TimerMonitor.part.Foreground = System.Windows.Media.Brushes.White;
        }

        private void AssigmentTimerDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            int minutes = int.Parse(AssigmentTimerLabel.Content.ToString()[0].ToString() + AssigmentTimerLabel.Content.ToString()[1].ToString());
            int seconds = int.Parse(AssigmentTimerLabel.Content.ToString()[3].ToString() + AssigmentTimerLabel.Content.ToString()[4].ToString());
            // Under one minute nothing is subtracted, so this button never takes the time below
            // zero. "01:20" becomes 20 s, while "00:40" stays as it is.
            if (minutes != 0)
            {
                TimerElapsedSeconds = (minutes * 60) - 60 + seconds;
                TimerTotalSeconds = (minutes * 60) - 60 + seconds;
            }            
            //Update Label
            TimeSpan t = TimeSpan.FromSeconds(TimerElapsedSeconds);
            string ElapsedTime = string.Format("{0:00}:{1:00}", (int)t.TotalMinutes, t.Seconds);
            AssigmentTimerLabel.Content = ElapsedTime;
            AssigmentTimerLabel2.Content = ElapsedTime;
            //Send to API
            MainWindow.GetMainWindowReference().TimerMonitor.part.Content = ElapsedTime;
            AssigmentTimerLabel.Foreground = System.Windows.Media.Brushes.Black;
            AssigmentTimerLabel2.Foreground = System.Windows.Media.Brushes.Black;
            MainWindow.GetMainWindowReference().TimerMonitor.part.Foreground = System.Windows.Media.Brushes.White;
        }

        public void TimePresetsUp_Click(object sender, RoutedEventArgs e)
        {
            // The first preset is the upper bound, so pressing again at index 0 does nothing.
            if (TimePresetsList.SelectedIndex != 0)
            {
                // Changing SelectedIndex lets the selection handler load the new preset's time.
                // The preview then shows its name.
                TimePresetsList.SelectedIndex = TimePresetsList.SelectedIndex - 1;
                //update labels
                TimerPresetPreviewText.Content = ((TimePresets)TimePresetsList.SelectedItem).Name;
                //Hide/Show
                dispatcherTimer.Stop();
                // Stop then Start restarts the two-second interval, so quick repeated presses keep
                // the preview visible until two seconds after the last one.
                dispatcherTimer.Start();
                // The show1 animation is started only while the preview is hidden, so it is not
                // replayed while the preview is already visible.
                if (TimerPresetPreview.Visibility == Visibility.Hidden)
                {
                    (this.FindResource("show1") as Storyboard).Begin(TimerPresetPreview);
                }
            }
        }

        public void TimePresetsDown_Click(object sender, RoutedEventArgs e)
        {
            // Moves one preset down. Like the up button, it refreshes the preview name and
            // restarts the hide timer.
            TimePresetsList.SelectedIndex = TimePresetsList.SelectedIndex + 1;
            //update labels
            TimerPresetPreviewText.Content = ((TimePresets)TimePresetsList.SelectedItem).Name;
            //Hide/Show
            dispatcherTimer.Stop();
            dispatcherTimer.Start();
            if (TimerPresetPreview.Visibility == Visibility.Hidden)
            {
                (this.FindResource("show1") as Storyboard).Begin(TimerPresetPreview);
            }
        }
        /// <summary>
        /// One preset entry. Minutes stays a string until int.Parse in the selection handler, and
        /// Name is the text shown in the list and the preview.
        /// </summary>
        public class TimePresets
        {
            public string Name { get; set; }
            public string Minutes { get; set; }
        }
    }
}

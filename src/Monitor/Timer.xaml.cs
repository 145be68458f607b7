using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace MA.Monitor
{
    /// <summary>
    /// The timer monitor: the time of day, the assignment time that Sections.Timer writes into
    /// part, and the alert that blinks once part is red, that is once the time is over.
    /// </summary>
    public partial class Timer : Window
    {
        private DispatcherTimer ClockTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };

        public Timer()
        {
            InitializeComponent();
            ClockTimer.Tick += ClockTimer_Tick;
            ClockTimer.Start();
            ClockTimer_Tick(null, null);
        }

        private void ClockTimer_Tick(object sender, EventArgs e)
        {
            clock.Content = DateTime.Now.ToString("HH:mm:ss");
            if (part.Foreground == Brushes.Red && alert.Visibility != Visibility.Visible)
            {
                alert.Visibility = Visibility.Visible;
            }
            else
            {
                alert.Visibility = Visibility.Hidden;
            }
        }
    }
}

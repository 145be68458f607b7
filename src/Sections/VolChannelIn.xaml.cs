/*
 * Controls one input channel's volume in steps around a default value, with up, down, reset and
 * mute controls. InitValues must run first: it reads the channel's step limits, step size, default
 * level, label, colour and flags from Settings using the channel id. Each step moves the level
 * sent to Volume.ChangeInFader by Gap, while CurrentVisible counts the steps shown to the user,
 * kept between Minimum and Maximum. The mute box sends its state through Volume.ChangeInMute.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Globalization;
using MA.Misc;

namespace MA.Sections
{
    public partial class VolChannelIn : UserControl
    {
        private string LabelName = "";
        private string LabelColor = "";
        private string FaderId = "";
        private string MuteId = "";
        private string ChannelId = "";
        /// <summary>
        /// Maximum and Minimum limit the step count CurrentVisible, not the level that is sent.
        /// </summary>
        private int Maximum;
        private int Minimum;
        private double Gap;
        private double Default;
        private bool Visible;
        public bool Mic;
        private bool StartMuted;
        /// <summary>
        /// The level sent to the fader, equal to Default plus Gap times CurrentVisible. With
        /// Default 0.5 and Gap 0.05, two up steps send about 0.6.
        /// </summary>
        private double Current;
        private int CurrentVisible;
        public VolChannelIn()
        {
            InitializeComponent(); 
        }

        public void InitValues(string Channel)
        {
            ChannelId = Channel;
            Maximum = int.Parse(Settings.GetChannelValue(Channel, "Max"));
            Minimum = int.Parse(Settings.GetChannelValue(Channel, "Min"));
            // Invariant culture makes "0.05" parse the same whatever the system's decimal
            // separator is.
            Gap = double.Parse(Settings.GetChannelValue(Channel, "Gap"), CultureInfo.InvariantCulture.NumberFormat);
            Default = double.Parse(Settings.GetChannelValue(Channel, "DefaultValue"), CultureInfo.InvariantCulture.NumberFormat);
            LabelName = Settings.GetChannelValue(Channel, "Label");
            LabelColor = Settings.GetChannelValue(Channel, "Color");
            FaderId = Settings.GetChannelValue(Channel, "FaderId");
            MuteId = Settings.GetChannelValue(Channel, "MuteId");
            Visible = bool.Parse(Settings.GetChannelValue(Channel, "Visible"));
            StartMuted = bool.Parse(Settings.GetChannelValue(Channel, "StartMuted"));
            Mic = bool.Parse(Settings.GetChannelValue(Channel, "IsMic"));
            Current = Default;
            CurrentVisible = 0;


            if (StartMuted)
            {
                muteback.Visibility = Visibility.Visible;
                Mute.IsChecked = true;
            }
            if (!Visible)
            {
                this.Visibility = Visibility.Collapsed;
            }
            label.Content = LabelName;
            color.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(LabelColor));
            // Only the exact string "#FF000000" counts as black, and it switches the label text to
            // white so the name stays readable.
            if(LabelColor == "#FF000000")
            {
                label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("White"));
            }
        }


        private void up_Click(object sender, RoutedEventArgs e)
        {
            CurrentVisible++;
            // A step is kept only while it stays within Maximum. Otherwise the increment is undone
            // and the button is disabled, so the count and the level never go past the limit.
            if (CurrentVisible <= Maximum)
            {
                down.IsEnabled = true;
                System.Console.WriteLine(Current);
                System.Console.WriteLine(Gap);
                Current = Current + Gap;
                Volume.GetVolumeReference().ChangeInFader(ChannelId, Current.ToString());
                // Reaching the limit disables the button right away, so the over-limit branch is
                // rarely reached.
                if (CurrentVisible == Maximum)
                {
                    up.IsEnabled = false;
                }
            }
            else
            {
                up.IsEnabled = false;
                CurrentVisible--;
            }
            CurrentLevel.Content = CurrentVisible;
        }

        private void default_Click(object sender, RoutedEventArgs e)
        {
            // Returns both the step count and the level to their starting values and re-enables
            // both buttons.
            CurrentVisible = 0;
            Current = Default;
            up.IsEnabled = true;
            down.IsEnabled = true;
            Volume.GetVolumeReference().ChangeInFader(ChannelId, Current.ToString());
            CurrentLevel.Content = CurrentVisible;
        }

        private void down_Click(object sender, RoutedEventArgs e)
        {
            CurrentVisible--;
            // Works like up_Click in reverse: a step below Minimum is undone, and reaching Minimum
            // disables the button.
            if (CurrentVisible >= Minimum)
            {
                up.IsEnabled = true;             
                Current= Current - Gap;
                Volume.GetVolumeReference().ChangeInFader(ChannelId, Current.ToString());
                if (CurrentVisible == Minimum)
                {
                    down.IsEnabled = false;
                }
            }
            else
            {
                down.IsEnabled = false;
                CurrentVisible++;
            }
            CurrentLevel.Content = CurrentVisible;
        }

        private void Mute_Checked(object sender, RoutedEventArgs e)
        {
            // Sends the mute to the channel and shows the muteback overlay. Unchecking sends false
            // and hides the overlay again.
            Volume.GetVolumeReference().ChangeInMute(ChannelId, true);
            muteback.Visibility = Visibility.Visible;
        }

        private void Mute_Unchecked(object sender, RoutedEventArgs e)
        {
            Volume.GetVolumeReference().ChangeInMute(ChannelId, false);
            muteback.Visibility = Visibility.Hidden;
        }
    }
}

/*
 * Shows one output channel as a mute toggle made of two buttons, with label, visibility and
 * starting state read from Settings by InitValues. When MuteOffBt is visible the channel is
 * unmuted. Clicking it sends a mute and hides it with a storyboard, and MuteOnBt reverses this.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using MA.Misc;

namespace MA.Sections
{
    public partial class VolChannelOut : UserControl
    {
        private string LabelName = "";
        private string MuteId = "";
        private string ChannelId = "";
        private bool Visible;
        private bool StartMuted;
        public VolChannelOut()
        {
            InitializeComponent();
        }

        public void InitValues(string Channel)
        {
            ChannelId= Channel;
            LabelName = Settings.GetChannelValue(Channel, "Label");
            MuteId = Settings.GetChannelValue(Channel, "MuteId");
            Visible = bool.Parse(Settings.GetChannelValue(Channel, "Visible"));
            StartMuted = bool.Parse(Settings.GetChannelValue(Channel, "StartMuted"));

            if (StartMuted)
            {
                // Starting muted only hides MuteOffBt so the display matches. No mute command is
                // sent here.
                MuteOffBt.Visibility = Visibility.Hidden;
            }
            if (!Visible)
            {
                this.Visibility = Visibility.Collapsed;
            }
            // Both buttons show the same label, so the name stays the same whichever state is
            // showing.
            MuteOffBt.Content = LabelName;
            MuteOnBt.Content = LabelName;
        }

        private void MuteOnBt_Click(object sender, RoutedEventArgs e)
        {
            (this.FindResource("show1") as Storyboard).Begin(MuteOffBt);
            // Shows MuteOffBt again and sends an unmute, keeping the visible button in step with
            // the channel state.
            Volume.GetVolumeReference().ChangeOutMute(ChannelId, false);
        }

        private void MuteOffBt_Click(object sender, RoutedEventArgs e)
        {
            Volume.GetVolumeReference().ChangeOutMute(ChannelId, true);
            (this.FindResource("hide1") as Storyboard).Begin(MuteOffBt);
        }
    }
}

/*
 * Lets the user choose the volume-control device, its IP address, and per-channel settings for 16
 * input channels and 8 output channels. InitSettings must run after construction: it fills the
 * device and option lists, restores the saved device and IP, then loads channel 1 through
 * InitInChannel and InitOutChannel. After that, every control handler writes its change straight
 * away, either to the main window's session settings (device and IP) or to the static Settings
 * channel store, keyed by strings such as "in01" or "out01". CurrentInChannel and
 * CurrentOutChannel decide which channel those writes reach. Choosing a device can also rewrite
 * the control IDs held in many channel entries at once.
 */
using MA.Misc;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace MA.Sections
{
    /// <summary>
    /// Logique d'interaction pour VolumeSettings.xaml
    /// </summary>
    public partial class VolumeSettings : Window
    {

        /// <summary>
        /// Device entries filled by InitSettings; the list is both the combo box source and the set
        /// searched when the selection changes. Each call to InitSettings appends three more
        /// entries.
        /// </summary>
        List<DSPDevice> AvailableDevices = new List<DSPDevice>();

        /// <summary>
        /// Holds the SynchronizationContext that was current when the constructor ran; in WPF that
        /// is the UI thread's dispatcher context.
        /// </summary>
        public SynchronizationContext uiContext = null;
        /// <summary>
        /// One-based index of the input channel being edited, kept between 1 and 16 by the previous
        /// and next handlers; every input handler writes to the key built from it.
        /// </summary>
        int CurrentInChannel = 1;
        /// <summary>
        /// One-based index of the output channel being edited, kept between 1 and 8 by the previous
        /// and next handlers.
        /// </summary>
        int CurrentOutChannel = 1;

        /// <summary>
        /// Builds the controls only; lists, selections and channel values stay empty until
        /// InitSettings is called.
        /// </summary>
        public VolumeSettings()
        {
            InitializeComponent();
            uiContext = SynchronizationContext.Current;
        }

        /// <summary>
        /// Order matters: the device list must be the ItemsSource before a saved device can be
        /// selected. Setting SelectedItem raises DeviceSelection_SelectionChanged, so restoring the
        /// saved device also reapplies that device's channel IDs.
        /// </summary>
        public void InitSettings()
        {
            DSPDevice behringer = new DSPDevice() { Name = "BehringerXR", Support = "Behringer XR12-18", Details = "-Firmware 1.12 \n-UDP OSC protocol" };
            AvailableDevices.Add(behringer);

            DSPDevice Jupiter = new DSPDevice() { Name = "SymetrixJupiter", Support = "Symetrix Jupiter 4-12", Details = "-Gain-sharing Automixer #1, Version 1.38 \n-UDP connection" };
            AvailableDevices.Add(Jupiter);

            DSPDevice Nexia = new DSPDevice() { Name = "BiampNexia", Support = "Biamp Nexia PM, CS, SP, TC, VC", Details = "-Firmware 1.860 \n-TCP Telnet connection" };
            AvailableDevices.Add(Nexia);

            DeviceSelection.ItemsSource = AvailableDevices;

            foreach (DSPDevice device in AvailableDevices)
            {
                // The saved protocol must exactly match a Name (case-sensitive string equality);
                // if nothing matches, no device is selected and no details are shown.
                if(device.Name == MainWindow.GetMainWindowReference().CurrentSessionSettings.GetSetting("VolProtocol"))
                {
                    DeviceSelection.SelectedItem = device;
                }
            }

            // Assigning Text raises IpAddress_TextChanged, which writes the same value back to
            // "VolIP".
            IpAddress.Text = MainWindow.GetMainWindowReference().CurrentSessionSettings.GetSetting("VolIP");

            //fill the input channel comboboxes
            List<int> DBStepDown = new List<int>() { -1, -2, -3, -4, -5, -6, -7, -8, -9, -10 };
            // Down steps are negative whole numbers, so a stored Min such as "-3" maps to a list
            // item when InitInChannel parses it as an int.
            InChStepsDown.ItemsSource = DBStepDown;

            List<int> DBStepUp = new List<int>() { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
            InChStepsUp.ItemsSource = DBStepUp;

            // Step sizes are doubles. The Gap handler stores them with a dot and InitInChannel
            // parses them with the invariant culture, so "1.5" round-trips even where doubles
            // print as "1,5".
            List<double> DBStepValue = new List<double>() { 0.5, 1, 1.5, 2, 2.5 };
            InChStepValue.ItemsSource = DBStepValue;

            // Colour entries are matched against a channel's stored "Color" by their Code in
            // InitInChannel.
            InChLabelColor.ItemsSource = MainWindow.GetMainWindowReference().CurrentSessionSettings.AllColors;

            // Both field indexes start at 1, so the window first shows input 1 and output 1.
            InitInChannel();
            InitOutChannel();
        }

        /// <summary>
        /// Finds the list entry whose Support matches the selected entry's Support, stores its Name
        /// as "VolProtocol", shows its Details, then applies protocol-specific channel IDs. The
        /// Support strings are distinct, so at most one entry matches.
        /// </summary>
        private void DeviceSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach(DSPDevice device in AvailableDevices)
            {
                DSPDevice selectedDevice = (DSPDevice)DeviceSelection.SelectedItem;
                if (device.Support == selectedDevice.Support)
                {
                    MainWindow.GetMainWindowReference().CurrentSessionSettings.UpdateSetting("VolProtocol", device.Name);
                    DeviceDetails.Content = device.Details;
                    // The Nexia mixer box shows for the Nexia alone.
                    NexiaAdditional.Visibility = Visibility.Hidden;

                    // The switch reads back the value stored just above, so it acts on the device
                    // just chosen.
                    switch (MainWindow.GetMainWindowReference().CurrentSessionSettings.GetSetting("VolProtocol"))
                    {
                        // No IDs are written for this protocol; whatever the channel entries
                        // already hold is kept.
                        case "BehringerXR":
                            break;
                        case "SymetrixJupiter":
                            // Fixed fader, mute and meter IDs are written for inputs 1 to 12, then
                            // mute IDs for outputs 1 to 8. These overwrite any IDs left by the
                            // mixer-ID box, and inputs 13 to 16 are not touched.
                            Settings.UpdateChannelValue("in01", "FaderId", "8027");
                            Settings.UpdateChannelValue("in02", "FaderId", "8034");
                            Settings.UpdateChannelValue("in03", "FaderId", "8041");
                            Settings.UpdateChannelValue("in04", "FaderId", "8048");
                            Settings.UpdateChannelValue("in05", "FaderId", "8055");
                            Settings.UpdateChannelValue("in06", "FaderId", "8062");
                            Settings.UpdateChannelValue("in07", "FaderId", "8069");
                            Settings.UpdateChannelValue("in08", "FaderId", "8076");
                            Settings.UpdateChannelValue("in09", "FaderId", "8083");
                            Settings.UpdateChannelValue("in10", "FaderId", "8090");
                            Settings.UpdateChannelValue("in11", "FaderId", "8097");
                            Settings.UpdateChannelValue("in12", "FaderId", "8104");

                            Settings.UpdateChannelValue("in01", "MuteId", "8029");
                            Settings.UpdateChannelValue("in02", "MuteId", "8036");
                            Settings.UpdateChannelValue("in03", "MuteId", "8043");
                            Settings.UpdateChannelValue("in04", "MuteId", "8050");
                            Settings.UpdateChannelValue("in05", "MuteId", "8057");
                            Settings.UpdateChannelValue("in06", "MuteId", "8064");
                            Settings.UpdateChannelValue("in07", "MuteId", "8071");
                            Settings.UpdateChannelValue("in08", "MuteId", "8078");
                            Settings.UpdateChannelValue("in09", "MuteId", "8085");
                            Settings.UpdateChannelValue("in10", "MuteId", "8092");
                            Settings.UpdateChannelValue("in11", "MuteId", "8099");
                            Settings.UpdateChannelValue("in12", "MuteId", "8106");

                            Settings.UpdateChannelValue("in01", "MeterId", "0118");
                            Settings.UpdateChannelValue("in02", "MeterId", "0128");
                            Settings.UpdateChannelValue("in03", "MeterId", "0138");
                            Settings.UpdateChannelValue("in04", "MeterId", "0148");
                            Settings.UpdateChannelValue("in05", "MeterId", "0158");
                            Settings.UpdateChannelValue("in06", "MeterId", "0168");
                            Settings.UpdateChannelValue("in07", "MeterId", "0178");
                            Settings.UpdateChannelValue("in08", "MeterId", "0188");
                            Settings.UpdateChannelValue("in09", "MeterId", "0198");
                            Settings.UpdateChannelValue("in10", "MeterId", "0208");
                            Settings.UpdateChannelValue("in11", "MeterId", "0218");
                            Settings.UpdateChannelValue("in12", "MeterId", "0228");

                            //Output channel Mute Id
                            Settings.UpdateChannelValue("out01", "MuteId", "0313");
                            Settings.UpdateChannelValue("out02", "MuteId", "0323");
                            Settings.UpdateChannelValue("out03", "MuteId", "0333");
                            Settings.UpdateChannelValue("out04", "MuteId", "0343");
                            Settings.UpdateChannelValue("out05", "MuteId", "0353");
                            Settings.UpdateChannelValue("out06", "MuteId", "0363");
                            Settings.UpdateChannelValue("out07", "MuteId", "0373");
                            Settings.UpdateChannelValue("out08", "MuteId", "0383");
                            break;
                        case "BiampNexia":
                            // Showing the box and loading it with input 1's fader ID raises
                            // NexiaMixerId_TextChanged whenever the text actually changes. For
                            // example, if in01's FaderId is "5", every input fader and mute ID and
                            // every output mute ID becomes "5", and every input meter ID becomes
                            // empty.
                            NexiaAdditional.Visibility = Visibility.Visible;
                            NexiaMixerId.Text = Settings.GetChannelValue("in01", "FaderId");
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Runs on every text change, including keystrokes and an emptied box. The raw text is
        /// copied without checks to the fader and mute IDs of all 16 inputs and the mute IDs of all
        /// 8 outputs, so one mixer ID serves all channels.
        /// </summary>
        private void NexiaMixerId_TextChanged(object sender, TextChangedEventArgs e)
        {
            //Input channel Fader Id
            Settings.UpdateChannelValue("in01", "FaderId", NexiaMixerId.Text);
            Settings.UpdateChannelValue("in02", "FaderId", NexiaMixerId.Text);
            Settings.UpdateChannelValue("in03", "FaderId", NexiaMixerId.Text);
            Settings.UpdateChannelValue("in04", "FaderId", NexiaMixerId.Text);
            Settings.UpdateChannelValue("in05", "FaderId", NexiaMixerId.Text);
            Settings.UpdateChannelValue("in06", "FaderId", NexiaMixerId.Text);
            Settings.UpdateChannelValue("in07", "FaderId", NexiaMixerId.Text);
            Settings.UpdateChannelValue("in08", "FaderId", NexiaMixerId.Text);
            Settings.UpdateChannelValue("in09", "FaderId", NexiaMixerId.Text);
            Settings.UpdateChannelValue("in10", "FaderId", NexiaMixerId.Text);
            Settings.UpdateChannelValue("in11", "FaderId", NexiaMixerId.Text);
            Settings.UpdateChannelValue("in12", "FaderId", NexiaMixerId.Text);
            Settings.UpdateChannelValue("in13", "FaderId", NexiaMixerId.Text);
            Settings.UpdateChannelValue("in14", "FaderId", NexiaMixerId.Text);
            Settings.UpdateChannelValue("in15", "FaderId", NexiaMixerId.Text);
            Settings.UpdateChannelValue("in16", "FaderId", NexiaMixerId.Text);

            //Input channel Mute Id
            Settings.UpdateChannelValue("in01", "MuteId", NexiaMixerId.Text);
            Settings.UpdateChannelValue("in02", "MuteId", NexiaMixerId.Text);
            Settings.UpdateChannelValue("in03", "MuteId", NexiaMixerId.Text);
            Settings.UpdateChannelValue("in04", "MuteId", NexiaMixerId.Text);
            Settings.UpdateChannelValue("in05", "MuteId", NexiaMixerId.Text);
            Settings.UpdateChannelValue("in06", "MuteId", NexiaMixerId.Text);
            Settings.UpdateChannelValue("in07", "MuteId", NexiaMixerId.Text);
            Settings.UpdateChannelValue("in08", "MuteId", NexiaMixerId.Text);
            Settings.UpdateChannelValue("in09", "MuteId", NexiaMixerId.Text);
            Settings.UpdateChannelValue("in10", "MuteId", NexiaMixerId.Text);
            Settings.UpdateChannelValue("in11", "MuteId", NexiaMixerId.Text);
            Settings.UpdateChannelValue("in12", "MuteId", NexiaMixerId.Text);
            Settings.UpdateChannelValue("in13", "MuteId", NexiaMixerId.Text);
            Settings.UpdateChannelValue("in14", "MuteId", NexiaMixerId.Text);
            Settings.UpdateChannelValue("in15", "MuteId", NexiaMixerId.Text);
            Settings.UpdateChannelValue("in16", "MuteId", NexiaMixerId.Text);

            //Input channel Meter Id
            Settings.UpdateChannelValue("in01", "MeterId", "");
            Settings.UpdateChannelValue("in02", "MeterId", "");
            Settings.UpdateChannelValue("in03", "MeterId", "");
            Settings.UpdateChannelValue("in04", "MeterId", "");
            Settings.UpdateChannelValue("in05", "MeterId", "");
            Settings.UpdateChannelValue("in06", "MeterId", "");
            Settings.UpdateChannelValue("in07", "MeterId", "");
            Settings.UpdateChannelValue("in08", "MeterId", "");
            Settings.UpdateChannelValue("in09", "MeterId", "");
            Settings.UpdateChannelValue("in10", "MeterId", "");
            Settings.UpdateChannelValue("in11", "MeterId", "");
            Settings.UpdateChannelValue("in12", "MeterId", "");
            Settings.UpdateChannelValue("in13", "MeterId", "");
            Settings.UpdateChannelValue("in14", "MeterId", "");
            Settings.UpdateChannelValue("in15", "MeterId", "");
            Settings.UpdateChannelValue("in16", "MeterId", "");

            //Output channel Mute Id
            Settings.UpdateChannelValue("out01", "MuteId", NexiaMixerId.Text);
            Settings.UpdateChannelValue("out02", "MuteId", NexiaMixerId.Text);
            Settings.UpdateChannelValue("out03", "MuteId", NexiaMixerId.Text);
            Settings.UpdateChannelValue("out04", "MuteId", NexiaMixerId.Text);
            Settings.UpdateChannelValue("out05", "MuteId", NexiaMixerId.Text);
            Settings.UpdateChannelValue("out06", "MuteId", NexiaMixerId.Text);
            Settings.UpdateChannelValue("out07", "MuteId", NexiaMixerId.Text);
            Settings.UpdateChannelValue("out08", "MuteId", NexiaMixerId.Text);
        }

        private void PingBt_Click(object sender, RoutedEventArgs e)
        {
            // Reads the saved "VolIP" rather than the text box; IpAddress_TextChanged keeps the
            // two equal.
            string volIp = MainWindow.GetMainWindowReference().CurrentSessionSettings.GetSetting("VolIP");
            // Uri.CheckHostName returns Unknown for null, empty or malformed input, so nothing is
            // started in those cases.
            if (Uri.CheckHostName(volIp) == UriHostNameType.Unknown)
            {
                return;
            }
            // "/k" keeps the command window open after ping ends, so the user can read the result.
            Process.Start("cmd", "/k ping " + volIp);
        }

        private void IpAddress_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each keystroke is saved, so the stored IP can briefly hold a partial address while
            // the user types.
            MainWindow.GetMainWindowReference().CurrentSessionSettings.UpdateSetting("VolIP", IpAddress.Text);
        }

        /// <summary>
        /// Loads the current input channel's stored values into the controls. int.Parse,
        /// double.Parse and bool.Parse throw if a stored value isn't in the expected form; booleans
        /// must read "True" or "False" in any case. Assigning these controls raises their change
        /// handlers, which write the values back to the same channel, because CurrentInChannel is
        /// changed before this method runs.
        /// </summary>
        public void InitInChannel()
        {
            InChNum.Content = CurrentInChannel;
            InChLabel.Text = Settings.GetChannelValue(ChannelInNumToStr(CurrentInChannel), "Label");
            InChStepsUp.SelectedValue = int.Parse(Settings.GetChannelValue(ChannelInNumToStr(CurrentInChannel), "Max"));
            InChStepsDown.SelectedValue = int.Parse(Settings.GetChannelValue(ChannelInNumToStr(CurrentInChannel), "Min"));
            InChStepValue.SelectedValue = double.Parse(Settings.GetChannelValue(ChannelInNumToStr(CurrentInChannel), "Gap"), System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
            InChDefault.Text = Settings.GetChannelValue(ChannelInNumToStr(CurrentInChannel), "DefaultValue");

            InChStartMuted.IsChecked = bool.Parse(Settings.GetChannelValue(ChannelInNumToStr(CurrentInChannel), "StartMuted"));
            InChIsMic.IsChecked = bool.Parse(Settings.GetChannelValue(ChannelInNumToStr(CurrentInChannel), "IsMic"));
            InChVisible.IsChecked = bool.Parse(Settings.GetChannelValue(ChannelInNumToStr(CurrentInChannel), "Visible"));

            // The last colour whose Code matches is selected. If none matches, the previous
            // selection stays, so the previous channel's colour is still shown.
            foreach (Settings.LabelColor labelColor in MainWindow.GetMainWindowReference().CurrentSessionSettings.AllColors)
            {
                if(labelColor.Code == Settings.GetChannelValue(ChannelInNumToStr(CurrentInChannel), "Color"))
                {
                    InChLabelColor.SelectedItem = labelColor;
                }
            }
        }

        private void PrevInputChannel_Click(object sender, RoutedEventArgs e)
        {
            // Stops at channel 1; clicking "previous" on the first channel does nothing.
            if (CurrentInChannel > 1)
            {
                CurrentInChannel--;
                InitInChannel();
            }
        }

        private void NextInputChannel_Click(object sender, RoutedEventArgs e)
        {
            // Caps input navigation at 16; the channel is changed before InitInChannel so reloaded
            // values are written to the new channel.
            if (CurrentInChannel < 16)
            {
                CurrentInChannel++;
                InitInChannel();
            }
        }

        private void InChStepsUp_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Stores the int as text, for example 4 becomes "4"; InitInChannel reads it back with
            // int.Parse.
            Settings.UpdateChannelValue(ChannelInNumToStr(CurrentInChannel), "Max", InChStepsUp.SelectedItem.ToString());
        }

        private void InChStepsDown_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Stores the negative step as text, for example -3 becomes "-3".
            Settings.UpdateChannelValue(ChannelInNumToStr(CurrentInChannel), "Min", InChStepsDown.SelectedItem.ToString());
        }

        private void InChStepValue_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The comma is replaced so a culture that prints 2.5 as "2,5" still stores "2.5",
            // which InitInChannel parses with the invariant culture.
            Settings.UpdateChannelValue(ChannelInNumToStr(CurrentInChannel), "Gap", InChStepValue.SelectedItem.ToString().Replace(",","."));
        }

        private void InChDefault_TextChanged(object sender, TextChangedEventArgs e)
        {
            Settings.UpdateChannelValue(ChannelInNumToStr(CurrentInChannel), "DefaultValue", InChDefault.Text);
        }

        private void InChLabel_TextChanged(object sender, TextChangedEventArgs e)
        {
            Settings.UpdateChannelValue(ChannelInNumToStr(CurrentInChannel), "Label", InChLabel.Text);
        }

        private void InChLabelColor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Settings.LabelColor labelColorSel = (Settings.LabelColor)InChLabelColor.SelectedItem;
            // Stores the colour's Code, the value InitInChannel compares against when it reloads
            // the channel.
            Settings.UpdateChannelValue(ChannelInNumToStr(CurrentInChannel), "Color", labelColorSel.Code);
        }

        private void InChStartMuted_Checked(object sender, RoutedEventArgs e)
        {
            // IsChecked is a bool?, whose ToString gives "True" or "False", the forms bool.Parse
            // reads back in InitInChannel.
            Settings.UpdateChannelValue(ChannelInNumToStr(CurrentInChannel), "StartMuted", InChStartMuted.IsChecked.ToString());
        }

        private void InChVisible_Checked(object sender, RoutedEventArgs e)
        {
            Settings.UpdateChannelValue(ChannelInNumToStr(CurrentInChannel), "Visible", InChVisible.IsChecked.ToString());
        }

        private void InChIsMic_Checked(object sender, RoutedEventArgs e)
        {
            Settings.UpdateChannelValue(ChannelInNumToStr(CurrentInChannel), "IsMic", InChIsMic.IsChecked.ToString());
        }

        /// <summary>
        /// Pads single digits to two: 7 becomes "in07" and 12 becomes "in12". Only numbers below 10
        /// get the zero, so 100 would become "in100".
        /// </summary>
        public string ChannelInNumToStr(int Channel)
        {
            string res = "";
            if(Channel < 10)
            {
                res = "in0" + Channel.ToString();
            }else
            {
                res = "in" + Channel.ToString();
            }
            return res;
        }

        /// <summary>
        /// Output channels keep only a label, a start-muted flag and a visibility flag; bool.Parse
        /// throws if a stored flag isn't "True" or "False".
        /// </summary>
        public void InitOutChannel()
        {
            OutChNum.Content = CurrentOutChannel;
            OutChLabel.Text = Settings.GetChannelValue(ChannelOutNumToStr(CurrentOutChannel), "Label");
            OutChStartMuted.IsChecked = bool.Parse(Settings.GetChannelValue(ChannelOutNumToStr(CurrentOutChannel), "StartMuted"));
            OutChVisible.IsChecked = bool.Parse(Settings.GetChannelValue(ChannelOutNumToStr(CurrentOutChannel), "Visible"));
        }

        private void OutChLabel_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Writes to the output key from CurrentOutChannel, so the label belongs to the channel
            // currently shown.
            Settings.UpdateChannelValue(ChannelOutNumToStr(CurrentOutChannel), "Label", OutChLabel.Text);
        }

        private void OutChStartMuted_Checked(object sender, RoutedEventArgs e)
        {
            // Saves the flag in the "True"/"False" form that InitOutChannel parses.
            Settings.UpdateChannelValue(ChannelOutNumToStr(CurrentOutChannel), "StartMuted", OutChStartMuted.IsChecked.ToString());
        }

        private void OutChVisible_Checked(object sender, RoutedEventArgs e)
        {
            // Saves the flag in the "True"/"False" form that InitOutChannel parses.
            Settings.UpdateChannelValue(ChannelOutNumToStr(CurrentOutChannel), "Visible", OutChVisible.IsChecked.ToString());
        }

        private void PrevOutputChannel_Click(object sender, RoutedEventArgs e)
        {
            // Stops at output 1; the index changes before the reload so the new channel's values
            // are shown.
            if (CurrentOutChannel > 1)
            {
                CurrentOutChannel--;
                InitOutChannel();
            }
        }

        private void NextOutputChannel_Click(object sender, RoutedEventArgs e)
        {
            // Caps output navigation at 8, the number of outputs the device cases write IDs for.
            if (CurrentOutChannel < 8)
            {
                CurrentOutChannel++;
                InitOutChannel();
            }
        }

        /// <summary>
        /// Same padding rule as inputs: 3 becomes "out03". Within the navigation range of 1 to 8,
        /// the result always has the form "out0N".
        /// </summary>
        public string ChannelOutNumToStr(int Channel)
        {
            string res = "";
            if (Channel < 10)
            {
                res = "out0" + Channel.ToString();
            }
            else
            {
                res = "out" + Channel.ToString();
            }
            return res;
        }

        /// <summary>
        /// One choice in the device combo box. Name is the value saved as "VolProtocol" and
        /// switched on, Support identifies the selected entry in the change handler, and Details is
        /// the text shown in DeviceDetails.
        /// </summary>
        public class DSPDevice
        {
            public string Name { get; set; }
            public string Support { get; set; }
            public string Details { get; set; }
        }
    }
}

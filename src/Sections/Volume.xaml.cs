/*
 * Drives an audio processor's input levels and mutes from a WPF panel of sixteen input strips and
 * four output strips, over one of three links chosen by the session's VolProtocol setting:
 * Symetrix text over UDP, Biamp text over TCP, or Behringer OSC over UDP. StartConnection opens
 * the chosen link and its timers. ChangeInFader, ChangeInMute and ChangeOutMute route each change
 * to that protocol's sender through currentprotocol, so they do nothing until StartConnection has
 * run. Timer and receive callbacks run off the UI thread and reach the strips, meters and the
 * ConnectionError1 overlay only through uiContext.Send. CloseConnection closes the link and
 * disposes the timers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using SharpOSC;
using System.Timers;

namespace MA.Sections
{
    /// <summary>
    /// Lógica de interacción para Volume.xaml
    /// </summary>
    public partial class Volume : UserControl
    {
        /// <summary>
        /// Set by the constructor so other code can reach this panel through GetVolumeReference. It
        /// stays null until a Volume has been built outside the designer, and each later instance
        /// replaces it.
        /// </summary>
        private static Volume VolumeReference;

        /// <summary>
        /// Returns the last instance built outside the designer, or null if there is none yet.
        /// </summary>
        public static Volume GetVolumeReference()
        {
            return VolumeReference;
        }
        /// <summary>
        /// Captured on the thread that built the control. Timer and socket callbacks pass UI work
        /// to its Send, which runs the work on that thread and blocks the caller until it finishes.
        /// </summary>
        public System.Threading.SynchronizationContext uiContext;
        /// <summary>
        /// Selects the branch in every dispatcher below. It is empty until StartConnection runs, so
        /// fader and mute changes made before then match no case and are dropped.
        /// </summary>
        public string currentprotocol = "";
        //symetrix vars
        UdpClient udpclient = new UdpClient();
        /// <summary>
        /// Symetrix device endpoint on UDP port 48630. EndReceive also overwrites it through ref
        /// with the sender of each datagram.
        /// </summary>
        IPEndPoint epSymetrix;
        /// <summary>
        /// Set by any Symetrix datagram that decodes, and cleared by each connection check tick.
        /// </summary>
        bool SymetrixConnected;
        /// <summary>
        /// Scratch state of SymetrixReceive, overwritten by each datagram.
        /// </summary>
        byte[] receivedb;
        string received;
        int meterIndex;
        /// <summary>
        /// TCP socket of the Biamp link, created by BiampConnect.
        /// </summary>
        Socket BiampSocket;
        /// <summary>
        /// Behringer meter levels of the latest reply, in blob order. The list is cleared at the
        /// start of each receive, so its indices always refer to the current reply.
        /// </summary>
        List<double> Vum = new List<double>();
        /// <summary>
        /// Behringer device endpoint on port 10024. EndReceive rewrites it with each sender.
        /// </summary>
        IPEndPoint epBehringer;
        public UdpClient BehringerClient;
        /// <summary>
        /// Set only by BehringerConnect, so the ping button reaches the device only after a
        /// Behringer connection was started.
        /// </summary>
        string device_ip;
        /// <summary>
        /// Set true on the UI thread by a parsed Behringer meter reply, and cleared by each check
        /// tick.
        /// </summary>
        bool BehringerConnected;
        /// <summary>
        /// The meter and connection-check timers of the open connection.
        /// </summary>
        List<System.Timers.Timer> ConnectionTimers = new List<System.Timers.Timer>();
        public Volume()
        {
            InitializeComponent();
            // In the designer the control only builds its visual tree, and the static reference
            // and UI context stay unset.
            if (DesignerProperties.GetIsInDesignMode(this))
                return;
            VolumeReference = this;
            // The constructor must run on the UI thread, because the context captured here is the
            // one every callback posts its UI updates to.
            uiContext = System.Threading.SynchronizationContext.Current;
        }

        /// <summary>
        /// Reads the protocol from the session settings and opens that link. It then initializes
        /// the sixteen input strips and the four output strips on StageA. The strips are
        /// initialized even when the protocol matches none of the three cases, which leaves the
        /// panel with no link.
        /// </summary>
        public void StartConnection()
        {
            currentprotocol = MainWindow.GetMainWindowReference().CurrentSessionSettings.GetSetting("VolProtocol");
            // A new connection replaces the timers of an earlier one.
            StopConnectionTimers();
            switch (currentprotocol)
            {
                // For Symetrix and Biamp the address is parsed synchronously with IPAddress.Parse,
                // so a malformed VolIP throws out of StartConnection before any strip is
                // initialized. The Behringer path parses the address later, on a background task,
                // inside a try.
                case "SymetrixJupiter":
                    SymetrixConnect(MainWindow.GetMainWindowReference().CurrentSessionSettings.GetSetting("VolIP"));
                    break;
                case "BiampNexia":
                    BiampConnect(MainWindow.GetMainWindowReference().CurrentSessionSettings.GetSetting("VolIP"));
                    break;
                case "BehringerXR":
                    BehringerConnect(MainWindow.GetMainWindowReference().CurrentSessionSettings.GetSetting("VolIP"));
                    break;
            }
            // These names are the same channel keys that the send and meter code pass to
            // Misc.Settings.GetChannelValue (FaderId, MuteId, MeterId, Visible).
            ChIn01.InitValues("in01");
            ChIn02.InitValues("in02");
            ChIn03.InitValues("in03");
            ChIn04.InitValues("in04");
            ChIn05.InitValues("in05");
            ChIn06.InitValues("in06");
            ChIn07.InitValues("in07");
            ChIn08.InitValues("in08");
            ChIn09.InitValues("in09");
            ChIn10.InitValues("in10");
            ChIn11.InitValues("in11");
            ChIn12.InitValues("in12");
            ChIn13.InitValues("in13");
            ChIn14.InitValues("in14");
            ChIn15.InitValues("in15");
            ChIn16.InitValues("in16");

            var visiblenumber = 1;
            var visiblecount = 0;
            for (; visiblenumber < 17; visiblenumber++)
            {
                // ToString("D2") pads the number to two digits, so 1 gives "in01" and 16 gives
                // "in16". Only the exact string "True" counts as visible.
                if (Misc.Settings.GetChannelValue(("in" + visiblenumber.ToString("D2")), ("Visible")) == "True")
                    visiblecount++;
            }
            // With eight or fewer visible strips both scroll buttons are hidden. Nothing in this
            // method sets them visible again.
            if (visiblecount < 9)
            {
                GoToLastChannel.Visibility = Visibility.Hidden;
                GoToFirstChannel.Visibility = Visibility.Hidden;
            }


            // The output strips live on the main window's StageA panel, so the main window and
            // StageA must already exist when this runs.
            MainWindow.GetMainWindowReference().StageA.ChOut01.InitValues("out01");
            MainWindow.GetMainWindowReference().StageA.ChOut02.InitValues("out02");
            MainWindow.GetMainWindowReference().StageA.ChOut03.InitValues("out03");
            MainWindow.GetMainWindowReference().StageA.ChOut04.InitValues("out04");



        }

        /// <summary>
        /// Closes only the link of the protocol recorded by the last StartConnection, then disposes
        /// its timers. currentprotocol keeps its value, so later fader and mute calls still take
        /// that protocol's branch.
        /// </summary>
        public void CloseConnection()
        {
            switch (currentprotocol)
            {
                case "SymetrixJupiter":
                    SymetrixClose();
                    break;
                case "BiampNexia":
                    BiampClose();
                    break;
                case "BehringerXR":
                    BehringerClose();
                    break;
            }
            StopConnectionTimers();
        }
        /// <summary>
        /// Disposing a timer stops it, but an Elapsed handler that is already running can still
        /// finish afterwards. Clearing the list lets the next connection start with only its own
        /// timers.
        /// </summary>
        private void StopConnectionTimers()
        {
            foreach (System.Timers.Timer timer in ConnectionTimers)
                timer.Dispose();
            ConnectionTimers.Clear();
        }
        /// <summary>
        /// The value string is passed on unchanged. The Symetrix and Behringer senders parse it as
        /// a number, and the Biamp sender appends it to its command as text.
        /// </summary>
        public void ChangeInFader(string channel, string value)
        {
            switch (currentprotocol)
            {
                case "SymetrixJupiter":
                    SymetrixSendInputFader(channel, value);
                    break;
                case "BiampNexia":
                    BiampSendInputFader(channel, value);
                    break;
                case "BehringerXR":
                    BehringerSendInputFader(channel, value);
                    break;
            }
        }
        /// <summary>
        /// Convert.ToInt16 turns true into 1 and false into 0, which is the state each sender
        /// compares with 1.
        /// </summary>
        public void ChangeInMute(string channel, bool value)
        {
            switch (currentprotocol)
            {
                case "SymetrixJupiter":
                    SymetrixSendInputMute(channel, Convert.ToInt16(value));
                    break;
                case "BiampNexia":
                    BiampSendInputMute(channel, Convert.ToInt16(value));
                    break;
                case "BehringerXR":
                    BehringerSendInputMute(channel, Convert.ToInt16(value));
                    break;
            }
        }
        /// <summary>
        /// The output strips use the same three senders. Each sender derives its own channel number
        /// from the channel name.
        /// </summary>
        public void ChangeOutMute(string channel, bool value)
        {
            switch (currentprotocol)
            {
                case "SymetrixJupiter":
                    SymetrixSendOutputMute(channel, Convert.ToInt16(value));
                    break;
                case "BiampNexia":
                    BiampSendOutputMute(channel, Convert.ToInt16(value));
                    break;
                case "BehringerXR":
                    BehringerSendOutputMute(channel, Convert.ToInt16(value));
                    break;
            }
        }
        /// <summary>
        /// When device_ip parses as an address, opens a console window that pings it. A second
        /// window pinging google.com opens every time, so a valid address gives two windows. The /k
        /// switch keeps each window open after ping ends.
        /// </summary>
        private void PingDeviceBt_Click(object sender, RoutedEventArgs e)
        {
            IPAddress deviceAddress;
            if (IPAddress.TryParse(device_ip, out deviceAddress))
                Process.Start("cmd", "/k ping " + deviceAddress);
            Process.Start("cmd", "/k ping google.com");
        }
        #region Symetrix

        #region Internal
        /// <summary>
        /// Connects the shared UdpClient to port 48630. This sets its default remote, so later Send
        /// calls need no endpoint. The receive is armed before anything is sent, so the first
        /// replies are caught. The method then recalls preset 1 and sends both PUE requests once
        /// before the timers take over.
        /// </summary>
        private void SymetrixConnect(string ip)
        {
            epSymetrix = new IPEndPoint(IPAddress.Parse(ip), 48630);
            udpclient.Connect(epSymetrix);
            udpclient.BeginReceive(new AsyncCallback(SymetrixReceive), null);
            
            SymetrixRecallPreset(1);
            SymetrixSendString("PUE 0118 0228");
            SymetrixSendString("PUE 0118 0188");
            // Checks run every 8 s and meter requests every 5 s, so any 8 s check window contains
            // at least one request tick. Both timers go into ConnectionTimers so
            // StopConnectionTimers can dispose them.
            System.Timers.Timer conection = new System.Timers.Timer();
            conection.Elapsed += new ElapsedEventHandler(SymetrixCheckCon);
            conection.Interval = 8000;
            conection.Start();

            System.Timers.Timer meter = new System.Timers.Timer();
            meter.Elapsed += new ElapsedEventHandler(SymetrixRequestMeters);
            meter.Interval = 5000;
            meter.Start();
            ConnectionTimers.Add(conection);
            ConnectionTimers.Add(meter);

        }
        /// <summary>
        /// Elapsed fires on a thread-pool thread. The two requests are marshalled to the UI thread
        /// with the blocking Send, so they are serialized with other work on that thread.
        /// </summary>
        private void SymetrixRequestMeters(object sender, EventArgs e)
        {
            uiContext.Send(x => {
                SymetrixSendString("PUE 0118 0228");
                SymetrixSendString("PUE 0118 0188");
            }, null);

        }


        /// <summary>
        /// Closing the client makes a pending BeginReceive complete. SymetrixReceive then fails at
        /// EndReceive and returns without arming another receive.
        /// </summary>
        private void SymetrixClose()
        {
            udpclient.Close();
            // A closed client can't connect again, so the next SymetrixConnect gets a new one.
            udpclient = new UdpClient();
        }

        #endregion
        #region MainModes
        /// <summary>
        /// Appends a carriage return to the command and sends it as ASCII to the connected
        /// endpoint. A send failure is passed to a new Misc.ErrorManager with 1, the stack trace
        /// and the message, so callers never see the exception.
        /// </summary>
        private void SymetrixSendString(string cmd)
        {
            var sendbytes = Encoding.ASCII.GetBytes(cmd + '\r');
            try
            {
                udpclient.Send(sendbytes, sendbytes.Length);
            }
            catch (Exception ex)
            {
                new Misc.ErrorManager(1, ex.StackTrace, ex.Message);
            }
        }
        private void SymetrixSendInputFader(string channel, string value)
        {
            // Maps the value linearly onto 0..65535 over a span of 84 that starts at -72. For
            // example, -72 gives 0, 12 gives 65535, and 0 gives 65535*72/84 = 56172.86, which
            // Convert.ToInt32 rounds to 56173. double.Parse uses the current culture, and a
            // non-numeric value throws to the caller.
            var volume = (65535 * (double.Parse(value) + 72)) / 84;
            // Produces "CS <FaderId> <level>", for example "CS 7 56173" for a FaderId of 7 and a
            // value of 0.
            SymetrixSendString("CS " + Misc.Settings.GetChannelValue(channel, "FaderId") + " " + Convert.ToInt32(volume).ToString() + "");
        }
        private void SymetrixRecallPreset(int number)
        {
            // Pads the preset number to four digits, so 1 becomes "LP 0001 00000".
            SymetrixSendString("LP " + number.ToString("0000") + " 00000");
        }
        /// <summary>
        /// Both mute states write to the channel's MuteId control: state 1 sends 60000, and any
        /// other state sends 20000.
        /// </summary>
        public void SymetrixSendInputMute(string channel, int state)
        {
            if (state == 1) { SymetrixSendString("CS " + Misc.Settings.GetChannelValue(channel, "MuteId") + " 60000"); }
            else { SymetrixSendString("CS " + Misc.Settings.GetChannelValue(channel, "MuteId") + " 20000"); }
        }
        /// <summary>
        /// Same form as the input mute. An output channel is looked up by its own name under the
        /// same MuteId setting.
        /// </summary>
        public void SymetrixSendOutputMute(string channel, int state)
        {
            if (state == 1) { SymetrixSendString("CS " + Misc.Settings.GetChannelValue(channel, "MuteId") + " 60000"); }
            else { SymetrixSendString("CS " + Misc.Settings.GetChannelValue(channel, "MuteId") + " 20000"); }
        }
        /// <summary>
        /// Any reply since the last tick hides the warning overlay, and none shows it. The flag is
        /// then cleared, so the next 8 s tick hides it again only if another datagram arrives in
        /// the meantime.
        /// </summary>
        private void SymetrixCheckCon(object sender, EventArgs e)
        {
            if (SymetrixConnected == true)
                uiContext.Send(x => { ConnectionError1.Visibility = Visibility.Hidden; }, null); 
            else
                uiContext.Send(x => { ConnectionError1.Visibility = Visibility.Visible; }, null); 
            SymetrixConnected = false;
        }

        #endregion
        #region Receiving
        /// <summary>
        /// Runs on an I/O thread for each datagram. Once the bytes decode, it marks the link alive.
        /// It then searches the text for each input's "#0" + MeterId tag and reads five characters
        /// from the tag's start, at offsets 7 to 11, as the level. Each level found is written to
        /// its strip through uiContext with the meter maximum at 65535. A new receive is armed at
        /// the end, so only one receive is pending at a time.
        /// </summary>
        private void SymetrixReceive(IAsyncResult res)
        {
            receivedb = new byte[0];
            // A failed EndReceive, as after Close, returns here without arming another receive,
            // which ends the receive loop.
            try { receivedb = udpclient.EndReceive(res, ref epSymetrix); }
            catch (Exception ex) { return; }
            try { received = Encoding.UTF8.GetString(receivedb); }
            catch (Exception ex) { return; }
            // The flag is set for any datagram, whether or not it carries a meter tag the panel
            // knows.
            SymetrixConnected = true;
            try
            {
                // Only the first occurrence of a tag is read. For example, with a MeterId of
                // "1234" the tag is "#01234"; if it starts at index 10, the level is characters 17
                // to 21.
                if (received.Contains("#0" + Misc.Settings.GetChannelValue("in01", "MeterId")))
                {
                    meterIndex = received.IndexOf("#0" + Misc.Settings.GetChannelValue("in01", "MeterId"));
                    // If the text ends before offset 11, the indexer throws. The outer catch then
                    // skips every remaining channel of this datagram, but a new receive is still
                    // armed below.
                    var level = received[meterIndex + 7].ToString() + received[meterIndex + 8] + received[meterIndex + 9] + received[meterIndex + 10] + received[meterIndex + 11];
                    uiContext.Send(x => {
                        // A level that isn't an integer keeps the previous meter value, and the
                        // maximum is still set.
                        try { ChIn01.meter.Value = int.Parse(level); }
                        catch (Exception e) { } ;
                        ChIn01.meter.Maximum = 65535; }, null);
                }
                // Same steps for in02 and each later input. Every channel looks up its MeterId
                // again for each datagram.
                if (received.Contains("#0" + Misc.Settings.GetChannelValue("in02", "MeterId")))
                {
                    meterIndex = (received.IndexOf("#0" + Misc.Settings.GetChannelValue("in02", "MeterId")));
                    var level = received[meterIndex + 7].ToString() + received[meterIndex + 8] + received[meterIndex + 9] + received[meterIndex + 10] + received[meterIndex + 11];
                    uiContext.Send(x => {
                        try { ChIn02.meter.Value = int.Parse(level); }
                        catch (Exception e) {  };
                        ChIn02.meter.Maximum = 65535; }, null);
                }
                if (received.Contains("#0" + Misc.Settings.GetChannelValue("in03", "MeterId")))
                {
                    meterIndex = (received.IndexOf("#0" + Misc.Settings.GetChannelValue("in03", "MeterId")));
                    var level = received[meterIndex + 7].ToString() + received[meterIndex + 8] + received[meterIndex + 9] + received[meterIndex + 10] + received[meterIndex + 11];
                    uiContext.Send(x => {
                        try { ChIn03.meter.Value = int.Parse(level); }
                        catch (Exception e) { } ;
                        ChIn03.meter.Maximum = 65535; }, null);
                }                
                if (received.Contains("#0" + Misc.Settings.GetChannelValue("in04", "MeterId")))
                {
                    meterIndex = (received.IndexOf("#0" + Misc.Settings.GetChannelValue("in04", "MeterId")));
                    var level = received[meterIndex + 7].ToString() + received[meterIndex + 8] + received[meterIndex + 9] + received[meterIndex + 10] + received[meterIndex + 11];
                    uiContext.Send(x => {
                        try { ChIn04.meter.Value = int.Parse(level); }
                        catch (Exception e) { } ;
                        ChIn04.meter.Maximum = 65535; }, null);
                }
                if (received.Contains("#0" + Misc.Settings.GetChannelValue("in05", "MeterId")))
                {
                    meterIndex = (received.IndexOf("#0" + Misc.Settings.GetChannelValue("in05", "MeterId")));
                    var level = received[meterIndex + 7].ToString() + received[meterIndex + 8] + received[meterIndex + 9] + received[meterIndex + 10] + received[meterIndex + 11];
                    uiContext.Send(x => {
                        try { ChIn05.meter.Value = int.Parse(level); }
                        catch (Exception e) { } ;
                        ChIn05.meter.Maximum = 65535; }, null);
                }
                if (received.Contains("#0" + Misc.Settings.GetChannelValue("in06", "MeterId")))
                {
                    meterIndex = (received.IndexOf("#0" + Misc.Settings.GetChannelValue("in06", "MeterId")));
                    var level = received[meterIndex + 7].ToString() + received[meterIndex + 8] + received[meterIndex + 9] + received[meterIndex + 10] + received[meterIndex + 11];
                    uiContext.Send(x => {
                        try { ChIn06.meter.Value = int.Parse(level); }
                        catch (Exception e) { } ;
                        ChIn06.meter.Maximum = 65535; }, null);
                }
                if (received.Contains("#0" + Misc.Settings.GetChannelValue("in07", "MeterId")))
                {
                    meterIndex = (received.IndexOf("#0" + Misc.Settings.GetChannelValue("in07", "MeterId")));
                    var level = received[meterIndex + 7].ToString() + received[meterIndex + 8] + received[meterIndex + 9] + received[meterIndex + 10] + received[meterIndex + 11];
                    uiContext.Send(x => {
                        try { ChIn07.meter.Value = int.Parse(level); }
                        catch (Exception e) { } ;
                        ChIn07.meter.Maximum = 65535; }, null);
                }
                if (received.Contains("#0" + Misc.Settings.GetChannelValue("in08", "MeterId")))
                {
                    meterIndex = (received.IndexOf("#0" + Misc.Settings.GetChannelValue("in08", "MeterId")));
                    var level = received[meterIndex + 7].ToString() + received[meterIndex + 8] + received[meterIndex + 9] + received[meterIndex + 10] + received[meterIndex + 11];
                    uiContext.Send(x => {
                        try { ChIn08.meter.Value = int.Parse(level); }
                        catch (Exception e) { }
                        ChIn08.meter.Maximum = 65535; }, null);
                }
                if (received.Contains("#0" + Misc.Settings.GetChannelValue("in09", "MeterId")))
                {
                    meterIndex = (received.IndexOf("#0" + Misc.Settings.GetChannelValue("in09", "MeterId")));
                    var level = received[meterIndex + 7].ToString() + received[meterIndex + 8] + received[meterIndex + 9] + received[meterIndex + 10] + received[meterIndex + 11];
                    uiContext.Send(x => {
                        try { ChIn09.meter.Value = int.Parse(level); }
                        catch (Exception e) { }
                        ChIn09.meter.Maximum = 65535; }, null);
                }
                if (received.Contains("#0" + Misc.Settings.GetChannelValue("in10", "MeterId")))
                {
                    meterIndex = (received.IndexOf("#0" + Misc.Settings.GetChannelValue("in10", "MeterId")));
                    var level = received[meterIndex + 7].ToString() + received[meterIndex + 8] + received[meterIndex + 9] + received[meterIndex + 10] + received[meterIndex + 11];
                    uiContext.Send(x =>
                    {
                        try { ChIn10.meter.Value = int.Parse(level); }
                        catch (Exception e) { };
                        ChIn10.meter.Maximum = 65535;
                    }, null);
                }
                if (received.Contains("#0" + Misc.Settings.GetChannelValue("in11", "MeterId")))
                {
                    meterIndex = (received.IndexOf("#0" + Misc.Settings.GetChannelValue("in11", "MeterId")));
                    var level = received[meterIndex + 7].ToString() + received[meterIndex + 8] + received[meterIndex + 9] + received[meterIndex + 10] + received[meterIndex + 11];
                    uiContext.Send(x =>
                    {
                        try { ChIn11.meter.Value = int.Parse(level); }
                        catch (Exception e) { };
                        ChIn11.meter.Maximum = 65535;
                    }, null);
                }
                if (received.Contains("#0" + Misc.Settings.GetChannelValue("in12", "MeterId")))
                {
                    meterIndex = (received.IndexOf("#0" + Misc.Settings.GetChannelValue("in12", "MeterId")));
                    var level = received[meterIndex + 7].ToString() + received[meterIndex + 8] + received[meterIndex + 9] + received[meterIndex + 10] + received[meterIndex + 11];
                    uiContext.Send(x =>
                    {
                        try { ChIn12.meter.Value = int.Parse(level); }
                        catch (Exception e) { };
                        ChIn12.meter.Maximum = 65535;
                    }, null);
                }
                if (received.Contains("#0" + Misc.Settings.GetChannelValue("in13", "MeterId")))
                {
                    meterIndex = (received.IndexOf("#0" + Misc.Settings.GetChannelValue("in13", "MeterId")));
                    var level = received[meterIndex + 7].ToString() + received[meterIndex + 8] + received[meterIndex + 9] + received[meterIndex + 10] + received[meterIndex + 11];
                    uiContext.Send(x =>
                    {
                        try { ChIn13.meter.Value = int.Parse(level); }
                        catch (Exception e) { };
                        ChIn13.meter.Maximum = 65535;
                    }, null);
                }
                if (received.Contains("#0" + Misc.Settings.GetChannelValue("in14", "MeterId")))
                {
                    meterIndex = (received.IndexOf("#0" + Misc.Settings.GetChannelValue("in14", "MeterId")));
                    var level = received[meterIndex + 7].ToString() + received[meterIndex + 8] + received[meterIndex + 9] + received[meterIndex + 10] + received[meterIndex + 11];
                    uiContext.Send(x =>
                    {
                        try { ChIn14.meter.Value = int.Parse(level); }
                        catch (Exception e) { };
                        ChIn14.meter.Maximum = 65535;
                    }, null);
                }
                if (received.Contains("#0" + Misc.Settings.GetChannelValue("in15", "MeterId")))
                {
                    meterIndex = (received.IndexOf("#0" + Misc.Settings.GetChannelValue("in15", "MeterId")));
                    var level = received[meterIndex + 7].ToString() + received[meterIndex + 8] + received[meterIndex + 9] + received[meterIndex + 10] + received[meterIndex + 11];
                    uiContext.Send(x =>
                    {
                        try { ChIn15.meter.Value = int.Parse(level); }
                        catch (Exception e) { };
                        ChIn15.meter.Maximum = 65535;
                    }, null);
                }                
                if (received.Contains("#0" + Misc.Settings.GetChannelValue("in16", "MeterId")))
                {
                    meterIndex = (received.IndexOf("#0" + Misc.Settings.GetChannelValue("in16", "MeterId")));
                    var level = received[meterIndex + 7].ToString() + received[meterIndex + 8] + received[meterIndex + 9] + received[meterIndex + 10] + received[meterIndex + 11];
                    uiContext.Send(x =>
                    {
                        try { ChIn16.meter.Value = int.Parse(level); }
                        catch (Exception e) {};
                        ChIn16.meter.Maximum = 65535;
                    }, null);
                }

            }
            catch (Exception ex) { }
            // A new receive is armed even after a parsing failure, so one bad datagram doesn't
            // stop the metering.
            try { udpclient.BeginReceive(new AsyncCallback(SymetrixReceive), null); }
            catch (Exception ex) { }
        }

        #endregion


        #endregion
        #region Biamp

        /// <summary>
        /// Opens a TCP connection to port 23 and waits for the device's first reply, reading at
        /// most 50 bytes and writing them to the console. Connect and Receive both block the thread
        /// that called StartConnection. This protocol has no timers and no receive loop, so its
        /// link drives neither the meters nor the warning overlay.
        /// </summary>
        public void BiampConnect(string ip)
        {
            BiampSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            BiampSocket.Connect(IPAddress.Parse(ip), 23);
            // Data buffer for incoming data.
            byte[] bytes = new byte[50];

            BiampSocket.Receive(bytes);
            // Buffer bytes beyond the greeting's length stay zero and are written as NUL
            // characters.
            Console.Write(Encoding.ASCII.GetString(bytes));// write greeting output
        }

        private void BiampClose()
        {
            BiampSocket.Close();
        }

        /// <summary>
        /// Appends a line feed and sends the command as ASCII. Unlike the Symetrix sender, it
        /// catches no exceptions, so a failure reaches the dispatcher's caller.
        /// </summary>
        private void BiampSendCmd(string cmd)
        {
            byte[] buffer = Encoding.ASCII.GetBytes(cmd + '\n');
            BiampSocket.Send(buffer);
        }
        private void BiampSendInputFader(string channel, string value)
        {
            // Removing every character except digits and dots turns "in03" into "03". The fader
            // value is appended unchanged, so a FaderId of 5 and a value of "-10" give "SET 1
            // SMLVLIN 5 03 -10".
            var intchannel = System.Text.RegularExpressions.Regex.Replace(channel, "[^0-9.]", "");
            BiampSendCmd("SET 1 SMLVLIN " + Misc.Settings.GetChannelValue(channel, "FaderId") + " " + intchannel + " " + value);
        }
        public void BiampSendInputMute(string channel, int state)
        {
            var intchannel = System.Text.RegularExpressions.Regex.Replace(channel, "[^0-9.]", "");
            // State 1 ends the command with 1, and any other state ends it with 0, for example
            // "SET 1 SMMUTEIN <MuteId> 03 1".
            if (state == 1) { BiampSendCmd("SET 1 SMMUTEIN " + Misc.Settings.GetChannelValue(channel, "MuteId") + " " + intchannel + " 1"); }
            else { BiampSendCmd("SET 1 SMMUTEIN " + Misc.Settings.GetChannelValue(channel, "MuteId") + " " + intchannel + " 0"); }
        }
        public void BiampSendOutputMute(string channel, int state)
        {
            var intchannel = System.Text.RegularExpressions.Regex.Replace(channel, "[^0-9.]", "");
            // A fixed 2 takes the place of a MuteId lookup, so muting "out02" sends "SET 1 OUTMUTE
            // 2 02 1".
            if (state == 1) { BiampSendCmd("SET 1 OUTMUTE 2 " + intchannel + " 1"); }
            else { BiampSendCmd("SET 1 OUTMUTE 2 " + intchannel + " 0"); }
        }


        #endregion
        #region Behringer
        /// <summary>
        /// Stores the address, starts a 4 s meter-request timer and a 5 s connection check, and
        /// creates the socket on a background task. StartConnection therefore returns before
        /// BehringerClient is assigned.
        /// </summary>
        private void BehringerConnect(string ip)
        {
            device_ip = ip;
            System.Timers.Timer meter = new System.Timers.Timer();
            meter.Elapsed += new ElapsedEventHandler(BehringerRequestMeters);
            meter.Interval = 4000;
            meter.Start();
            System.Timers.Timer connection = new System.Timers.Timer();
            connection.Elapsed += new ElapsedEventHandler(BehringerCheckCon);
            connection.Interval = 5000;
            connection.Start();
            ConnectionTimers.Add(meter);
            ConnectionTimers.Add(connection);
            // Task.Start uses the default scheduler, so the socket setup runs on a thread-pool
            // thread.
            new System.Threading.Tasks.Task(BehringerStartServer).Start();
        }
        private void BehringerCheckCon(object sender, EventArgs e)
        {
            // Same pattern as the Symetrix check: a reply since the last tick hides the overlay,
            // none shows it, and the flag is then cleared.
            if (BehringerConnected == true)
                uiContext.Send(x => { ConnectionError1.Visibility = Visibility.Hidden; }, null);
            else
                uiContext.Send(x => { ConnectionError1.Visibility = Visibility.Visible; }, null);
            BehringerConnected = false;
        }

        /// <summary>
        /// Asks the mixer for the /meters/2 bank on each tick. On a send failure the client is
        /// closed and a new one is bound and reconnected to the device. The old client must be
        /// closed first, because the new one binds the same local port 10024.
        /// </summary>
        private void BehringerRequestMeters(object sender, EventArgs e)
        {
            var message = new OscMessage("/meters", "/meters/2");
            var sendbytes = message.GetBytes();
            try
            {
                BehringerClient.Send(sendbytes, sendbytes.Length);
            } catch (Exception e1)
            {
                uiContext.Send(x => {
                }, null);
                BehringerClient.Close();
                BehringerClient = new UdpClient(10024);
                epBehringer = new IPEndPoint(IPAddress.Parse(device_ip), 10024);
                BehringerClient.Connect(epBehringer);
            }
            
        }
        
        /// <summary>
        /// Any exception from Close is swallowed, including the one thrown when no client was ever
        /// created.
        /// </summary>
        private void BehringerClose()
        {
            try
            {
                BehringerClient.Close();
            }
            catch (Exception e)
            {
            }
        }
        /// <summary>
        /// Reduces the channel name to its digits and pads a single digit to two, so "in3" and
        /// "in03" both give "/ch/03/mix/fader". The value is then mapped onto 0..1 by four linear
        /// segments: -90 gives 0, -60 gives 0.0625, -30 gives 0.25, -10 gives 0.5, 0 gives 0.75 and
        /// 10 gives 1.
        /// </summary>
        private void BehringerSendInputFader(string channel, string value)
        {
            channel = System.Text.RegularExpressions.Regex.Replace(channel, "[^0-9.]", "");
            if (channel.Length == 1)
                channel = "0" + channel;

            float x = float.Parse(value);
            // The slopes are 1/480 below -60, 1/160 from -60, 1/80 from -30 and 1/40 from -10 up
            // to 10. A boundary value falls into the higher segment, and the two formulas agree
            // there: -30 gives (-30+50)/80 = 0.25, the same as (-30+70)/160.
            if (x < -60)
            {
                x = (x + 90) / 480;
            }
            else if (x < -30)
            {
                x = (x + 70) / 160;
            }
            else if (x < -10)
            {
                x = (x + 50) / 80;
            }
            else if (x <= 10)
            {
                x = (x + 30) / 40;
            }

            var message = new OscMessage("/ch/" + channel + "/mix/fader",x);
            var sendbytes = message.GetBytes();
            BehringerClient.Send(sendbytes, sendbytes.Length);
        }
        /// <summary>
        /// The address is an "on" flag, so the state is inverted before sending: a mute of 1 sends
        /// 0, and 0 sends 1.
        /// </summary>
        private void BehringerSendInputMute(string channel, int state)
        {
            channel = System.Text.RegularExpressions.Regex.Replace(channel, "[^0-9.]", "");
            if (channel.Length == 1)
                channel = "0" + channel;
            if (state == 1)
                state = 0;
            else
                state = 1;
            var message = new OscMessage("/ch/" + channel + "/mix/on", state);
            var sendbytes = message.GetBytes();
            BehringerClient.Send(sendbytes, sendbytes.Length);
        }
        /// <summary>
        /// Sends "/-snap/load" with the number as an integer argument. BehringerStartServer builds
        /// the same message for snapshot 1 inline.
        /// </summary>
        private void BehringerRecallSnapshot(int number)
        {
            var message = new OscMessage("/-snap/load", number);
            var sendbytes = message.GetBytes();
            BehringerClient.Send(sendbytes, sendbytes.Length);
        }
        /// <summary>
        /// Output channels drop one leading zero instead of padding, so "out01" becomes
        /// "/bus/1/mix/on" and "out10" stays "/bus/10/mix/on". The state is inverted as for inputs.
        /// </summary>
        private void BehringerSendOutputMute(string channel, int state)
        {
            channel = System.Text.RegularExpressions.Regex.Replace(channel, "[^0-9.]", "");
            if (channel[0] == '0')
                channel = channel.Remove(0, 1);
            if (state == 1)
                state = 0;
            else
                state = 1;
            var message = new OscMessage("/bus/" + channel + "/mix/on", state);
            var sendbytes = message.GetBytes();
            BehringerClient.Send(sendbytes, sendbytes.Length);
        }
        /// <summary>
        /// Runs on the background task started by BehringerConnect. It binds the client to local
        /// port 10024 and connects it to port 10024 on the device. It then requests the meter bank,
        /// loads snapshot 1 and arms the first receive.
        /// </summary>
        private void BehringerStartServer()
        {
            try
            {
                BehringerClient = new UdpClient(10024);
                epBehringer = new IPEndPoint(IPAddress.Parse(device_ip), 10024);
                BehringerClient.Connect(epBehringer);
            }
            catch (Exception e)
            {
                // Without a client nothing can be sent or received, so the warning shows. A client
                // of an earlier start that still holds the port keeps serving.
                if (BehringerClient == null)
                    uiContext.Send(x => { ConnectionError1.Visibility = Visibility.Visible; }, null);
                return;
            }

            // Datagrams that arrive before BeginReceive is armed wait in the socket's receive
            // buffer, so the first meter reply isn't lost.
            var message = new OscMessage("/meters", "/meters/2");
            var sendbytes = message.GetBytes();
            BehringerClient.Send(sendbytes, sendbytes.Length);
            message = new OscMessage("/-snap/load", 1);
            sendbytes = message.GetBytes();
            BehringerClient.Send(sendbytes, sendbytes.Length);

            try { BehringerClient.BeginReceive(new AsyncCallback(BehringerReceive), null); }
            catch (Exception e) { }

        }
        /// <summary>
        /// Handles each datagram from the mixer. The first OSC argument is cast to a byte blob and
        /// read as 16-bit little-endian values, each turned into a level. Entries 2 to 17 feed
        /// ChIn01 to ChIn16, and the connected flag is set on the UI thread. Any failure ends in
        /// the catch and shows the warning, including a reply whose first argument isn't a blob. A
        /// new receive is then armed on the current BehringerClient either way.
        /// </summary>
        private void BehringerReceive(IAsyncResult res)
        {
            Vum.Clear();
            try
            {
                var blob = (byte[])((OscMessage)SharpOSC.OscPacket.GetPacket(BehringerClient.EndReceive(res, ref epBehringer))).Arguments[0];
                // BitConverter gives "AA-BB-..." in byte order. Removing the dashes leaves two hex
                // characters per byte, so each 4-character step covers two bytes.
                var hex = BitConverter.ToString(blob).Replace("-", string.Empty);
                for (int i = 0; i < hex.Length; i += 4)
                {
                    // An odd byte count leaves a 2-character tail, and Substring throws there, so
                    // the catch below shows the warning.
                    var pair = hex.Substring(i, 4);
                    var lowByte = pair.Substring(0, 2);
                    // Swapping the two hex pairs reads the bytes as little-endian, so bytes 00 E0
                    // give "E000", which is 57344.
                    var swapped = pair.Substring(2, 2) + lowByte;
                    // Parsing the hex gives 0..65535, so the value is never negative.
                    var raw = int.Parse(swapped, System.Globalization.NumberStyles.HexNumber);
                    if (raw == 0)
                        raw = 65480;
                    // Integer division by 256 keeps the high byte, and 160 is subtracted. So 57344
                    // gives 224 - 160 = 64, 40960 gives 0, and a zero reading, replaced by 65480,
                    // gives 255 - 160 = 95.
                    Vum.Add(raw / 256 - 160);
                }
                // All strip updates for one reply happen inside one blocking Send, which finishes
                // before the next receive is armed.
                uiContext.Send(x =>
                {
                    BehringerConnected = true;
                    // The maximum is set to 100 on every reply, which replaces the 65535 used by
                    // the Symetrix path.
                    ChIn01.meter.Maximum = 100;
                    ChIn02.meter.Maximum = 100;
                    ChIn03.meter.Maximum = 100;
                    ChIn04.meter.Maximum = 100;
                    ChIn05.meter.Maximum = 100;
                    ChIn06.meter.Maximum = 100;
                    ChIn07.meter.Maximum = 100;
                    ChIn08.meter.Maximum = 100;
                    ChIn09.meter.Maximum = 100;
                    ChIn10.meter.Maximum = 100;
                    ChIn11.meter.Maximum = 100;
                    ChIn12.meter.Maximum = 100;
                    ChIn13.meter.Maximum = 100;
                    ChIn14.meter.Maximum = 100;
                    ChIn15.meter.Maximum = 100;
                    ChIn16.meter.Maximum = 100;

                    // Entries 0 and 1 are not displayed. A reply with fewer than 18 values throws
                    // for each missing strip, and those meters keep their previous value.
                    try { ChIn01.meter.Value = Vum[2]; }
                    catch (Exception e) { } ;
                    try { ChIn02.meter.Value = Vum[3]; }
                    catch (Exception e) { } ;
                    try { ChIn03.meter.Value = Vum[4]; }
                    catch (Exception e) { } ;
                    try { ChIn04.meter.Value = Vum[5]; }
                    catch (Exception e) { } ;
                    try { ChIn05.meter.Value = Vum[6]; }
                    catch (Exception e) { } ;
                    try { ChIn06.meter.Value = Vum[7]; }
                    catch (Exception e) { } ;
                    try { ChIn07.meter.Value = Vum[8]; }
                    catch (Exception e) { } ;
                    try { ChIn08.meter.Value = Vum[9]; }
                    catch (Exception e) { } ;
                    try { ChIn09.meter.Value = Vum[10]; }
                    catch (Exception e) { } ;
                    try { ChIn10.meter.Value = Vum[11]; }
                    catch (Exception e) { } ;
                    try { ChIn11.meter.Value = Vum[12]; }
                    catch (Exception e) { } ;
                    try { ChIn12.meter.Value = Vum[13]; }
                    catch (Exception e) { } ;
                    try { ChIn13.meter.Value = Vum[14]; }
                    catch (Exception e) { } ;
                    try { ChIn14.meter.Value = Vum[15]; }
                    catch (Exception e) { } ;
                    try { ChIn15.meter.Value = Vum[16]; }
                    catch (Exception e) { } ;
                    try { ChIn16.meter.Value = Vum[17]; }
                    catch (Exception e) { } ;
                   
                }, null);
            }
            catch (Exception ex) {
                // Any failure to read or parse a reply shows the warning overlay, and the next check
                // tick with a good reply hides it.
                uiContext.Send(x => {
                    ConnectionError1.Visibility = Visibility.Visible;
                }, null);
            }
            // The same async state is passed on after success or failure. A throw here, as after
            // Close, ends the receive loop.
            try { BehringerClient.BeginReceive(new AsyncCallback(BehringerReceive), res.AsyncState); } catch (Exception e) { }
        }
        #endregion

        /// <summary>
        /// Checks the Mute box of every visible input strip that is unchecked; strips already muted
        /// or hidden are skipped. The handler sends nothing itself and only changes IsChecked.
        /// </summary>
        private void MuteAllBt_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so a box in the null state doesn't equal false and is
            // left alone.
            if (ChIn01.Mute.IsChecked == false && ChIn01.Visibility == Visibility.Visible)
                ChIn01.Mute.IsChecked = true;
            if (ChIn02.Mute.IsChecked == false && ChIn02.Visibility == Visibility.Visible)
                ChIn02.Mute.IsChecked = true;
            if (ChIn03.Mute.IsChecked == false && ChIn03.Visibility == Visibility.Visible)
                ChIn03.Mute.IsChecked = true;
            if (ChIn04.Mute.IsChecked == false && ChIn04.Visibility == Visibility.Visible)
                ChIn04.Mute.IsChecked = true;
            if (ChIn05.Mute.IsChecked == false && ChIn05.Visibility == Visibility.Visible)
                ChIn05.Mute.IsChecked = true;
            if (ChIn06.Mute.IsChecked == false && ChIn06.Visibility == Visibility.Visible)
                ChIn06.Mute.IsChecked = true;
            if (ChIn07.Mute.IsChecked == false && ChIn07.Visibility == Visibility.Visible)
                ChIn07.Mute.IsChecked = true;
            if (ChIn08.Mute.IsChecked == false && ChIn08.Visibility == Visibility.Visible)
                ChIn08.Mute.IsChecked = true;
            if (ChIn09.Mute.IsChecked == false && ChIn09.Visibility == Visibility.Visible)
                ChIn09.Mute.IsChecked = true;
            if (ChIn10.Mute.IsChecked == false && ChIn10.Visibility == Visibility.Visible)
                ChIn10.Mute.IsChecked = true;
            if (ChIn11.Mute.IsChecked == false && ChIn11.Visibility == Visibility.Visible)
                ChIn11.Mute.IsChecked = true;
            if (ChIn12.Mute.IsChecked == false && ChIn12.Visibility == Visibility.Visible)
                ChIn12.Mute.IsChecked = true;
            if (ChIn13.Mute.IsChecked == false && ChIn13.Visibility == Visibility.Visible)
                ChIn13.Mute.IsChecked = true;
            if (ChIn14.Mute.IsChecked == false && ChIn14.Visibility == Visibility.Visible)
                ChIn14.Mute.IsChecked = true;
            if (ChIn15.Mute.IsChecked == false && ChIn15.Visibility == Visibility.Visible)
                ChIn15.Mute.IsChecked = true;
            if (ChIn16.Mute.IsChecked == false && ChIn16.Visibility == Visibility.Visible)
                ChIn16.Mute.IsChecked = true;
        }

        /// <summary>
        /// Same as MuteAllBt_Click, but limited to strips whose Mic property is true.
        /// </summary>
        private void MuteMicsBt_Click(object sender, RoutedEventArgs e)
        {
            if (ChIn01.Mic == true)
            {
                if (ChIn01.Mute.IsChecked == false && ChIn01.Visibility == Visibility.Visible)
                    ChIn01.Mute.IsChecked = true;
            }
            if (ChIn02.Mic == true)
            {
                if (ChIn02.Mute.IsChecked == false && ChIn02.Visibility == Visibility.Visible)
                    ChIn02.Mute.IsChecked = true;
            }
            if (ChIn03.Mic == true)
            {
                if (ChIn03.Mute.IsChecked == false && ChIn03.Visibility == Visibility.Visible)
                    ChIn03.Mute.IsChecked = true;
            }
            if (ChIn04.Mic == true)
            {
                if (ChIn04.Mute.IsChecked == false && ChIn04.Visibility == Visibility.Visible)
                    ChIn04.Mute.IsChecked = true;
            }
            if (ChIn05.Mic == true)
            {
                if (ChIn05.Mute.IsChecked == false && ChIn05.Visibility == Visibility.Visible)
                    ChIn05.Mute.IsChecked = true;
            }
            if (ChIn06.Mic == true)
            {
                if (ChIn06.Mute.IsChecked == false && ChIn06.Visibility == Visibility.Visible)
                    ChIn06.Mute.IsChecked = true;
            }
            if (ChIn07.Mic == true)
            {
                if (ChIn07.Mute.IsChecked == false && ChIn07.Visibility == Visibility.Visible)
                    ChIn07.Mute.IsChecked = true;
            }
            if (ChIn08.Mic == true)
            {
                if (ChIn08.Mute.IsChecked == false && ChIn08.Visibility == Visibility.Visible)
                    ChIn08.Mute.IsChecked = true;
            }
            if (ChIn09.Mic == true)
            {
                if (ChIn09.Mute.IsChecked == false && ChIn09.Visibility == Visibility.Visible)
                    ChIn09.Mute.IsChecked = true;
            }
            if (ChIn10.Mic == true)
            {
                if (ChIn10.Mute.IsChecked == false && ChIn10.Visibility == Visibility.Visible)
                    ChIn10.Mute.IsChecked = true;
            }
            if (ChIn11.Mic == true)
            {
                if (ChIn11.Mute.IsChecked == false && ChIn11.Visibility == Visibility.Visible)
                    ChIn11.Mute.IsChecked = true;
            }
            if (ChIn12.Mic == true)
            {
                if (ChIn12.Mute.IsChecked == false && ChIn12.Visibility == Visibility.Visible)
                    ChIn12.Mute.IsChecked = true;
            }
            if (ChIn13.Mic == true)
            {
                if (ChIn13.Mute.IsChecked == false && ChIn13.Visibility == Visibility.Visible)
                    ChIn13.Mute.IsChecked = true;
            }
            if (ChIn14.Mic == true)
            {
                if (ChIn14.Mute.IsChecked == false && ChIn14.Visibility == Visibility.Visible)
                    ChIn14.Mute.IsChecked = true;
            }
            if (ChIn15.Mic == true)
            {
                if (ChIn15.Mute.IsChecked == false && ChIn15.Visibility == Visibility.Visible)
                    ChIn15.Mute.IsChecked = true;
            }
            if (ChIn16.Mic == true)
            {
                if (ChIn16.Mute.IsChecked == false && ChIn16.Visibility == Visibility.Visible)
                    ChIn16.Mute.IsChecked = true;
            }
        }

        /// <summary>
        /// Scrolls the strip container to a fixed horizontal offset of 3100 device-independent
        /// units. The ScrollViewer clamps the offset to its maximum when the content is narrower.
        /// </summary>
        private void GoToLastChannel_Click(object sender, RoutedEventArgs e)
        {
            VolumeContainer.ScrollToHorizontalOffset(3100);
        }

        /// <summary>
        /// An offset of 0 returns to the first strip.
        /// </summary>
        private void GoToFirstChannel_Click(object sender, RoutedEventArgs e)
        {
            VolumeContainer.ScrollToHorizontalOffset(0);
        }
    }
}

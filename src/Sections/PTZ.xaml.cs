using System;
using System.IO.Ports;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MA.Misc;

namespace MA.Sections
{
    /// <summary>
    /// Moves a PTZ camera while a direction or zoom button is held, and recalls presets 1 to 4,
    /// over RS485 (Pelco D or Pelco P) or HTTP (Panasonic AW).
    /// </summary>
    public partial class PTZ : UserControl
    {
        // Direction bits of Pelco D command 2 and Pelco P data 2.
        const byte Right = 0x02, Left = 0x04, Up = 0x08, Down = 0x10, ZoomIn = 0x20, ZoomOut = 0x40, GoToPreset = 0x07;
        // Pan and tilt speed for Pelco, out of 0x3F.
        const byte Speed = 0x20;

        SerialPort port;
        string protocol = "";
        string camIp = "";
        byte address;

        public PTZ()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (MainWindow.GetMainWindowReference().CurrentSessionSettings.GetSetting("EnablePtzControl") == "True")
            {
                RestartPTZ();
            }
        }

        public void RestartPTZ()
        {
            StopPTZ();
            Settings settings = MainWindow.GetMainWindowReference().CurrentSessionSettings;
            protocol = settings.GetSetting("PtzProtocol");
            camIp = settings.GetSetting("PtzCamIp");
            Preset1.Content = settings.GetSetting("PtzPreset1Name");
            Preset2.Content = settings.GetSetting("PtzPreset2Name");
            Preset3.Content = settings.GetSetting("PtzPreset3Name");
            Preset4.Content = settings.GetSetting("PtzPreset4Name");

            if (protocol == "RS485 Pelco D" || protocol == "RS485 Pelco P")
            {
                try
                {
                    address = byte.Parse(settings.GetSetting("PtzCamId"));
                    port = new SerialPort(settings.GetSetting("PtzComPort"), int.Parse(settings.GetSetting("PtzComBaudRate")));
                    port.Open();
                }
                catch (Exception ex)
                {
                    new ErrorManager(1, ex.StackTrace, ex.Message);
                }
            }
        }

        public void StopPTZ()
        {
            if (port != null && port.IsOpen)
            {
                port.Close();
            }
        }

        private void Move_Press(object sender, MouseButtonEventArgs e)
        {
            byte bits = byte.Parse((string)((Button)sender).Tag);
            byte pan = (byte)((bits & (Left | Right)) != 0 ? Speed : 0);
            byte tilt = (byte)((bits & (Up | Down)) != 0 ? Speed : 0);
            string aw;
            if ((bits & (ZoomIn | ZoomOut)) != 0)
            {
                aw = (bits & ZoomIn) != 0 ? "#Z75" : "#Z25";
            }
            else
            {
                // 50 stops; below 50 is left or down, above 50 right or up.
                int awPan = (bits & Right) != 0 ? 75 : (bits & Left) != 0 ? 25 : 50;
                int awTilt = (bits & Up) != 0 ? 75 : (bits & Down) != 0 ? 25 : 50;
                aw = "#PTS" + awPan.ToString("00") + awTilt.ToString("00");
            }
            Send(bits, pan, tilt, aw);
        }

        private void Move_Release(object sender, MouseButtonEventArgs e)
        {
            Send(0, 0, 0, "#PTS5050", "#Z50");
        }

        private void Preset_Click(object sender, RoutedEventArgs e)
        {
            byte preset = byte.Parse((string)((Button)sender).Tag);
            Send(GoToPreset, 0, preset, "#R" + (preset - 1).ToString("00"));
        }

        /// <summary>
        /// Pelco D: 0xFF, address, command 1, command 2, data 1 (pan speed), data 2 (tilt speed or
        /// preset), checksum of bytes 2 to 6.
        /// </summary>
        private static byte[] PelcoD(byte address, byte command2, byte data1, byte data2)
        {
            byte[] frame = { 0xFF, address, 0x00, command2, data1, data2, 0x00 };
            frame[6] = (byte)((frame[1] + frame[2] + frame[3] + frame[4] + frame[5]) % 256);
            return frame;
        }

        /// <summary>
        /// Pelco P: 0xA0, address, data 1 to 4 (data 3 pan speed, data 4 tilt speed or preset),
        /// 0xAF, XOR of the first seven bytes.
        /// </summary>
        private static byte[] PelcoP(byte address, byte data2, byte data3, byte data4)
        {
            byte[] frame = { 0xA0, address, 0x00, data2, data3, data4, 0xAF, 0x00 };
            for (int i = 0; i < 7; i++)
            {
                frame[7] ^= frame[i];
            }
            return frame;
        }

        /// <summary>
        /// Sends bits with the two data bytes in the Pelco protocols, or the AW commands over HTTP.
        /// </summary>
        private void Send(byte bits, byte data1, byte data2, params string[] awCommands)
        {
            try
            {
                switch (protocol)
                {
                    case "RS485 Pelco D":
                        port.Write(PelcoD(address, bits, data1, data2), 0, 7);
                        break;
                    case "RS485 Pelco P":
                        port.Write(PelcoP(address, bits, data1, data2), 0, 8);
                        break;
                    case "HTTP Panasonic AW":
                        string ip = camIp;
                        // The camera may not answer, so the requests leave the UI thread.
                        Task.Run(() =>
                        {
                            try
                            {
                                using (var client = new WebClient())
                                {
                                    foreach (string command in awCommands)
                                    {
                                        client.DownloadString("http://" + ip + "/cgi-bin/aw_ptz?cmd=" + Uri.EscapeDataString(command) + "&res=1");
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                new ErrorManager(1, ex.StackTrace, ex.Message);
                            }
                        });
                        break;
                }
            }
            catch (Exception ex)
            {
                new ErrorManager(1, ex.StackTrace, ex.Message);
            }
        }
    }
}

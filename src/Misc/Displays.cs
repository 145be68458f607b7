using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MA.Misc
{
    /// <summary>
    /// Lists the monitors with their bounds and the friendly name Windows gives each one.
    /// </summary>
    public class Displays
    {
        /// <summary>
        /// Positions and sizes come from Screen.Bounds in virtual-screen pixels. MonitorLeft and
        /// MonitorTop are negative for a monitor left of or above the primary one.
        /// </summary>
        public class DisplayInfo
        {
            public string DeviceName { get; set; }
            public string FriendlyName { get; set; }
            public int ScreenWidth { get; set; }
            public int ScreenHeight { get; set; }
            public int MonitorLeft { get; set; }
            public int MonitorTop { get; set; }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct DISPLAY_DEVICE
        {
            public int cb;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string DeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceString;
            public int StateFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceKey;
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern bool EnumDisplayDevices(string lpDevice, uint iDevNum, ref DISPLAY_DEVICE lpDisplayDevice, uint dwFlags);

        public static List<DisplayInfo> QueryDisplays()
        {
            var result = new List<DisplayInfo>();
            // There is one entry per screen, in the order Screen.AllScreens gives.
            foreach (Screen screen in Screen.AllScreens)
            {
                // Asked with the adapter's name, the first device is the monitor attached to it.
                var device = new DISPLAY_DEVICE();
                // Windows reads cb to learn the size of the structure it may fill, so cb is set
                // before the call.
                device.cb = Marshal.SizeOf(device);
                // If the lookup fails, the friendly name stays the adapter's device name.
                string friendlyName = screen.DeviceName;
                if (EnumDisplayDevices(screen.DeviceName, 0, ref device, 0))
                {
                    friendlyName = device.DeviceString;
                }
                result.Add(new DisplayInfo()
                {
                    DeviceName = screen.DeviceName,
                    FriendlyName = friendlyName,
                    ScreenWidth = screen.Bounds.Width,
                    ScreenHeight = screen.Bounds.Height,
                    MonitorLeft = screen.Bounds.Left,
                    MonitorTop = screen.Bounds.Top
                });
            }
            return result;
        }
    }
}

using System;
using System.Diagnostics;

namespace MA.Misc
{
    /// <summary>
    /// Opens and closes Windows' on-screen keyboard for the touch-screen sign-in.
    /// </summary>
    public class VirtualKeyboardManager
    {
        /// <summary>
        /// Only the process from the last OpenKeyboard is kept, and only that one is closed.
        /// </summary>
        private static Process Keyboard;

        public static void OpenKeyboard()
        {
            try
            {
                Keyboard = Process.Start("osk.exe");
            }
            catch (Exception ex)
            {
                new ErrorManager(1, ex.StackTrace, ex.Message);
            }
        }

        public static void CloseKeyboard()
        {
            if (Keyboard != null && !Keyboard.HasExited)
            {
                Keyboard.Kill();
            }
            // Cleared even when the process had already exited, so a second close does nothing.
            Keyboard = null;
        }
    }
}

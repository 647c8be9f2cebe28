using System;
using System.Windows;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Runtime.Remoting.Lifetime;
using System.Windows.Media.Effects;

namespace DraveRo.WebDialerUtils
{
    /// <summary>
    /// Flashes a WPF window's taskbar button through the Win32 FlashWindowEx call.
    /// </summary>
    internal class ApplicationBlinker
    {
        private const Int32 FLASHW_STOP = 0;//Stop flashing. The system restores the window to its original state.
        private const Int32 FLASHW_CAPTION = 0x00000001; //Flash the window caption. 
        private const Int32 FLASHW_TRAY = 0x00000002; //Flash the taskbar button.
        private const Int32 FLASHW_ALL = (FLASHW_CAPTION | FLASHW_TRAY);//Flash both the window caption and taskbar button.
        private const Int32 FLASHW_TIMER = 0x00000004;// Flash continuously, until the FLASHW_STOP flag is set.
        private const Int32 FLASHW_TIMERNOFG = 0x0000000C; //Flash continuously until the window comes to the foreground.

        //Call one predefined FLASHW_* constant.
        public static void BlinkWindow(bool startBlinking, Window windowToBlink)
        {
            FLASHWINFO fInfo = new FLASHWINFO();
            // Win32 reads cbSize to identify the structure, so it is taken from the marshaled
            // size, not from sizeof.
            fInfo.cbSize = Convert.ToUInt32(Marshal.SizeOf(typeof(FLASHWINFO)));

            WindowInteropHelper windowHelper = new WindowInteropHelper(windowToBlink);
            // WindowInteropHelper.Handle is IntPtr.Zero until the window has been shown, so call
            // this only after Show.
            fInfo.hwnd = windowHelper.Handle;


            // Only the taskbar button flashes, not the caption. FLASHW_STOP restores the window to
            // its normal state.
            if (startBlinking)
                fInfo.dwFlags = FLASHW_TRAY;//  For Toolbar(TASK BAR) blinking 
            else
                fInfo.dwFlags = FLASHW_STOP;

            // With no timer flag set, uCount limits the number of flashes, so MaxValue keeps it
            // flashing until stopped.
            fInfo.uCount = UInt32.MaxValue;

            FlashWindowEx(ref fInfo);
        }

        [DllImport("user32.dll")]
        private static extern Int32 FlashWindowEx(ref FLASHWINFO pwfi);


        /// <summary>
        /// Sequential layout keeps the field order and sizes matching the native FLASHWINFO
        /// structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct FLASHWINFO
        {
            /// <summary>
            /// The size of the structure in bytes.
            /// </summary>
            public UInt32 cbSize;
            /// <summary>
            /// A Handle to the Window to be Flashed. The window can be either opened or minimized. 
            /// </summary>
            public IntPtr hwnd;
            /// <summary>
            /// The Flash Status.
            /// </summary>
            public int dwFlags;
            /// <summary>
            /// The number of times to Flash the window.
            /// </summary>
            public UInt32 uCount;
            /// <summary>
            /// The rate at which the Window is to be flashed, in milliseconds. If Zero, the function uses the default cursor blink rate.
            /// </summary>
            public Int32 dwTimeout;
        }
    }
}

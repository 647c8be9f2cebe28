/*
 * Declares the user32 calls used to register a window message by name and post it, including to
 * every top-level window through the broadcast handle.
 */
using System;
using System.Runtime.InteropServices;

namespace DraveRo.Common
{
    public class NativeMethods
    {
        [DllImport("user32")]
        public static extern int RegisterWindowMessage(string message);
        /// <summary>
        /// Registered once when the class is first used, and the same name yields the same message
        /// id in every process that registers it.
        /// </summary>
        public static readonly int WM_SHOWME = NativeMethods.RegisterWindowMessage("WM_SHOWME");
        [DllImport("user32")]
        public static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);
        public const int HWND_BROADCAST = 0xffff;
    }
}

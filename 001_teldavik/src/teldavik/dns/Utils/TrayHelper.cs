using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace teldavik.dns.Utils
{
    /// <summary>
    /// Where a tray icon is on screen, asked from the shell with the window and id the NotifyIcon
    /// registered it under (NotifyIcon keeps both private).
    /// </summary>
    public static class TrayHelper
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct RG
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct NOTIFYICONIDENTIFIER
        {
            public int cbSize;
            public IntPtr hWnd;
            public int uID;
            public Guid guidItem;
        }

        [DllImport("shell32")]
        private static extern int Shell_NotifyIconGetRect(ref NOTIFYICONIDENTIFIER identifier, out RG iconLocation);

        public static RG GetIconRect(NotifyIcon icon)
        {
            BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
            NativeWindow window = (NativeWindow)typeof(NotifyIcon).GetField("window", flags).GetValue(icon);
            NOTIFYICONIDENTIFIER identifier = new NOTIFYICONIDENTIFIER();
            identifier.cbSize = Marshal.SizeOf(identifier);
            identifier.hWnd = window.Handle;
            identifier.uID = (int)typeof(NotifyIcon).GetField("id", flags).GetValue(icon);
            RG rect;
            Shell_NotifyIconGetRect(ref identifier, out rect);
            return rect;
        }
    }
}

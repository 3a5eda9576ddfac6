using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace teldavik.dns.Utils
{
    /// <summary>
    /// A key event seen by the low-level keyboard hook: the KBDLLHOOKSTRUCT Windows hands over
    /// and the message it came with.
    /// </summary>
    public class GlobalKeyboardHookEventArgs : EventArgs
    {
        public GlobalKeyboardHook.KeyboardState KeyboardState { get; private set; }
        public GlobalKeyboardHook.LowLevelKeyboardInputEvent KeyboardData { get; private set; }

        public GlobalKeyboardHookEventArgs(GlobalKeyboardHook.LowLevelKeyboardInputEvent keyboardData, GlobalKeyboardHook.KeyboardState keyboardState)
        {
            KeyboardData = keyboardData;
            KeyboardState = keyboardState;
        }
    }

    /// <summary>
    /// A system-wide low-level keyboard hook (WH_KEYBOARD_LL): installed when created, removed on
    /// Dispose; every key-down and key-up anywhere raises KeyboardPressed on the thread that
    /// installed the hook, as Windows calls a low-level hook there.
    /// </summary>
    public class GlobalKeyboardHook : IDisposable
    {
        public event EventHandler<GlobalKeyboardHookEventArgs> KeyboardPressed;

        [StructLayout(LayoutKind.Sequential)]
        public struct LowLevelKeyboardInputEvent
        {
            public int VirtualCode;
            public int HardwareScanCode;
            public int Flags;
            public int TimeStamp;
            public IntPtr AdditionalInformation;
        }

        public enum KeyboardState
        {
            KeyDown = 0x0100,
            KeyUp = 0x0101,
            SysKeyDown = 0x0104,
            SysKeyUp = 0x0105
        }

        private const int WH_KEYBOARD_LL = 13;

        private delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32", CharSet = CharSet.Unicode)]
        private static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, int dwThreadId);

        [DllImport("user32")]
        private static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32")]
        private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern IntPtr GetModuleHandle(string lpModuleName);

        private IntPtr _hookHandle;
        // kept in a field so the collector leaves the delegate alive while Windows calls it
        private HookProc _hookProc;
        private SynchronizationContext _installingThread;

        public GlobalKeyboardHook()
        {
            _installingThread = new WindowsFormsSynchronizationContext();
            _hookProc = LowLevelKeyboardProc;
            _hookHandle = SetWindowsHookEx(WH_KEYBOARD_LL, _hookProc, GetModuleHandle(null), 0);
        }

        private IntPtr LowLevelKeyboardProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            // a negative code must go on to the next hook untouched
            if (nCode >= 0)
            {
                LowLevelKeyboardInputEvent data = (LowLevelKeyboardInputEvent)Marshal.PtrToStructure(lParam, typeof(LowLevelKeyboardInputEvent));
                GlobalKeyboardHookEventArgs args = new GlobalKeyboardHookEventArgs(data, (KeyboardState)wParam.ToInt32());
                // posted, so that an exception of a handler stays on the installing thread
                _installingThread.Post(state => KeyboardPressed?.Invoke(this, args), null);
            }
            return CallNextHookEx(_hookHandle, nCode, wParam, lParam);
        }

        public void Dispose()
        {
            if (_hookHandle != IntPtr.Zero)
            {
                UnhookWindowsHookEx(_hookHandle);
                _hookHandle = IntPtr.Zero;
            }
        }
    }
}

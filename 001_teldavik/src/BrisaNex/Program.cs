/*
 * Starts the tray application as a single instance guarded by a named mutex and hands an
 * AppController to the Windows Forms message loop. restartOrExit releases the mutex and, unless
 * told to exit, launches the same executable again.
 */
using teldavik.dns.Config;
using teldavik.dns.Profile;
using teldavik.dns.UI;
using BrisaNex.UI;
using Microsoft.Win32;
using System;
using System.DirectoryServices.ActiveDirectory;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace BrisaNex
{
    static class Program
    {
        private static Mutex _mutex;
        private static string _exePath;

        internal static void restartOrExit(bool doExit) {
            // A mutex can be released only by the thread that acquired it, so this must run on the
            // thread that ran Main.
            _mutex.ReleaseMutex();
            if (!doExit) { 
                Process process = new Process() {
                    StartInfo = {
                        FileName = _exePath
                    }
                };
                process.Start();
            }
        }

        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main()
        {
            _mutex = new Mutex(false, "teldavik.dns.ui.singleton");
            // Waiting up to three seconds instead of failing at once gives an instance that is
            // releasing the mutex in restartOrExit time to finish; on timeout this process returns
            // quietly.
            if (!_mutex.WaitOne(TimeSpan.FromSeconds(3)))
            {
                return;
            }
            _exePath = Application.ExecutablePath;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new AppController());
        }
    }
}

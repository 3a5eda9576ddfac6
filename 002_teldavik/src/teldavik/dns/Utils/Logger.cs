/*
 * Writes timestamped lines to a log file when debug logging is switched on in the registry.
 * Otherwise getInstance returns null, so callers must check before logging. Instances come only
 * from getInstance, which reads HKLM SOFTWARE\TeldaVik\Net\Debug for a per-component switch, a
 * global switch and a log path. Every write takes a named EventWaitHandle, so loggers in different
 * processes append one at a time.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;

namespace teldavik.dns.Utils
{
    public class Logger
    {
        protected StreamWriter _sw;
        protected string _logFilePath = null;
        protected string _logFileName = null;
        protected EventWaitHandle waitHandle;

        protected Logger(string logFilePath, string logFileName)
        {
            _logFilePath = logFilePath;
            _logFileName = logFileName;
            // It starts signaled and auto-resets, so the first WaitOne passes and each Set
            // releases one waiter; the fixed name lets other processes open the same handle.
            waitHandle = new EventWaitHandle(true, EventResetMode.AutoReset, "SHARED_BY_ALL_PROCESSES");
        }
        protected static string AssemblyLoadDirectory()
        {
            UriBuilder uri = new UriBuilder(Assembly.GetEntryAssembly().CodeBase);
            return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
        }

        public string MessageLogLocation
        {
            get { return Path.Combine(_logFilePath, _logFileName); }
        }

        public static Logger getInstance(string regKey = "teldavik", string logFileName = "teldavik.log", string logFilePath = null)
        {
            bool logging = false;
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\\TeldaVik\\Net\\Debug", false);

            if (rk != null)
            {
                int allReleases = 0;
                int thisOne = 0;
                try
                {
                    // A value of 1 in either switch turns logging on; an exception here skips the
                    // path setup, so logFilePath may stay null.
                    allReleases = int.Parse(rk.GetValue("AllReleaseLogging", 0).ToString());
                    thisOne = int.Parse(rk.GetValue(regKey, 0).ToString());
                    String rPath = rk.GetValue("LogFilePath", "").ToString();
                    if (rPath.Length > 0)
                    {
                        logFilePath = rPath;
                    }
                    else
                    {
                        // This user-profile folder applies only when the key exists but
                        // LogFilePath is empty.
                        logFilePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + Path.DirectorySeparatorChar + Path.DirectorySeparatorChar +"teldavik_logs";
                    }

                    Directory.CreateDirectory(logFilePath);

                }
                catch
                {
                    // not needed ignored!
                }
                if (thisOne == 1 || allReleases == 1)
                {
                    logging = true;
                }
            }
            if (logging)
            {
                // Covers a null path left by the caller when the registry block threw before
                // assigning one.
                if (logFilePath == null)
                {
                    logFilePath = SpecialFolder.appDataFolder() + Path.DirectorySeparatorChar + "logs";
                    Directory.CreateDirectory(logFilePath);
                }
                // Example: the default name becomes win-teldavik.log.
                logFileName = "win"+"-"+logFileName;
                return new Logger(logFilePath, logFileName);
            }

            return null;
        }

        public void Info(string message, Exception ex = null)
        {
            Log(message, ex);
        }

        public void Warn(string message, Exception ex = null)
        {
            Log(message, ex);
        }

        public void Critcal(string message, Exception ex = null)
        {
            Log(message, ex);
        }

        protected void Log(string message, Exception ex = null)
        {
            DateTime now = DateTime.Now;
            // The prefix is the culture's short time, then two-digit seconds, then the thread id
            // padded to three digits, so thread 12 gives #012.
            message = now.ToShortTimeString()+":"+now.Second.ToString("00")+" #"+Thread.CurrentThread.ManagedThreadId.ToString("000")+" "+message;
           
            // Blocks while another holder writes; the finally block sets the handle again even if
            // an append throws, so it cannot stay taken.
            waitHandle.WaitOne();
            try
            {
                File.AppendAllText(MessageLogLocation, message + Environment.NewLine);
                if (ex != null)
                {
                    File.AppendAllText(MessageLogLocation, ex.Message + Environment.NewLine);
                }
            }
            finally
            {
                waitHandle.Set();
            }
           

        }

    }
}

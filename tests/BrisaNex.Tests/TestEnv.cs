using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using teldavik.dns.Profile;
using teldavik.dns.Utils;

namespace BrisaNex.Tests
{
    /// <summary>
    /// Puts the client back to a first start between tests and drives its modal dialogs.
    /// test.sh gives the whole run fresh folders for HOME, the registry and the stand-ins' state.
    /// </summary>
    public static class TestEnv
    {
        public static string ConfigFile => SpecialFolder.appDataFolder() + "config.dat";

        /// <summary>
        /// Nulls every static singleton of the client (a static field of its own class's type, or a base's)
        /// and removes the config file and the stand-ins' DNS state.
        /// </summary>
        public static void Reset()
        {
            // the watcher's thread outlives its singleton: it must not answer later tests' DNS changes
            teldavik.dns.DnsWatcher.DnsChangeWatcherWin.getInstance(null).setEnabledEvent(false);
            foreach (Type t in typeof(teldavik.dns.Profile.ProfileManager).Assembly.GetTypes())
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (!f.IsLiteral && !f.IsInitOnly && f.FieldType.IsAssignableFrom(t) && f.FieldType != typeof(object))
                    {
                        f.SetValue(null, null);
                    }
                }
            }
            File.Delete(ConfigFile);
            string state = Environment.GetEnvironmentVariable("STUBS_STATE_DIR");
            if (state != null)
            {
                File.Delete(Path.Combine(state, "dns"));
            }
        }

        /// <summary>
        /// Runs the action on the UI thread once a form of type T is open; gives up after 30 seconds.
        /// </summary>
        public static void WhenShown<T>(Action<T> action) where T : Form
        {
            new Thread(() =>
            {
                for (int i = 0; i < 300; i++)
                {
                    T form = null;
                    try
                    {
                        form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && f.IsHandleCreated);
                    }
                    catch (InvalidOperationException)
                    {
                        // the list changed while it was read
                    }
                    if (form != null)
                    {
                        form.Invoke(new Action(() => action(form)));
                        return;
                    }
                    Thread.Sleep(100);
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Clears the client's singletons and reads the saved config file (and the stand-ins' DNS state) afresh,
        /// as a new process would.
        /// </summary>
        public static ProfileManager Reload()
        {
            string stateFile = Path.Combine(Environment.GetEnvironmentVariable("STUBS_STATE_DIR") ?? "/tmp/teldavik-stubs", "dns");
            byte[] config = File.ReadAllBytes(ConfigFile);
            byte[] state = File.Exists(stateFile) ? File.ReadAllBytes(stateFile) : null;
            Reset();
            File.WriteAllBytes(ConfigFile, config);
            if (state != null)
            {
                File.WriteAllBytes(stateFile, state);
            }
            return ProfileManager.getInstance();
        }

        /// <summary>
        /// Runs the UI thread's message loop, as Application.Run does in the program, until the condition
        /// holds or the seconds are over; the client's watcher and keyboard hook deliver their events there.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int seconds)
        {
            for (int i = 0; i < seconds * 10 && !condition(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(100);
            }
            return condition();
        }

        /// <summary>
        /// Ends what a client a test started leaves behind: mutes its DNS watcher, lets an event it has
        /// already raised run, and hides its icon (with a balloon, which Mono would otherwise close from the
        /// icon's finalizer once the display is gone).
        /// </summary>
        internal static void Stop(AppController app)
        {
            if (app == null)
            {
                return;
            }
            Field<teldavik.dns.DnsWatcher.DnsChangeWatcherWin>(app, "_dnsChangeWatcher").setEnabledEvent(false);
            WaitFor(() => false, 1);
            NotifyIcon icon = Field<NotifyIcon>(app, "_trayIcon");
            if (icon != null)
            {
                icon.Visible = false;
            }
        }

        /// <summary>
        /// A field of the object or of a base class, public or not.
        /// </summary>
        public static T Field<T>(object o, string name)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null)
                {
                    return (T)f.GetValue(o);
                }
            }
            throw new MissingFieldException(o.GetType().Name, name);
        }

        /// <summary>
        /// The named control anywhere on the form.
        /// </summary>
        public static T Ctl<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }
    }
}

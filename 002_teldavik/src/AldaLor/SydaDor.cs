/*
 * Runs as a Windows service that switches DNS settings by age band when it receives custom
 * service-control commands. OnStart gets the DNS config manager singleton and loads the
 * configuration. It restores default DNS when a registry value matches, clears startup-approval
 * entries and starts a one-minute timer whose handler does nothing. OnCustomCommand is a small
 * state machine over cmd1 and cmd2: BECLIENT opens a sequence, 129 or 130 then picks the IP
 * version, other commands set an age offset, and BESERVICE applies them through processCmd and
 * resets both fields.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.Timers;

using teldavik.dns.Config;
using teldavik.dns.Profile;
using teldavik.dns.Service;
using Microsoft.Win32;


namespace AldaLor
{
    public partial class SydaDor : ServiceBase
    {
        DnsConfigManagerWin _dnsConfigManager = null;
        private Timer _timer = null;
        /// <summary>
        /// -1 means no sequence is open, 0 means BECLIENT was seen, and 1 or 2 means 129 or 130
        /// followed it.
        /// </summary>
        protected int cmd1;
        /// <summary>
        /// Age taken as command minus SETDNS0; -1 means none, which processCmd turns into a restore
        /// of the defaults.
        /// </summary>
        protected int cmd2;
        public SydaDor()
        {
            InitializeComponent();

            // The source must exist before eventLog1 can write, and the log and source share one
            // name.
            if (!EventLog.SourceExists("TeldaVik"))
            {
                EventLog.CreateEventSource("TeldaVik","TeldaVik");
            }

            eventLog1.Source = "TeldaVik";
            eventLog1.Log = "TeldaVik";

        }

        protected override void OnStart(string[] args)
        {
            // The cast throws if the returned instance is not a DnsConfigManagerWin.
            _dnsConfigManager = (DnsConfigManagerWin) DnsConfigManagerWin.getInstance(DnsConfigManager.RunMode.Service, null);
            SydaDorConfiguration config = SydaDorConfiguration.getInstance("AldaLor", "public");
            config.loadFromFile("__default__");
            //read regkey
            // HKEY_LOCAL_MACHINE\SOFTWARE\TeldaVik\SydaDor
            //if key ddf exists and if content is 43259
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\TeldaVik\SydaDor",false))
            {
                try
                {
                    // A missing value reads as the fallback 12345, so only an explicit 43259
                    // triggers the restore; any exception is only logged, so startup goes on.
                    if (key != null && key.GetValue("ddf","12345").ToString() == "43259")
                    {
                        eventLog1.WriteEntry("DDF in effect");
                        _dnsConfigManager.restoreDefaultConfiguration(true);
                    }
                }
                catch (Exception e)
                {
                    eventLog1.WriteEntry("DDF err: "+e.Message);
                }
            }

            // -1 in both marks no open sequence; a BESERVICE arriving now still calls
            // processCmd(6, -1), which restores the defaults.
            cmd1 = -1;
            cmd2 = -1;
            
            removeAutostartProtection();
            _timer = new Timer();
            // The interval is in milliseconds, so Elapsed fires every 60 seconds.
            _timer.Interval = 60000;
            _timer.Elapsed += Timer_Elapsed; 
            _timer.Start();
        }

        protected override void OnStop()
        {
            removeAutostartProtection();
            _timer.Stop();
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
        }

        /// <summary>
        /// The service control manager delivers custom commands in the range 128 to 255; the order
        /// BECLIENT, 129/130, age command, BESERVICE builds one request.
        /// </summary>
        protected override void OnCustomCommand(int command)
        {
            base.OnCustomCommand(command);
            if (command == (int)JpDnsService.Commands.BECLIENT)
            {
                 // start message -> reset state;
                cmd1 = 0;
                cmd2 = -1;
                return;
            }  
            // 129 - 128 = 1 and 130 - 128 = 2; the value is stored only right after BECLIENT,
            // otherwise the command is dropped.
            if (command == 129 || command == 130)  // 0x81/0x82
            {
                if (cmd1 == 0)
                {
                    cmd1 = command - 128;
                    return;
                }
            }
            else
            {
                if (command == (int)JpDnsService.Commands.BESERVICE)
                {
                    // cmd1 of 1 (from 129) selects 4; any other value, including 2, 0 or -1,
                    // selects 6.
                    processCmd((cmd1 == 1)?4:6,cmd2); //ip, age
                    cmd1 = -1;
                    cmd2 = -1;
                    return;
                }
                else
                {
                    // Example: a command of SETDNS0 + 12 gives cmd2 = 12, which processCmd maps to
                    // FromYear12.
                    cmd2 = command - (int)JpDnsService.Commands.SETDNS0;
                }
                
            }
         }
        /// <summary>
        /// Opens the HKLM key writable; a missing key is skipped, and any error, such as a missing
        /// value, is swallowed.
        /// </summary>
        private void deleteRegKeysLocalMaschine(string path, string valueName)
        {
            try
            {
                using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(path, true))
                {
                    if (rk != null)
                        rk.DeleteValue(valueName);
                }
            }
            catch (Exception)
            {
                //ignore
            }
        }
        private void removeAutostartProtection()
        {
            deleteRegKeysLocalMaschine(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\Run", "SydaDor");
            deleteRegKeysLocalMaschine(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\Run32", "SydaDor");
        }

        /// <summary>
        /// age -1 restores the defaults; 0, 6, 12 and 16 map to the matching AgeDefinition, and any
        /// other value, such as 99 or 3, falls back to FromYear6.
        /// </summary>
        private void processCmd(int ip_version, int age)
        {
            if (age == -1)
            {
                // The null-conditional skips the restore when OnStart has not created the manager
                // yet.
                _dnsConfigManager?.restoreDefaultConfiguration(false);
                return;
            }
            Profile.AgeDefinition a;
            switch (age)
            {
                case 0: a = Profile.AgeDefinition.FromYear0; break;
                case 6: a = Profile.AgeDefinition.FromYear6; break;
                case 12: a = Profile.AgeDefinition.FromYear12; break;
                case 16: a = Profile.AgeDefinition.FromYear16; break;
                default: a = Profile.AgeDefinition.FromYear6; break;
            }


            // The same name pair used for the configuration load in OnStart is passed here.
            _dnsConfigManager.setDnsForAge(a,"AldaLor","public",eventLog1);
        }
    }
}

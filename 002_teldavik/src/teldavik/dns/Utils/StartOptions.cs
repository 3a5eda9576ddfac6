using System;

using Microsoft.Win32;

namespace teldavik.dns.Utils
{
    internal class StartOptions
    {
        public static void RegisterAsStartup(bool registrationMode, String ExecutablePath)
        {
            RegistryKey kRun = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);

            if (registrationMode)
            {
                // Add the value in the registry so that the application runs at startup
                kRun.SetValue("SydaDor", ExecutablePath);
            }
            else
            {
                // Remove the value from the registry so that the application doesn't start
                kRun.DeleteValue("SydaDor", false);
            }
        }
    }
}

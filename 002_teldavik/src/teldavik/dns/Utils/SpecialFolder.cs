/*
 * Builds the vendor and product data folder and creates it if needed. On Windows it sits under the
 * machine-wide common application data folder, and on macOS or Unix under the user's application
 * data folder.
 */
using System;
using System.IO;


namespace teldavik.dns.Utils
{
    public class SpecialFolder
    {
        public static string appDataFolder(string product = "dns", string vendor = "teldavik")
        {
            Environment.SpecialFolder path = Environment.SpecialFolder.CommonApplicationData;
            if (Environment.OSVersion.Platform == PlatformID.MacOSX || Environment.OSVersion.Platform == PlatformID.Unix)
            {
                path = Environment.SpecialFolder.ApplicationData;
            }


            String appDataPath = Environment.GetFolderPath(path) + Path.DirectorySeparatorChar + vendor + Path.DirectorySeparatorChar + product;
            // lets create directory if it not already exist.
            if (!Directory.Exists(appDataPath))
            {
                Directory.CreateDirectory(appDataPath);
            }
            // The trailing separator lets callers append a file name directly, so the result ends
            // in teldavik, dns and a separator.
            return appDataPath+Path.DirectorySeparatorChar;
        }

    }
}

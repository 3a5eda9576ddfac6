/*
 * Reads string values from one INI file through the Win32 GetPrivateProfileString call.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace teldavik.dns.Utils
{
    public class IniFile
    {
        string Path;
        

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        static extern int GetPrivateProfileString(string Section, string Key,
            string Default, StringBuilder RetVal, int Size, string FilePath);

        public IniFile(string IniPath=null)
        { 
            Path = IniPath;
        }

        public string Read(string Key, string Section, string defaultValue = "")
        {
            var RetVal = new StringBuilder(255);

            // The 255-character buffer holds up to 254 characters plus the terminator; a return of
            // 0 means nothing was copied, so a missing key and an empty value both give
            // defaultValue.
            if (GetPrivateProfileString(Section, Key, "", RetVal, 255, Path) == 0)
            {
                return defaultValue;
            }
            return RetVal.ToString();
        }

    }
}

/*
 * Checks IniFile.Read against a temp file written with a UTF-8 byte-order mark and mixed line
 * endings. One test covers lookups that succeed: section and key names in any case, spaces around
 * a value, quotes, a non-ASCII value, and a value longer than the read buffer. The other covers
 * the default given for a missing key, an empty value, a key in the wrong section and a missing
 * file.
 */
using System;
using System.IO;
using System.Text;
using teldavik.dns.Utils;
using Xunit;

namespace BrisaNex.Tests
{
    /// <summary>
    /// IniFile.Read through kernel32's GetPrivateProfileString (the native stand-in here), as the
    /// unattended admin install reads its file.
    /// </summary>
    public class IniFileTests : IDisposable
    {
        /// <summary>
        /// A new name for each test instance, so the two tests never share a file.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), "ini-" + Guid.NewGuid().ToString("N") + ".ini");

        public IniFileTests()
        {
            // UTF8Encoding(true) writes a byte-order mark before the first section header.
            File.WriteAllText(_file,
                "[teldavik]\n" +
                "pin=1234\n" +
                "AdminPin = 5678 \n" +
                "autostart=\n" +
                "[Profile]\r\n" +
                "age=12\r\n" +
                "dyndomain=\"kind.dyn.example\"\n" +
                "[dyndns]\n" +
                "login=Müller\n" +
                "password=" + new string('x', 300) + "\n", new UTF8Encoding(true));
        }

        public void Dispose()
        {
            File.Delete(_file);
        }

        [Fact]
        public void Read_FindsKeyInItsSection_NamesWithoutCase_ValueTrimmedUnquotedCut()
        {
            IniFile ini = new IniFile(_file);

            Assert.Equal("1234", ini.Read("pin", "teldavik"));
            // Written as "AdminPin = 5678 ", the key is still found under adminPin in the section
            // given in capitals, with the spaces removed.
            Assert.Equal("5678", ini.Read("adminPin", "TELDAVIK"));
            Assert.Equal("12", ini.Read("age", "profile", "0"));
            Assert.Equal("kind.dyn.example", ini.Read("dyndomain", "profile"));
            Assert.Equal("Müller", ini.Read("login", "dyndns"));
            // the reader's buffer holds 255 characters with the closing zero
            Assert.Equal(new string('x', 254), ini.Read("password", "dyndns"));
        }

        [Fact]
        public void Read_GivesTheDefault_ForMissingOrEmptyKey_MissingSection_MissingFile()
        {
            IniFile ini = new IniFile(_file);

            Assert.Equal("1", ini.Read("autologin", "teldavik", "1"));
            // autostart is present but empty, so the default is returned.
            Assert.Equal("1", ini.Read("autostart", "teldavik", "1"));
            // pin exists only under teldavik, not under profile.
            Assert.Equal("0", ini.Read("pin", "profile", "0"));
            Assert.Equal("public", ini.Read("set", "serverset", "public"));
            Assert.Equal("default", new IniFile(_file + ".missing").Read("deinstallSet", "serverset", "default"));
            // With no default given, a missing file gives the empty string.
            Assert.Equal("", new IniFile(_file + ".missing").Read("pin", "teldavik"));
        }
    }
}

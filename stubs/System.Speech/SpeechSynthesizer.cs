// Stand-in for Windows' System.Speech (SAPI) on machines without Windows: SpeechSynthesizer speaks
// with Debian's espeak-ng (a process found on PATH, text on its standard input as UTF-8), in the
// voice of the current UI language as Windows' default voice follows the system's language.
// SpeakAsync returns at once; the texts are spoken one after another.
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;

namespace System.Speech.Synthesis
{
    public sealed class SpeechSynthesizer
    {
        private readonly object _lock = new object();
        private Task _queue = Task.FromResult(0);

        public void SpeakAsync(string textToSpeak)
        {
            lock (_lock)
            {
                _queue = _queue.ContinueWith(t => speak(textToSpeak));
            }
        }

        private static void speak(string text)
        {
            string arguments = "-b 1";
            CultureInfo culture = CultureInfo.CurrentUICulture;
            if (culture.Name != "")
            {
                arguments += " -v " + culture.TwoLetterISOLanguageName;
            }
            ProcessStartInfo info = new ProcessStartInfo("espeak-ng", arguments);
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            using (Process espeak = Process.Start(info))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                espeak.StandardInput.BaseStream.Write(bytes, 0, bytes.Length);
                espeak.StandardInput.Close();
                espeak.WaitForExit();
            }
        }
    }
}

/*
 * Downloads a JSON file from a fixed local URL to a fixed temporary path and parses it as a JSON
 * object. The method returns false whenever it finishes, and download or parse failures surface as
 * exceptions.
 */
using System.IO;
using System.Json;
using System.Net;
using Microsoft.Win32;

namespace teldavik.dns.Config
{
    public class SyncConfiguration
    {
        public SyncConfiguration(){

        }

        public bool testForNewConfiguration()
        {
            var source_url = "http://localhost/teldavik-dns/dnsconfig.current.json";
            var target_file = "/tmp/dnsconfig.1.json";

            using (var webclient = new WebClient())
            {
                webclient.DownloadFile(source_url, target_file);
            }
            var obj = (JsonObject)JsonValue.Parse(System.IO.File.ReadAllText(target_file));
            return false;

        }

    }
}

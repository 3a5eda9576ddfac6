/*
 * Downloads a JSON configuration to a temporary file and parses it; download or parse failures
 * reach the caller.
 */
namespace teldavik.dns.Config
{
    public class SyncConfiguration
    {
        public SyncConfiguration()
        {}

        public bool testForNewConfiguration()
        {
            string url;
            url = "http://localhost/teldavik-dns/dnsconfig.current.json";
            string file = "/tmp/dnsconfig.1.json";

            using (System.Net.WebClient client = new System.Net.WebClient())
            {
                client.DownloadFile(url, file);
            }

            // The cast throws if the document is not a JSON object.
            var jsonObj = (System.Json.JsonObject)System.Json.JsonValue.Parse(System.IO.File.ReadAllText(file));
            return false;
        }
    }
}

/*
 * Moves the saved DNS backup between the config dictionary, keyed by each interface's short name,
 * and the dnsconfig array of a JSON root the caller supplies. Each interface becomes one object
 * with short, name and servers.
 */
using System.Collections.Generic;
using System.Json;

namespace teldavik.dns.Config
{
    /// <summary>
    /// The backup of the machine's own DNS servers per interface, kept inside config.dat.
    /// </summary>
    public class DnsConfiguration
    {
        public Dictionary<string, DnsConfigRow> config = new Dictionary<string, DnsConfigRow>();

        public void loadFromJson(JsonObject objRoot)
        {
            // Clearing first makes a load replace the backup rather than merge into it; a root
            // without dnsconfig leaves the backup empty.
            config.Clear();
            if (!objRoot.ContainsKey("dnsconfig"))
            {
                return;
            }
            foreach (JsonObject o in (JsonArray)objRoot["dnsconfig"])
            {
                DnsConfigRow row = new DnsConfigRow((string)o["short"], (string)o["name"]);
                List<string> servers = new List<string>();
                foreach (JsonValue server in (JsonArray)o["servers"])
                {
                    servers.Add((string)server);
                }
                row.addDnsServer(servers.ToArray());
                // If a short name repeats, the last row read wins.
                config[row.Short] = row;
            }
        }

        public void saveToJson(JsonObject objRoot)
        {
            JsonArray rows = new JsonArray();
            foreach (DnsConfigRow row in config.Values)
            {
                JsonArray servers = new JsonArray();
                foreach (string server in row.DnsServers)
                {
                    servers.Add(server);
                }
                JsonObject o = new JsonObject();
                o.Add("short", row.Short);
                o.Add("name", row.Name);
                o.Add("servers", servers);
                rows.Add(o);
            }
            // The array is added to the root even when config is empty, so a later load finds an
            // empty list.
            objRoot.Add("dnsconfig", rows);
        }
    }
}

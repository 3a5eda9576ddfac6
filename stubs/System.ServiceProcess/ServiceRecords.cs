// Stand-in for the Windows Service Control Manager (System.ServiceProcess) on machines without Windows:
// its database, as files under $STUBS_STATE_DIR/services/ (default folder /tmp/teldavik-stubs/services):
//   <name>         the installed service, "key=value" lines: name, displayname, description, starttype,
//                  account, username, dependson (comma-separated), path (the program that hosts it)
//   <name>.status  while its host runs: "<ServiceControllerStatus> <TCP port on 127.0.0.1> <process id>"
// The host takes one request per connection, a line "command <n>" or "stop", and answers "ok" (or
// "stopped" once it stops) after handling it.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.ServiceProcess
{
    internal static class ServiceRecords
    {
        internal static string Folder
        {
            get
            {
                return Path.Combine(Environment.GetEnvironmentVariable("STUBS_STATE_DIR") ?? "/tmp/teldavik-stubs", "services");
            }
        }

        internal static Dictionary<string, string> Read(string name)
        {
            string file = Path.Combine(Folder, name);
            if (!File.Exists(file))
            {
                return null;
            }
            return File.ReadAllLines(file).Where(l => l.Contains("="))
                .ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1));
        }

        // the name of the installed service that the program at this path hosts
        internal static string FindByPath(string path)
        {
            if (!Directory.Exists(Folder))
            {
                return null;
            }
            foreach (string file in Directory.GetFiles(Folder).Where(f => !f.EndsWith(".status")))
            {
                Dictionary<string, string> r = Read(Path.GetFileName(file));
                if (r.ContainsKey("path") && Path.GetFullPath(r["path"]) == path)
                {
                    return r["name"];
                }
            }
            return null;
        }

        // status and port of a running host; Stopped when none runs (or it died)
        internal static ServiceControllerStatus ReadStatus(string name, out int port)
        {
            port = 0;
            string[] f;
            try
            {
                f = File.ReadAllText(Path.Combine(Folder, name + ".status")).Split(' ');
                System.Diagnostics.Process.GetProcessById(int.Parse(f[2]));
            }
            catch (Exception e) when (e is IOException || e is ArgumentException)
            {
                return ServiceControllerStatus.Stopped;
            }
            port = int.Parse(f[1]);
            return (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), f[0]);
        }

        internal static void WriteStatus(string name, ServiceControllerStatus status, int port)
        {
            Directory.CreateDirectory(Folder);
            string file = Path.Combine(Folder, name + ".status");
            File.WriteAllText(file + ".tmp", status + " " + port + " " + System.Diagnostics.Process.GetCurrentProcess().Id);
            if (File.Exists(file))
            {
                File.Replace(file + ".tmp", file, null);
            }
            else
            {
                File.Move(file + ".tmp", file);
            }
        }
    }
}

// Stand-in for the Windows Service Control Manager (System.ServiceProcess) on machines without Windows:
// ServiceBase.Run hosts the installed service whose recorded path is this program (under the name it was
// installed as), calls OnStart, reports Running and handles the custom commands that ServiceControllers
// send, one at a time in order; a stop request or Ctrl+C calls OnStop, reports Stopped and ends Run.
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;

namespace System.ServiceProcess
{
    public class ServiceBase : Component
    {
        private string _name;
        private TcpListener _listener;
        private bool _stopped;

        public string ServiceName { get; set; }

        protected virtual void OnStart(string[] args)
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnCustomCommand(int command)
        {
        }

        public static void Run(ServiceBase[] services)
        {
            string name = ServiceRecords.FindByPath(Path.GetFullPath(Assembly.GetEntryAssembly().Location));
            if (name == null)
            {
                Console.Error.WriteLine("Cannot start service from the command line or a debugger. A Windows Service must first be installed (using installutil.exe) and then started with the ServerExplorer, Windows Services Administrative tool or the NET START command.");
                return;
            }
            int port;
            if (ServiceRecords.ReadStatus(name, out port) != ServiceControllerStatus.Stopped)
            {
                Console.Error.WriteLine("An instance of the service is already running.");
                return;
            }
            ServiceBase service = services.FirstOrDefault(s => s.ServiceName == name) ?? services[0];
            service.host(name);
        }

        private void host(string name)
        {
            _name = name;
            _listener = new TcpListener(IPAddress.Loopback, 0);
            _listener.Start();
            int port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            ServiceRecords.WriteStatus(_name, ServiceControllerStatus.StartPending, port);
            OnStart(Environment.GetCommandLineArgs().Skip(1).ToArray());
            ServiceRecords.WriteStatus(_name, ServiceControllerStatus.Running, port);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop();
            };
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    if (_stopped)
                    {
                        return;
                    }
                    throw;
                }
                using (client)
                {
                    StreamReader reader = new StreamReader(client.GetStream());
                    StreamWriter writer = new StreamWriter(client.GetStream());
                    string request = reader.ReadLine() ?? "";
                    if (request == "stop")
                    {
                        writer.WriteLine("ok");
                        writer.Flush();
                        client.Close();
                        stop();
                        return;
                    }
                    if (request.StartsWith("command "))
                    {
                        bool done = false;
                        lock (this)
                        {
                            if (!_stopped)
                            {
                                OnCustomCommand(int.Parse(request.Substring(8)));
                                done = true;
                            }
                        }
                        writer.WriteLine(done ? "ok" : "stopped");
                        writer.Flush();
                    }
                }
            }
        }

        private void stop()
        {
            lock (this)
            {
                if (_stopped)
                {
                    return;
                }
                _stopped = true;
                ServiceRecords.WriteStatus(_name, ServiceControllerStatus.StopPending, ((IPEndPoint)_listener.LocalEndpoint).Port);
                OnStop();
                File.Delete(Path.Combine(ServiceRecords.Folder, _name + ".status"));
                _listener.Stop();
            }
        }
    }
}

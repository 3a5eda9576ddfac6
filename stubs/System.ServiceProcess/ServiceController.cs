// Stand-in for the Windows Service Control Manager (System.ServiceProcess) on machines without Windows:
// ServiceController reads an installed service's status and sends its host custom commands and stop
// requests over the local channel (see ServiceRecords.cs).
using System.ComponentModel;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace System.ServiceProcess
{
    public class ServiceController : Component
    {
        private string _name;

        public ServiceController(string name)
        {
            _name = name;
        }

        public ServiceControllerStatus Status
        {
            get
            {
                int port;
                return status(out port);
            }
        }

        public void ExecuteCommand(int command)
        {
            send("command " + command);
        }

        public void Stop()
        {
            send("stop");
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus)
        {
            while (Status != desiredStatus)
            {
                Thread.Sleep(250);
            }
        }

        private ServiceControllerStatus status(out int port)
        {
            if (ServiceRecords.Read(_name) == null)
            {
                throw new InvalidOperationException("Service " + _name + " was not found on computer '.'.");
            }
            return ServiceRecords.ReadStatus(_name, out port);
        }

        private void send(string request)
        {
            int port;
            string reply = null;
            if (status(out port) == ServiceControllerStatus.Running)
            {
                try
                {
                    using (TcpClient client = new TcpClient("127.0.0.1", port))
                    {
                        StreamWriter writer = new StreamWriter(client.GetStream());
                        writer.WriteLine(request);
                        writer.Flush();
                        reply = new StreamReader(client.GetStream()).ReadLine();
                    }
                }
                catch (Exception e) when (e is IOException || e is SocketException)
                {
                }
            }
            if (reply != "ok")
            {
                throw new InvalidOperationException("Cannot control " + _name + " service on computer '.'.");
            }
        }
    }

    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4
    }
}

using System.ServiceProcess;

namespace AldaLor
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
            {
                new SydaDor()
            };

            ServiceBase.Run(ServicesToRun);
        }
    }
}

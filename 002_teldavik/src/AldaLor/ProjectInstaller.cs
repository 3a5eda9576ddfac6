/*
 * Marked RunInstaller so install tools pick it up; the designer part configures the service.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace AldaLor
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }
    }
}

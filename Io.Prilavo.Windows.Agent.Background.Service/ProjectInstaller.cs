/*
 * Registers the Windows service at install time, then starts it as soon as installation completes.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Io.Prilavo.Windows.Agent.Background.Service
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
            // Starting the service in AfterInstall brings it up without a reboot, even though it
            // is also set to start automatically.
            this.AfterInstall += ServiceInstaller_AfterInstall;
        }
        private void ServiceInstaller_AfterInstall(object sender, InstallEventArgs e)
        {
            // Uses the installer's own ServiceName, so the controller always targets the service
            // that was just registered.
            using (ServiceController sc = new ServiceController(this.serviceInstaller1.ServiceName))
            {
                sc.Start();
            }
        }
    }
}

using System.Configuration.Install;
using System.ServiceProcess;

namespace cynora
{
    /// <summary>
    /// Found by the installer tool through RunInstaller(true). It installs the service named
    /// cynora under LocalSystem with automatic start, and makes it depend on audiosrv so the
    /// audio service starts first.
    /// </summary>
    [System.ComponentModel.RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private System.ComponentModel.IContainer components;
        private ServiceProcessInstaller serviceProcessInstaller1;
        private ServiceInstaller cynoraInstaller1;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            serviceProcessInstaller1 = new ServiceProcessInstaller();
            cynoraInstaller1 = new ServiceInstaller();

            // serviceProcessInstaller1

            serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
            serviceProcessInstaller1.Password = null;
            serviceProcessInstaller1.Username = null;

            // cynoraInstaller1

            cynoraInstaller1.Description = "Controls the RALMEDEX APO";
            cynoraInstaller1.DisplayName = "RALMEDEX APO Service";
            cynoraInstaller1.ServiceName = "cynora";
            cynoraInstaller1.ServicesDependedOn = new string[] { "audiosrv" };
            cynoraInstaller1.StartType = ServiceStartMode.Automatic;

            // ProjectInstaller

            Installers.AddRange(new Installer[] {
                        this.serviceProcessInstaller1,
                        this.cynoraInstaller1});
        }
        #endregion
    }
}

/*
 * Registers the service during installation. The RunInstaller attribute exposes this class, which
 * adds a LocalSystem process installer and a manual-start service installer whose names come from
 * Engine.AML.
 */
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install ;
using System.ServiceProcess;
using Belririo.AML.Engine;

namespace Belririo.AML.ServerService
{
	[RunInstaller(true)]
	public class ServiceInstaller : System.Configuration.Install.Installer
	{
		private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
		private System.ServiceProcess.ServiceInstaller serviceInstaller1;

		public ServiceInstaller()
		{
			InitializeComponent();
		}
		
		protected override void OnAfterInstall(System.Collections.IDictionary savedStates)
		{
			base.OnAfterInstall (savedStates);
		}

		private void InitializeComponent()
		{
            this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();
            // 
            // serviceProcessInstaller1
            // 
            this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            // 
            // serviceInstaller1
            //
            this.serviceInstaller1.DisplayName = Engine.AML.ServiceDisplayName;
            this.serviceInstaller1.ServiceName = Engine.AML.ServiceName;
            this.serviceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Manual;

            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
																					this.serviceProcessInstaller1,
                                                                                    this.serviceInstaller1});
		}
	}
}

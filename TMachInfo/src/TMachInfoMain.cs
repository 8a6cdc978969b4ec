using System.Collections.Generic;
using System.Management;
using TMachInfo;
using System.ServiceProcess;
using System.Configuration.Install;
using System.ComponentModel;
using System.Configuration;

namespace TMachInfo
{
    /// <summary>
    /// The work runs on its own thread so OnStart returns to the service manager at once.
    /// </summary>
    public class TMachInfoService : ServiceBase
    {

        public const string S_SERVICE_NAME = "TSS Machine Information Service";
        private System.Threading.Thread m_ThreadEngine;
        private System.ComponentModel.IContainer components = null;
        
        public TMachInfoService()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            // Prevents a second engine thread if OnStart runs again on the same instance.
            if (m_ThreadEngine == null)
            {
                m_ThreadEngine = new System.Threading.Thread(CThreadProc.Run);
                m_ThreadEngine.Start();
            }
        }

        /// <summary>
        /// Signals the engine, then loops: sleep 1 s, then wait up to 1 s for the stopped event,
        /// until either the event is set or the thread ends. No overall limit applies. Three more
        /// seconds of sleep follow.
        /// </summary>
        protected override void OnStop()
        {
            if ((m_ThreadEngine != null) && m_ThreadEngine.IsAlive)
            {
                // Signal the thread to stop
                CThreadProc.m_MRE_RequestStop.Set();

                // Give it a few secs to complete gracefully
                while (m_ThreadEngine.IsAlive)
                {
                    System.Threading.Thread.Sleep(1000);

                    // Wait wait for up to 1sec for signal that its done
                    System.Threading.ManualResetEvent[] MRE_List = new System.Threading.ManualResetEvent[] { CThreadProc.m_MRE_Stopped };
                    if (System.Threading.WaitHandle.WaitAll(MRE_List, 1000, true) == true)
                    {
                        // Good to go,  Exit out
                        break;
                    }
                }

                System.Threading.Thread.Sleep(3000);
            }
        }



        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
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
            components = new System.ComponentModel.Container();
            this.ServiceName = "Service1";
        }

        #endregion
    }

}


namespace TMachInfo
{
    /// <summary>
    /// Installs the service as "TMachInfo" under the LocalService account with automatic start.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private System.ComponentModel.IContainer components = null;
        private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
        private System.ServiceProcess.ServiceInstaller serviceInstaller1;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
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
            this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();
            // 
            // serviceProcessInstaller1
            // 
            this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalService;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            // 
            // serviceInstaller1
            // 
            this.serviceInstaller1.Description = "Solvimex Machine Info Service";
            this.serviceInstaller1.DisplayName = "TMachInfo";
            this.serviceInstaller1.ServiceName = "TMachInfo";
            this.serviceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller1,
            this.serviceInstaller1});

        }

        #endregion
 

        public ProjectInstaller()
        {
            InitializeComponent();   
        }
        
    }
}

/*
 * Runs the AML engine as a Windows service. Main hands one AMLService to ServiceBase.Run, and the
 * constructor takes the service name from Engine.AML and enables pause and continue. OnStart
 * configures file logging before it initialises the engine from the application folder. Pause
 * stops the engine, continue restarts it, and OnStop disposes it.
 */
#define DEBUG

using System;
using System.ServiceProcess;
using System.ServiceProcess.Design;
using System.ComponentModel;
using System.Configuration.Install;
using Belririo.AML.Engine;

namespace Belririo.AML.ServerService
{
	public class AMLService : ServiceBase
	{
        /// <summary>
        /// Prefix added to every log message this class writes.
        /// </summary>
        private static string			m_strNameOfProduct	= "AML";
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public AMLService()
		{
			// This call is required by the Windows.Forms Component Designer.
			InitializeComponent();
		}

		// The main entry point for the process
		static void Main()
		{
			System.ServiceProcess.ServiceBase[] ServicesToRun;
	
			// Only this one service is hosted in the process, and Run does not return until the
			// service control manager stops it.
			ServicesToRun = new System.ServiceProcess.ServiceBase[] { new AMLService() };

			System.ServiceProcess.ServiceBase.Run(ServicesToRun);
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();

            this.ServiceName = Engine.AML.ServiceName;
            this.CanPauseAndContinue = true;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only an explicit Dispose releases the designer container; the finalizer path skips
			// managed objects.
			if( disposing )
			{
				if ( components != null ) 
					components.Dispose();
			}

			base.Dispose( disposing );
		}

		/// <summary>
		/// Set things in motion so your service can do its work.
		/// </summary>
        protected override void OnStart(string[] args)
        {
            try
            {
                // Logging is set up first, so the start messages and any failure from Init go to a
                // new file named Service_ plus a yyyyMMddhhmmss stamp.
                Belririo.Logger.Logger.SetFileLogTo(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, 
                    "Service_" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".log"), 
                    Belririo.Logger.LogLevel.All);
                // Log cleanup is scheduled for 04:00 on the start day and repeats daily, with a
                // one-day age limit.
                Belririo.Logger.Logger.CleanUpAt =
                    new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 4, 0, 0);
                Belririo.Logger.Logger.CleanUpInterval =
                    new TimeSpan(1, 0, 0, 0, 0);
                Belririo.Logger.Logger.CleanUpOlderThan =
                    new TimeSpan(1, 0, 0, 0, 0);

                Logger.Logger.LogMessage(Logger.LogLevel.Error, m_strNameOfProduct + " Service - starting service");

                Logger.Logger.LogMessage(Logger.LogLevel.Error, m_strNameOfProduct + " Service - starting service : create service [" + Engine.AML.ConfigFile + "]");

                Logger.Logger.LogMessage(Logger.LogLevel.Error, m_strNameOfProduct + " Service - Application path is set to: " + AppDomain.CurrentDomain.BaseDirectory);

                Engine.AML.Init(AppDomain.CurrentDomain.BaseDirectory);

                Logger.Logger.LogMessage(Logger.LogLevel.Error, m_strNameOfProduct + " Service - starting service : create service [done]");
            }
            catch (Exception ex)
            {
                // The exception is logged but not rethrown, so OnStart returns normally and the
                // service control manager treats the service as started even if Init failed.
                Logger.Logger.LogMessage(Logger.LogLevel.Error, m_strNameOfProduct + " Service - starting service : " + ex.Message);

                Logger.Logger.LogMessage(Logger.LogLevel.Error, m_strNameOfProduct + " Service - starting service : " + ex.StackTrace);
            }
        }

		/// <summary>
		/// Stop this service.
		/// </summary>
        protected override void OnStop()
        {
            Logger.Logger.LogMessage(Logger.LogLevel.Error, m_strNameOfProduct + " Service - stoping service : [start]");

            // A stop that completes writes both the start and done lines around the engine
            // disposal.
            Engine.AML.Dispose();

            Logger.Logger.LogMessage(Logger.LogLevel.Error, m_strNameOfProduct + " Service - stoping service : [done]");
        }

        protected override void OnPause()
        {
            // Pausing stops the engine rather than suspending the process; OnContinue restarts it
            // with StartEngine.
            Engine.AML.StopEngine();
            base.OnPause();
        }

        protected override void OnContinue()
        {
            Engine.AML.StartEngine();
            base.OnContinue();
        }
	}
}

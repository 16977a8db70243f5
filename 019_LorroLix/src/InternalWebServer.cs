/*
 * Runs a standalone web server host that starts a plain HTTP server and an SSL server over one web
 * root, taking the ports and root path from the command line. Main stores these settings in static
 * fields, calls Init, and blocks in a Windows Forms loop until the form closes, then calls
 * StopServer. Init starts each server not yet running and shares one two-minute timer that calls
 * back into Init until both report started. All changes to the shared server and flag fields
 * happen while holding LockingObject.
 */
using System;
using System.IO;
using System.Threading;
using WebSvrASP;
using Belririo.Logger;
using Belririo.Security.Cryptography;
using Belririo.Win32;
using Microsoft.Win32;

namespace LorroLix
{
    internal class InternalWebServer
    {
        #region Members

        /// <summary>
        /// Both server fields are null until the matching StartServer call succeeds, and are set
        /// back to null on failure or after a successful stop.
        /// </summary>
        private static ServerClass m_oServer = null;
        private static ServerClass m_oServerSSL = null;

        /// <summary>
        /// One retry timer serves both servers. It is created by whichever start fails first and
        /// disposed only once both flags are true.
        /// </summary>
        private static Timer m_oRestart = null;

        private static int m_nPort;
        private static int m_nSSLPort;
        private static string m_strWebRoot;

        /// <summary>
        /// A flag is also set to true when its port disables that server, so the retry logic treats
        /// a disabled server as done.
        /// </summary>
        private static bool m_bStarted = false;
        private static bool m_bStartedSSL = false;

        private static object LockingObject = new Object();

        #endregion

        #region Constructor

        private InternalWebServer() { }

        #endregion

        #region Init, StopServer

        /// <summary>
        /// Matches the Timer callback signature so the restart timer can call Init directly; the
        /// state argument is ignored.
        /// </summary>
        public static void Init(object o)
        {
            Init();
        }

        public static void Init()
        {
            if (m_bStarted == false)
            {
                Monitor.Enter(LockingObject);
                try
                {
                    // A port of zero or less skips the plain server. For example, arguments "0 443
                    // www" start only the SSL server.
                    if (m_nPort > 0)
                    {
                        m_oServer = new ServerClass();
                        m_oServer.InitComponent("<WEBSVRASP_LICENSE_KEY>");
                        m_oServer.Port = m_nPort;
                        m_oServer.DefaultDirectory = m_strWebRoot;

                        // Uploads go to an "Uploads" folder under the web root; CreateDirectory
                        // does nothing if the folder already exists.
                        string strUploadPath = m_strWebRoot + Path.DirectorySeparatorChar + "Uploads";
                        Directory.CreateDirectory(strUploadPath);
                        m_oServer.UploadDir = strUploadPath;
                        
                        if (m_oServer.StartServer() != true)
                        {
                            m_bStarted = false;

                            Logger.LogMessage(LogLevel.Important, "Engine: Web server cannot be started (" + m_oServer.LastError + "). The Engine will try it again in a 2 minutes.");

                            m_oServer = null;

                            if (m_oRestart == null)
                            {
                                // Fires after 120000 ms and then every 120000 ms (two minutes),
                                // re-entering Init, which retries only the servers whose flag is
                                // still false.
                                m_oRestart = new Timer(Init, null, 120000, 120000);
                            }
                        }
                        else
                        {
                            Logger.LogMessage(LogLevel.Important, "Engine: Web server started at " + DateTime.Now + " using port " + m_oServer.Port + " with " + m_oServer.DefaultDirectory + " as a web server's root directory");

                            // The timer is kept while the SSL server is still pending, because the
                            // same timer also retries SSL.
                            if ((m_oRestart != null) && (m_bStartedSSL == true))
                            {
                                m_oRestart.Dispose();
                                m_oRestart = null;
                            }

                            m_bStarted = true;
                        }
                    }
                    else
                    {
                        m_bStarted = true;
                    }
                }
                finally
                {
                    Monitor.Exit(LockingObject);
                }
            }

            if (m_bStartedSSL == false)
            {
                Monitor.Enter(LockingObject);
                try
                {
                    // Unlike the plain port, zero still attempts SSL; only a negative SSL port
                    // disables it.
                    if (m_nSSLPort >= 0)
                    {
                        string strKeyFile = null;
                        try
                        {
                            // Reads the key password from the registry. A null key, a missing
                            // value or a bad password throws into the catch below, which leaves
                            // strKeyFile null.
                            RegistryKey oKey = RegistryKeys.GetApplicationLocalMachineRoot("AML");
                            strKeyFile = (string)oKey.GetValue("SSLKeyPass");

                            // When a .pfx bundle exists, its certificate and key are written out
                            // as ServerCert.cer and ServerKey.pem, overwriting older copies, so
                            // InitSSL always reads the PEM pair.
                            if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "ServerKey.pfx") == true)
                            {
                                PKCS12 oPKCS12 = new PKCS12(AppDomain.CurrentDomain.BaseDirectory + "ServerKey.pfx", strKeyFile);
                                File.Copy(oPKCS12.CertificateFileName, AppDomain.CurrentDomain.BaseDirectory + "ServerCert.cer", true);
                                File.Copy(oPKCS12.KeyFileName, AppDomain.CurrentDomain.BaseDirectory + "ServerKey.pem", true);
                            }
                            else
                            {
                                // Without a .pfx, the object is built from the existing
                                // certificate and key pair only so that its constructor runs with
                                // the password; a failure lands in the catch.
                                PKCS12 oPKCS12 = new PKCS12(AppDomain.CurrentDomain.BaseDirectory + "ServerCert.cer", AppDomain.CurrentDomain.BaseDirectory + "ServerKey.pem", strKeyFile);
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.LogMessage(LogLevel.Important, "Engine: The password for SSL is invalid. Check the password in the registry on position 'LOCAL_MACHINE\\Software\\Belririo\\AML\\SSLKeyPass'. The Engine will try it start again in a 2 minutes. (" + e.Message + ")");
                            strKeyFile = null;
                        }

                        m_oServerSSL = new ServerClass();
                        m_oServerSSL.InitSSL(AppDomain.CurrentDomain.BaseDirectory + "ServerKey.pem", AppDomain.CurrentDomain.BaseDirectory + "ServerCert.cer", strKeyFile);
                        m_oServerSSL.InitComponent("<WEBSVRASP_LICENSE_KEY>");
                        m_oServerSSL.Port = m_nSSLPort;
                        m_oServerSSL.DefaultDirectory = m_strWebRoot;

                        // A null password counts as a failure even if the key files load, so the
                        // server is not started without a confirmed password. LastError is logged
                        // before the reference is cleared.
                        if ((strKeyFile == null) || m_oServerSSL.StartServer() != true)
                        {
                            m_bStartedSSL = false;

                            Logger.LogMessage(LogLevel.Important, "Engine: Web server with SSL cannot be started (" + m_oServerSSL.LastError + "). The Engine will try it again in a 2 minutes.");

                            m_oServerSSL = null;

                            if (m_oRestart == null)
                            {
                                m_oRestart = new Timer(Init, null, 120000, 120000);
                            }
                        }
                        else
                        {
                            Logger.LogMessage(LogLevel.Important, "Engine: Web server with SSL started at " + DateTime.Now + " using port " + m_oServerSSL.Port + " with " + m_oServerSSL.DefaultDirectory + " as a web server's root directory");

                            if ((m_oRestart != null) && (m_bStarted == true))
                            {
                                m_oRestart.Dispose();
                                m_oRestart = null;
                            }

                            m_bStartedSSL = true;
                        }
                    }
                    else
                    {
                        m_bStartedSSL = true;
                        // The finally block still releases the lock on this early return.
                        return;
                    }
                }
                finally
                {
                    Monitor.Exit(LockingObject);
                }
            }
        }

        public static void StopServer()
        {
            Monitor.Enter(LockingObject);

            try
            {
                // Disposing the timer stops further retries. The field itself is not cleared here.
                if (m_oRestart != null)
                {
                    m_oRestart.Dispose();
                }

                // A server's flag and reference are cleared only when its StopServer call returns
                // true; otherwise both keep their values.
                if (m_bStarted == true && m_oServer != null && m_oServer.StopServer() == true)
                {
                    Logger.LogMessage(LogLevel.Important, "Engine: Web server was stopped at " + DateTime.Now + " (port: " + m_oServer.Port + ")");

                    m_bStarted = false;
                    m_oServer = null;
                }

                if (m_bStartedSSL == true && m_oServerSSL != null && m_oServerSSL.StopServer() == true)
                {
                    Logger.LogMessage(LogLevel.Important, "Engine: Web server with SSL was stopped at " + DateTime.Now + " (port: " + m_oServerSSL.Port + ")");

                    m_bStartedSSL = false;
                    m_oServerSSL = null;
                }
            }
            finally
            {
                Monitor.Exit(LockingObject);
            }
        }

        #endregion

        #region Main

        /// <summary>
        /// The single-threaded apartment is needed for the Windows Forms message loop started
        /// below.
        /// </summary>
        [STAThread]
        private static void Main(String[] aParams) {
            try {
            // Expects the arguments in the order plain port, SSL port, web root. A missing or
            // non-numeric argument throws, and the outer catch logs it.
            m_nPort = Int32.Parse(aParams[0]);
            m_nSSLPort = Int32.Parse(aParams[1]);
            // GetFullPath makes a relative root absolute against the current directory, so the
            // upload path and the logged root are absolute.
            m_strWebRoot = Path.GetFullPath(aParams[2]);

                try {
                    // Errors while setting up the log file are ignored so the servers still start.
                    Logger.SetFileLogTo(AppDomain.CurrentDomain.BaseDirectory + "WebServer.log", LogLevel.Speech);
            }
                    catch {}
            
            Init();

            // Blocks until the form closes, then stops both servers.
            System.Windows.Forms.Application.Run(new Form2());

            StopServer();
            }
            catch(Exception e) {
                Logger.LogMessage(LogLevel.Important, "The internal server failed with an error: " + e.Message + "\n" + e.StackTrace);
        }
        }

        #endregion
    }
}

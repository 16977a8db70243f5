/*
 * Starts and stops a bundled web server executable, used only when IIS is not configured. Init
 * launches it with the first configured HTTP and HTTPS ports and the web root, and only when no
 * earlier process is still running. StopServer kills the process and forgets it, and Restart runs
 * the two in order.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Belririo
{
	namespace AML
	{
		namespace Engine
		{
			internal class InternalWebServer
			{
				private InternalWebServer(){}

				private static string m_strPath = Path.GetFullPath(
					Path.Combine(AML.ApplicationPath, "LorroLix.exe"));
				private static Process m_oProcess = null;

				public static void Init()
				{
					if (!AML.Instance.UseIIS && ((m_oProcess == null) 
						|| m_oProcess.HasExited))
					{
						// A missing port is passed as -1. Example: HTTP ports {8080} and no SSL
						// ports give the arguments 8080 -1 "<web root>". The server is not started
						// when neither port is positive or when the web root directory is missing.
						int nHTTPPort = AML.Instance.WebServerPorts.Length>0 
							? AML.Instance.WebServerPorts[0] 
							: -1;
						int nHTTPSPort = AML.Instance.WebServerSSLPorts.Length>0 
							? AML.Instance.WebServerSSLPorts[0] 
							: -1;
						if ((nHTTPPort > 0) || (nHTTPSPort > 0))
						{
							if (Directory.Exists(FullPathToWebserverRoot))
							{
								m_oProcess = System.Diagnostics.Process.Start(m_strPath,
									nHTTPPort.ToString() + ' ' 
									+ nHTTPSPort + " \"" 
									+ FullPathToWebserverRoot + "\"");
							}
						}
					}
				}

				public static void StopServer()
				{
					// Any failure to kill is swallowed, including the case where no process was
					// ever started. The handle is cleared in every case.
					try
					{
						m_oProcess.Kill();
					}
					catch(Exception oException)
					{
						oException.GetType();
					}
					m_oProcess = null;
				}

				public static void Restart()
				{
					StopServer();

					Init();
				}

				public static string FullPathToWebserverRoot
				{
					get
					{
						return Path.GetFullPath(Path.Combine(AML.ApplicationPath, 
							AML.Instance.WebRootDirectory));
					}
				}
			}
		}
	}
}

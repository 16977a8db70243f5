using System;

using System.Reflection;
using System.Collections;

namespace Catonet
{
	/// <summary>
	/// Summary description for CCatoServer.
	/// </summary>
	public class CCatoServer : System.MarshalByRefObject
	{
		public CCatoServer()
		{
		}

		/// <summary>
		/// Entry point for each request. It makes sure the app host exists and hands the request
		/// over. After the first failure the cached server is cleared and creation is tried again.
		/// On the second failure an HTML error page with the message is written to the response,
		/// and the stack trace is sent to the trace listeners.
		/// </summary>
		public void ProcessRequest(object ServerObject, object RequestObject, object ResponseObject) 
		{										
			int cnt = 0;
			while(true)
			{
				try
				{
					CatonetApp.CreateAppHost(ServerObject);
					CatonetApp.m_netServer.ProcessNetRequest(ServerObject, RequestObject, ResponseObject);
					break;
				}
				catch(Exception e)
				{											  
					Exception e2 = e;

					// Clearing the cached server lets CreateAppHost build a new one on the retry,
					// presumably.
					CatonetApp.m_netServer = null;
					cnt++;
					if(cnt<2)
						continue;

					object TMPOBJ;
					TMPOBJ = ResponseObject;
					TMPOBJ.GetType().InvokeMember("Write", BindingFlags.InvokeMethod, null, ResponseObject, new object[] { "<html><body><H1>Error while executing .NET page</H1>" });
					TMPOBJ.GetType().InvokeMember("Write", BindingFlags.InvokeMethod, null, ResponseObject, new object[] { "<p>Internal error <b>" + System.Security.SecurityElement.Escape(e2.Message) + "</b></p>" });
					System.Diagnostics.Trace.WriteLine("Stack trace: " + e2.StackTrace);
					TMPOBJ.GetType().InvokeMember("Write", BindingFlags.InvokeMethod, null, ResponseObject, new object[] { "<hr>" });
					TMPOBJ.GetType().InvokeMember("Write", BindingFlags.InvokeMethod, null, ResponseObject, new object[] { "</body></html>" });
					CatonetApp.m_netServer = null;
				}
				break;
			}
		}

		public void SetLicense(string LicenseKey)
		{	  
		}

		/// <summary>
		/// Ends the whole process through the VB runtime, not only this object.
		/// </summary>
		public void TerminateProgram()
		{
			Microsoft.VisualBasic.CompilerServices.ProjectData.EndApp();
		}

		public override object InitializeLifetimeService() 
		{
			object lease = null;
			return lease;
		}
	}
}

/*
 * Runs one host request through the ASP.NET runtime and blocks until it ends. ProcessNetRequest
 * resets a manual-reset event and loads the shared DotNetRequest worker with the host's server,
 * request and response objects. It then passes the worker to HttpRuntime.ProcessRequest. The
 * worker's EndOfRequest later calls SignalFinishRequest, which sets the event and releases the
 * waiting call. The worker and the event are single fields, so one instance serves one request at
 * a time.
 */
using System;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.Hosting;
using System.Reflection;

namespace Catonet
{
	/// <summary>
	/// Summary description for DotNETServer.
	/// </summary>
	public class DotNETServer : System.MarshalByRefObject
	{
		private bool m_end;
		private DotNetRequest m_worker;
		private System.Threading.ManualResetEvent m_waitEvent;

		[DllImport("kernel32", EntryPoint = "WaitForSingleObject", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
		public static extern int WaitForSingleObject(int hHandle, int dwMilliseconds);

		[DllImport("kernel32", EntryPoint = "CreateEventA", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
		public static extern int CreateEvent(int lpEventAttributes, int bManualReset, int bInitialState, int lpName);

		[DllImport("kernel32", EntryPoint = "CloseHandle", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
		public static extern int CloseHandle(int hObject);
	
		[DllImport("kernel32", EntryPoint = "SetEvent", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
		public static extern int SetEvent(int hEvent);
	
		[DllImport("kernel32", EntryPoint = "ResetEvent", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
		public static extern int ResetEvent(int hEvent);

		public void ProcessNetRequest(object ServerObject, object RequestObject, object ResponseObject) 
		{																 
			// At most two tries. If the worker's app domain was unloaded, a fresh worker is built
			// and the request runs once more. A second unload ends the loop without waiting, and
			// other exceptions go to the caller.
			int cnt = 1;
			while(cnt<=2)
			{
				try
				{
					// The reset has to come before the hand-off, or a Set left over from the last
					// request would let WaitOne return at once.
					m_waitEvent.Reset();
					m_worker.InitClass(this, ServerObject, RequestObject, ResponseObject);
					if( m_worker.DebugOn )
						m_worker.TTrace("[New request for] " + (string)RequestObject.GetType().InvokeMember("RequestPage", BindingFlags.GetProperty, null, RequestObject, null));
					m_end = false;
					HttpRuntime.ProcessRequest(m_worker);
					m_waitEvent.WaitOne();
					break;
				}
				catch(AppDomainUnloadedException)
				{
					m_worker = new DotNetRequest();
				}
				cnt ++;
			}
		}
		
		/// <summary>
		/// A null lease keeps this remoted object alive for as long as the process runs.
		/// </summary>
		public override object InitializeLifetimeService() 
		{
			object lease = null;
			return lease;
		}

		public void SignalFinishRequest()
		{
			m_end = true;
			m_waitEvent.Set();
		}

		public DotNETServer()
		{
			m_worker = new DotNetRequest();

			// Manual-reset event, initially unsignalled.
			m_waitEvent = new System.Threading.ManualResetEvent(false);
		}
	}
}

/*
 * Acts as the worker request that the ASP.NET runtime queries and writes to, mapping each call
 * onto late-bound members of the host's server, request and response objects through reflection.
 * InitClass has to run before each request, since every override reads the objects it stores.
 * Request data comes from host properties such as RequestPage and Protocol, or from server
 * variables through GetSvrVar. Status, headers and bytes go out through host members such as Code,
 * AddHeader and WriteEx. EndOfRequest hands control back to the waiting DotNETServer, and when the
 * server's LogLevel is 2 each call is traced to a log file.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Reflection;
using System.IO;
using System.Text;
using Microsoft.VisualBasic;

namespace Catonet
{
	/// <summary>
	/// Summary description for DotNetRequest.
	/// </summary>
	public class DotNetRequest : System.Web.Hosting.SimpleWorkerRequest
	{
		/// <summary>
		/// The host server, request and response objects, replaced on each InitClass call and used
		/// only through reflection.
		/// </summary>
		private object m_server;
		private object m_request;
		private object m_response;
		private bool m_debugOn;
		private DotNETServer m_parent;

		internal bool DebugOn
		{
			get{ return m_debugOn; }
		}

		/// <summary>
		/// The base is given an empty page, an empty query and no output writer; the overrides
		/// below supply the request data and send output through the host instead.
		/// </summary>
		internal DotNetRequest()
			:base(string.Empty, string.Empty, null)
		{
		}

		internal void InitClass(DotNETServer Parent, object Server, object Request, object Response)
		{
			m_parent = Parent;
			m_server = Server;
			m_request = Request;
			m_response = Response;
			// Tracing is on only when LogLevel is exactly 2, and the cast needs the property to
			// return a boxed int.
			m_debugOn = (((int)Server.GetType().InvokeMember("LogLevel", System.Reflection.BindingFlags.GetProperty, null, Server, null)) == 2);
		}

		/// <summary>
		/// Reads a server variable from the host request. It gives an empty string for LOGON_USER,
		/// for a null item and for any exception, so a failed lookup yields an empty value rather
		/// than an error.
		/// </summary>
		private string GetSvrVar(string VarName)
		{
			string ret;
			switch(VarName)
			{
				case "LOGON_USER":
					ret = "";
					break;
				default:
					try
					{
						Object varValue;
						Object varType;
						varType=VariantType.Error;

						// ServerVariables is fetched twice: once to find the collection's type and
						// once as the target of its Item call.
						varValue = m_request.GetType().InvokeMember("ServerVariables", BindingFlags.GetProperty, null, m_request, null).GetType().InvokeMember("Item", BindingFlags.InvokeMethod, null, m_request.GetType().InvokeMember("ServerVariables", BindingFlags.GetProperty, null, m_request, null), new object[] {VarName});
						
						// A null item or a host object counts as an Object variant. A non-null
						// object is unwrapped through its Value property, while anything else is
						// cast straight to string.
						if (Information.VarType(varValue) == VariantType.Object)
						{
							if (varValue == null)
							{
								ret="";
							} 
							else 
							{
								// The boxed VariantType.Error is passed as the single index
								// argument of Value.
								ret = (string)varValue.GetType().InvokeMember("Value", BindingFlags.GetProperty, null, varValue, new object[] {varType});
							}
						}
						else
						{
							ret = (string)varValue;
						}
					}
					catch( Exception )
					{
						ret = "";
					}
					break;
			}
			if( m_debugOn )
				TTrace("Request SERVERVARIABLE "+VarName+" value=[" + ret + "]");
			return ret;
		}

		/// <summary>
		/// Called by the runtime when the page is done. It cancels the host response's default
		/// processing, then signals the parent, which releases DotNETServer.ProcessNetRequest from
		/// its wait.
		/// </summary>
		public override void EndOfRequest()
		{
			if( m_debugOn )
			{
				TTrace("::EndOfRequest");
				TTrace("==============================================");
			}
			m_response.GetType().InvokeMember("CancelDefaultProcessing", BindingFlags.SetProperty, null, m_response, new object[] {true});
			m_parent.SignalFinishRequest();
		}

		public override void FlushResponse(bool finalFlush)
		{
			if( m_debugOn )
				TTrace("::FlushResponse");
			
			// The host response is flushed on every call, whether or not finalFlush is set.
			m_response.GetType().InvokeMember("Flush", BindingFlags.InvokeMethod, null, m_response, null);
		}
		
		public override string GetHttpVersion()
		{
			if( m_debugOn )
				TTrace("::GetHttpVersion");
			string ret = (string)m_request.GetType().InvokeMember("Protocol", BindingFlags.GetProperty, null, m_request, null);
			return ret;
		}

		public override string GetLocalAddress()
		{
			if( m_debugOn )
				TTrace("::GetLocalAddress");
			string ret = GetSvrVar("LOCAL_ADDR");
			return ret;
		}

		public override int GetLocalPort()
		{
			if( m_debugOn )
				TTrace("::GetLocalPort");
			// The port comes from the host server object, not from a server variable.
			int ret = (int)m_server.GetType().InvokeMember("Port", BindingFlags.GetProperty, null, m_server, null);
			return ret;
		}

		public override string GetRemoteAddress()
		{
			string ret;
			string TMPVAL;

			TMPVAL = (string)GetSvrVar("REMOTE_ADDR");
			if( m_debugOn )
				TTrace("::GetRemoteAddress::" + TMPVAL );
			ret = TMPVAL;
			return ret;
		}

		public override string GetRawUrl()
		{
			if( m_debugOn )
				TTrace("::GetRawUrl");
			string ret = GetSvrVar("URL");
			return ret;
		}

		public override string GetHttpVerbName()
		{
			string ret;
			string TMPVAL;

			TMPVAL = (string)m_request.GetType().InvokeMember("RequestType", BindingFlags.GetProperty, null, m_request, null);
			if( m_debugOn )
				TTrace("::GetHttpVerbName::" + TMPVAL);
			ret = TMPVAL;
			return ret;
		}


		public override string GetUriPath()
		{
			string ret;
			string TMPVAL;

			// Both the URI path and the file path are taken from the host's RequestPage.
			TMPVAL = (string)m_request.GetType().InvokeMember("RequestPage", BindingFlags.GetProperty, null, m_request, null);
			if( m_debugOn )
				TTrace("::GetUriPath::" + TMPVAL);
			ret = TMPVAL;
			return ret;
		}

		public override void SendStatus(int statusCode, string statusDescription)
		{
			if( m_debugOn )
				TTrace("::SendStatus " + Convert.ToString(statusCode));
			// Only the numeric code is passed on; statusDescription is not given to the host.
			m_response.GetType().InvokeMember("Code", BindingFlags.SetProperty, null, m_response, new object[] { statusCode });
		}

		public override int GetRemotePort()
		{
			if( m_debugOn )
				TTrace("::GetRemotePort");
			// REMOTE_PORT must hold a decimal number; an empty string from GetSvrVar makes
			// Convert.ToInt32 throw FormatException.
			int ret = Convert.ToInt32(GetSvrVar("REMOTE_PORT"));
			return ret;
		}

		public override string GetQueryString()
		{
			if( m_debugOn )
				TTrace("::GetQueryString");
			string ret = GetSvrVar("QUERY_STRING");
			return ret;
		}

		public override void SendUnknownResponseHeader(string name, string value)
		{
			if( m_debugOn )
				TTrace("::SendUnknownResponseHeader::" + name + " [" + value + "]");
			m_response.GetType().InvokeMember("AddHeader", BindingFlags.InvokeMethod, null, m_response, new object[] {name, value});
		}

		public override void SendKnownResponseHeader(int index, string value)
		{			
			string header;

			// Some known headers go to host properties instead of AddHeader: content type,
			// connection, cache control and location, as named in the traces. Content length adds
			// nothing at all.
			if(index == 12)
			{
				if( m_debugOn )
					TTrace("::SendKnownResponseHeader::ContentType");
				m_response.GetType().InvokeMember("ContentType", BindingFlags.SetProperty, null, m_response, new object[] {value});
			}
			else if(index == 1)
			{
				if( m_debugOn )
					TTrace("::SendKnownResponseHeader::Connection");
				// Only the value Close, compared without regard to case, turns off keep-alive; any
				// other Connection value is dropped.
				if(Strings.StrComp(value,"Close",Microsoft.VisualBasic.CompareMethod.Text )==0)
					m_response.GetType().InvokeMember("KeepConnection", BindingFlags.SetProperty, null, m_response, new object[] {false});
			}
			else if(index == 11)
			{
				if( m_debugOn )
					TTrace("::SendKnownResponseHeader::ContentLength");
			}
			else if(index == 0)
			{
				if( m_debugOn )
					TTrace("::SendKnownResponseHeader::CacheControl");
				m_response.GetType().InvokeMember("CacheControl", BindingFlags.SetProperty, null, m_response, new object[] {value});
			}
			else if(index == 23)
			{
				if( m_debugOn )
					TTrace("::SendKnownResponseHeader::HeaderLocation");
				// A Location header also sets status 302 on the host response, overwriting any
				// code set earlier.
				m_response.GetType().InvokeMember("Code", BindingFlags.SetProperty, null, m_response, new object[] { 302 });
				m_response.GetType().InvokeMember("AddHeader", BindingFlags.InvokeMethod, null, m_response, new object[] {"Location", value});
			}
			else
			{
				// Every other index is turned back into its header name and added as a plain
				// header.
				header = HttpWorkerRequest.GetKnownResponseHeaderName(index);
				if( m_debugOn )
					TTrace("::SendKnownResponseHeader::" + header + " [" + value + "]");
				m_response.GetType().InvokeMember("AddHeader", BindingFlags.InvokeMethod, null, m_response, new object[] {header, value});
			}
		}

		public override string MapPath(string path)
		{
			string ret;
			ret = (string)m_server.GetType().InvokeMember("MapVirtualPath", BindingFlags.InvokeMethod, null, m_server, new object[] { path });
			// Only one trailing backslash is removed, so C:\web\ becomes C:\web.
			if(ret.EndsWith("\\"))
			{
				// Delete trailing "\"
				ret = ret.Remove(ret.Length -1, 1);
			}
			if( m_debugOn )
				TTrace("::MapPath::" + ret + " [" + path + "]");
			return ret;
		}

		public override void CloseConnection()
		{
			if( m_debugOn )
				TTrace("::CloseConnection");
			m_response.GetType().InvokeMember("KeepConnection", BindingFlags.SetProperty, null, m_response, new object[] { false });
		}

		public override void SendCalculatedContentLength(int contentLength)
		{
			if( m_debugOn )
				TTrace("::SendCalculatedContentLength");
			// The length goes to the host's ReserveSpace rather than out as a header;
			// SendKnownResponseHeader adds no header for index 11.
			m_response.GetType().InvokeMember("ReserveSpace", BindingFlags.InvokeMethod, null, m_response, new object[] {contentLength});
		}

		public override bool IsEntireEntityBodyIsPreloaded()
		{
			if( m_debugOn )
				TTrace("::IsEntireEntityBodyIsPreloaded");
			// Reporting the whole body as preloaded means the runtime takes it from
			// GetPreloadedEntityBody.
			bool ret = true;
			return ret;
		}

		public override int ReadEntityBody(byte[] buffer, int size)
		{
			if( m_debugOn )
				TTrace("::ReadEntityBody");
			int ret = 0;
			byte[] byteBuffer;
			byteBuffer = (byte[])m_request.GetType().InvokeMember("BinaryRead", BindingFlags.InvokeMethod, null, m_request, new object[] { size });
			buffer = (byte[])byteBuffer;
			return ret;
		}

		public override string GetAppPath()
		{
			string ret;
			string TMPVAL;
			// The application root is fixed at "/" for every request.
			TMPVAL = "/";
			if( m_debugOn )
				TTrace("::GetAppPath::" + TMPVAL);
			ret = TMPVAL;
			return ret;
		}

		public override string GetAppPathTranslated()
		{
			string ret;
			string TMPVAL;
			TMPVAL = base.GetAppPathTranslated();
			if( m_debugOn )
				TTrace("::GetAppPathTranslated::" + TMPVAL);
			ret = TMPVAL;
			return ret;
		}

		public override long GetBytesRead()
		{
			if( m_debugOn )
				TTrace("::GetBytesRead");
			long ret = base.GetBytesRead();
			return ret;
		}

		public override string GetFilePath()
		{
			string ret;
			string TMPVAL;

			TMPVAL = (string)m_request.GetType().InvokeMember("RequestPage", BindingFlags.GetProperty, null, m_request, null);
			if( m_debugOn )
				TTrace("::GetFilePath::" + TMPVAL);
			ret = TMPVAL;
			return ret;
		}

		public override string GetKnownRequestHeader(int index)
		{
			string ret;

			// Common headers map to named properties of the host request, while index 25 and the
			// default case go through server variables.
			switch(index)
			{
				case 25:
					ret = GetSvrVar("HTTP_COOKIE");
					break;
				case 11:
					ret = Convert.ToString(m_request.GetType().InvokeMember("RequestLength", BindingFlags.GetProperty, null, m_request, null));
					break;
				case 12:
					ret = (string)m_request.GetType().InvokeMember("ContentType", BindingFlags.GetProperty, null, m_request, null);
					break;
				case 39:
					ret = (string)m_request.GetType().InvokeMember("UserAgent", BindingFlags.GetProperty, null, m_request, null);
					break;
				case 20:
					ret = (string)m_request.GetType().InvokeMember("Accept", BindingFlags.GetProperty, null, m_request, null);
					break;
				case 22:
					ret = (string)m_request.GetType().InvokeMember("AcceptEncoding", BindingFlags.GetProperty, null, m_request, null);
					break;
				case 1:
					ret = (string)m_request.GetType().InvokeMember("ConnectionType", BindingFlags.GetProperty, null, m_request, null);
					break;
				case 36:
					ret = (string)m_request.GetType().InvokeMember("Refferer", BindingFlags.GetProperty, null, m_request, null);
					break;
				default:
					if( m_debugOn )
						TTrace("Unknown request header");
					// Builds the CGI-style variable name, so If-Modified-Since becomes
					// If_Modified_Since and then HTTP_IF_MODIFIED_SINCE.
					ret = HttpWorkerRequest.GetKnownRequestHeaderName(index);
					ret = ret.Replace("-","_");
					ret = GetSvrVar("HTTP_" + ret.ToUpper());
					break;
			}
			if( m_debugOn )
				TTrace("::GetKnownRequestHeader::" + ret + " [" + Convert.ToString(index) + "-" + HttpWorkerRequest.GetKnownRequestHeaderName(index) + "]");
			return ret;
		}

		public override string GetPathInfo()
		{
			if( m_debugOn )
				TTrace("::GetPathInfo");
			string ret = base.GetPathInfo();
			return ret;
		}

		public override byte[] GetPreloadedEntityBody()
		{
			byte[] ret;
			string TMPVAL;

			TMPVAL = (string)m_request.GetType().InvokeMember("Body", BindingFlags.GetProperty, null, m_request, null);
			if( m_debugOn )
				TTrace("::GetPreloadedEntityBody::" + TMPVAL);
			// The body comes as one character a byte (Latin-1), so every byte is given back as it came.
			ret = System.Text.Encoding.GetEncoding(28591).GetBytes(TMPVAL);
			return ret;
		}

		public override string GetProtocol()
		{
			if( m_debugOn )
				TTrace("::GetProtocol");
			string ret = base.GetProtocol();
			return ret;
		}

		public override byte[] GetQueryStringRawBytes()
		{
			if( m_debugOn )
				TTrace("::GetQueryStringRawBytes");
			byte[] ret = base.GetQueryStringRawBytes();
			return ret;
		}

		public override string GetRemoteName()
		{
			if( m_debugOn )
				TTrace("::GetRemoteName");
			string ret = base.GetRemoteName();
			return ret;
		}

		/// <summary>
		/// There is no trace here, because GetSvrVar logs the lookup itself.
		/// </summary>
		public override string GetServerVariable(string name)
		{
			string ret;
			ret = GetSvrVar(name);
			return ret;
		}

		public override bool IsSecure()
		{
			if( m_debugOn )
				TTrace("::IsSecure");
			// A missing HTTPS variable gives an empty string and so false; on, On and ON all give
			// true.
			bool ret = ((GetSvrVar("HTTPS").ToUpper()=="ON") ? true : false);
			return ret;
		}

		public override string GetFilePathTranslated()
		{
			string ret;
			string TMPVAL;

			// The translated file path comes from the host request's DefaultResponseFile, not from
			// MapPath.
			TMPVAL = (string)m_request.GetType().InvokeMember("DefaultResponseFile", BindingFlags.GetProperty, null, m_request, null);
			if( m_debugOn )
				TTrace("::GetFilePathTranslated::" + TMPVAL);
			ret = TMPVAL;
			return ret;
		}

		public override int GetRequestReason()
		{
			int ret;
			int TMPVAL;
			TMPVAL = base.GetRequestReason();
			if( m_debugOn )
				TTrace("::GetRequestReason::" + Convert.ToString(TMPVAL));
			ret = TMPVAL;
			return ret;
		}

		public override string GetServerName()
		{
			string ret;
			string TMPVAL;
			TMPVAL = base.GetServerName();
			if( m_debugOn )
				TTrace("::GetServerName::" + TMPVAL);
			ret = TMPVAL;
			return ret;
		}

		public override string GetUnknownRequestHeader(string name)
		{
			string ret;
			ret = base.GetUnknownRequestHeader(name);
			if( m_debugOn )
				TTrace("::GetUnknownRequestHeader::" + ret + " [" + name + "]");
			return ret;
		}

		public override bool HeadersSent()
		{
			bool ret;
			bool TMPVAL;
			TMPVAL = base.HeadersSent();
			if( m_debugOn )
				TTrace("::HeadersSent::" + Convert.ToString(TMPVAL));
			ret = TMPVAL;
			return ret;
		}

		public override void SendResponseFromFile(string filename, long offset, long length)
		{
			if( m_debugOn )
				TTrace("::SendResponseFromFile " + filename);
			// The offset and length given by the runtime are forwarded unchanged, together with
			// the file name, to the host's WriteFileEx.
			m_response.GetType().InvokeMember("WriteFileEx", BindingFlags.InvokeMethod, null, m_response, new object[] {filename, offset, length});
		}

		public override void SendResponseFromMemory(byte[] data, int length)
		{
			if( m_debugOn )
				TTrace("::SendResponseFromMemory");
			// The runtime's buffer may be longer than the data in it: only length bytes are sent.
			m_response.GetType().InvokeMember("WriteEx", BindingFlags.
				InvokeMethod, null, m_response, new object[] {data, length});
		}

		public override bool IsClientConnected()
		{
			if( m_debugOn )
				TTrace("::IsClientConnected");
			bool ret = base.IsClientConnected();
			return ret;
		}

		public override string[][] GetUnknownRequestHeaders()
		{
			if( m_debugOn )
				TTrace("::GetUnknownRequestHeaders");
			string[][] ret = base.GetUnknownRequestHeaders();
			return ret;
		}

		public override long GetUrlContextID()
		{
			if( m_debugOn )
				TTrace("::GetUrlContextID");
			long ret = base.GetUrlContextID();
			return ret;
		}

		/// <summary>
		/// Appends one timestamped, tab-separated line per call, opening and closing the log each
		/// time. Errors while writing are swallowed, so tracing cannot break a request.
		/// </summary>
		internal void TTrace(String s)
		{
			if( m_debugOn )
			{
				try
				{
					// The file name is appended to DefaultDirectory with no separator added, so
					// that value has to end with one for the log to land inside the directory.
					TextWriter texto = File.AppendText(m_server.GetType().InvokeMember("DefaultDirectory",BindingFlags.GetProperty,null,m_server,null) + "websvr.net.log");
					texto.WriteLine(DateAndTime.Now + "|" + "\t" + s);
					texto.Flush();
					texto.Close();
				}
				catch( Exception )
				{
				}
			}
		}

	}
}

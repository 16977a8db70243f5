// Stand-in for the outside web server component's request object (COM), as Catonet's DotNetRequest
// reads it by late binding. It crosses into the ASP.NET domain, so it is a MarshalByRefObject.
namespace WebSvrASP
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Net;
	using System.Text;

	public class ServerRequest : MarshalByRefObject, IRequest
	{
		// Bytes kept as they came: one char per byte.
		private static readonly Encoding m_oLatin1 = Encoding.GetEncoding(28591);

		private ServerClass m_oServer;
		private string m_strRequestType;
		private string m_strRawUrl;
		private string m_strRequestPage;
		private string m_strQueryString;
		private string m_strProtocol;
		private Dictionary<string, string> m_oHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private byte[] m_aBody = new byte[0];
		private int m_nBodyRead = 0;
		private ServerVariableCollection m_oServerVariables = new ServerVariableCollection();

		/// <summary>
		/// Reads one request from the connection; null when the client has closed it.
		/// </summary>
		internal static ServerRequest Read(Stream oInput, ServerClass oServer, IPEndPoint oLocal, IPEndPoint oRemote)
		{
			string strLine = ReadLine(oInput);
			// Empty lines before a request are allowed between kept-alive requests.
			while (strLine != null && strLine.Length == 0)
			{
				strLine = ReadLine(oInput);
			}
			if (strLine == null)
			{
				return null;
			}
			string[] aParts = strLine.Split(' ');
			if (aParts.Length != 3)
			{
				throw new InvalidDataException("Bad request line: " + strLine);
			}
			ServerRequest oRequest = new ServerRequest();
			oRequest.m_oServer = oServer;
			oRequest.m_strRequestType = aParts[0].ToUpperInvariant();
			oRequest.m_strRawUrl = aParts[1];
			oRequest.m_strProtocol = aParts[2];
			while ((strLine = ReadLine(oInput)) != null && strLine.Length > 0)
			{
				int nColon = strLine.IndexOf(':');
				if (nColon > 0)
				{
					string strName = strLine.Substring(0, nColon).Trim();
					string strValue = strLine.Substring(nColon + 1).Trim();
					string strOld;
					oRequest.m_oHeaders[strName] = oRequest.m_oHeaders.TryGetValue(strName, out strOld) ? strOld + ", " + strValue : strValue;
				}
			}
			if (strLine == null)
			{
				return null;
			}

			int nLength = oRequest.RequestLength;
			if (nLength > 0)
			{
				oRequest.m_aBody = new byte[nLength];
				int nRead = 0;
				while (nRead < nLength)
				{
					int n = oInput.Read(oRequest.m_aBody, nRead, nLength - nRead);
					if (n <= 0)
					{
						return null;
					}
					nRead += n;
				}
			}

			int nQuery = oRequest.m_strRawUrl.IndexOf('?');
			string strPath = (nQuery < 0) ? oRequest.m_strRawUrl : oRequest.m_strRawUrl.Substring(0, nQuery);
			oRequest.m_strQueryString = (nQuery < 0) ? "" : oRequest.m_strRawUrl.Substring(nQuery + 1);
			strPath = Uri.UnescapeDataString(strPath).Replace('\\', '/');
			// A path that climbs out of the web root is refused (RequestPage stays null).
			if (strPath.StartsWith("/") && Array.IndexOf(strPath.Split('/'), "..") < 0)
			{
				oRequest.m_strRequestPage = strPath;
			}

			oRequest.SetServerVariables(oLocal, oRemote);
			return oRequest;
		}

		private static string ReadLine(Stream oInput)
		{
			StringBuilder oLine = new StringBuilder();
			int nByte;
			while ((nByte = oInput.ReadByte()) >= 0)
			{
				if (nByte == '\n')
				{
					return oLine.ToString().TrimEnd('\r');
				}
				if (oLine.Length > 65536)
				{
					throw new InvalidDataException("Request line too long");
				}
				oLine.Append((char)nByte);
			}
			return null;
		}

		private void SetServerVariables(IPEndPoint oLocal, IPEndPoint oRemote)
		{
			string strHost = Header("Host");
			if (strHost != null && strHost.LastIndexOf(':') > strHost.LastIndexOf(']'))
			{
				strHost = strHost.Substring(0, strHost.LastIndexOf(':'));
			}
			m_oServerVariables.Add("WEBSvr/ASP (managed stand-in)", "SERVER_SOFTWARE");
			m_oServerVariables.Add(strHost != null ? strHost : oLocal.Address.ToString(), "SERVER_NAME");
			m_oServerVariables.Add(m_oServer.Port.ToString(), "SERVER_PORT");
			m_oServerVariables.Add(m_strProtocol, "SERVER_PROTOCOL");
			m_oServerVariables.Add(m_strRequestType, "REQUEST_METHOD");
			m_oServerVariables.Add(m_strRawUrl, "URL");
			m_oServerVariables.Add(m_strRequestPage, "PATH_INFO");
			m_oServerVariables.Add(m_strRequestPage == null ? null : DefaultResponseFile, "PATH_TRANSLATED");
			m_oServerVariables.Add(m_strQueryString, "QUERY_STRING");
			m_oServerVariables.Add(oLocal.Address.ToString(), "LOCAL_ADDR");
			m_oServerVariables.Add(oRemote.Address.ToString(), "REMOTE_ADDR");
			m_oServerVariables.Add(oRemote.Address.ToString(), "REMOTE_HOST");
			m_oServerVariables.Add(oRemote.Port.ToString(), "REMOTE_PORT");
			m_oServerVariables.Add(m_oServer.IsSecure ? "on" : "off", "HTTPS");
			m_oServerVariables.Add(ContentType, "CONTENT_TYPE");
			m_oServerVariables.Add(RequestLength.ToString(), "CONTENT_LENGTH");
			foreach (KeyValuePair<string, string> oHeader in m_oHeaders)
			{
				m_oServerVariables.Add(oHeader.Value, "HTTP_" + oHeader.Key.ToUpperInvariant().Replace('-', '_'));
			}
		}

		private string Header(string strName)
		{
			string strValue;
			return m_oHeaders.TryGetValue(strName, out strValue) ? strValue : null;
		}

		/// <summary>
		/// HTTP/1.1 keeps the connection unless the client says close; HTTP/1.0 only when asked.
		/// </summary>
		internal bool KeepAlive
		{
			get
			{
				string strConnection = Header("Connection");
				if (m_strProtocol == "HTTP/1.1")
				{
					return strConnection == null || strConnection.IndexOf("close", StringComparison.OrdinalIgnoreCase) < 0;
				}
				return strConnection != null && strConnection.IndexOf("keep-alive", StringComparison.OrdinalIgnoreCase) >= 0;
			}
		}

		/// <summary>
		/// Saves every file sent in a multipart/form-data body into strUploadDir under its own
		/// file name, as pages that upload files expect.
		/// </summary>
		internal void SaveUploads(string strUploadDir)
		{
			string strContentType = ContentType;
			if (strContentType == null || strContentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase) == false)
			{
				return;
			}
			int nBoundary = strContentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
			if (nBoundary < 0)
			{
				return;
			}
			string strBoundary = "--" + strContentType.Substring(nBoundary + 9).Split(';')[0].Trim('"', ' ');
			string strBody = m_oLatin1.GetString(m_aBody);
			int nPart = strBody.IndexOf(strBoundary);
			while (nPart >= 0)
			{
				int nStart = nPart + strBoundary.Length;
				int nNext = strBody.IndexOf("\r\n" + strBoundary, nStart);
				if (nNext < 0)
				{
					break;
				}
				int nData = strBody.IndexOf("\r\n\r\n", nStart);
				if (nData >= 0 && nData < nNext)
				{
					string strHeaders = strBody.Substring(nStart, nData - nStart);
					int nName = strHeaders.IndexOf("filename=\"", StringComparison.OrdinalIgnoreCase);
					if (nName >= 0)
					{
						nName += 10;
						string strFileName = strHeaders.Substring(nName, strHeaders.IndexOf('"', nName) - nName);
						strFileName = strFileName.Substring(strFileName.LastIndexOfAny(new char[] { '/', '\\' }) + 1);
						if (strFileName.Length > 0)
						{
							nData += 4;
							File.WriteAllBytes(Path.Combine(strUploadDir, strFileName), m_oLatin1.GetBytes(strBody.Substring(nData, nNext - nData)));
						}
					}
				}
				nPart = nNext + 2;
			}
		}

		#region Members that Catonet reads

		public string RequestType { get { return m_strRequestType; } }
		public string RequestPage { get { return m_strRequestPage; } }
		public string Protocol { get { return m_strProtocol; } }
		public string ContentType { get { return Header("Content-Type"); } }
		public string UserAgent { get { return Header("User-Agent"); } }
		public string Accept { get { return Header("Accept"); } }
		public string AcceptEncoding { get { return Header("Accept-Encoding"); } }
		public string ConnectionType { get { return Header("Connection"); } }
		public string Refferer { get { return Header("Referer"); } }
		public Collection ServerVariables { get { return m_oServerVariables; } }

		public int RequestLength
		{
			get
			{
				int nLength;
				return Int32.TryParse(Header("Content-Length"), out nLength) ? nLength : 0;
			}
		}

		public string Body
		{
			get { return m_oLatin1.GetString(m_aBody); }
		}

		/// <summary>
		/// The file the request names, under the server's DefaultDirectory.
		/// </summary>
		public string DefaultResponseFile
		{
			get { return m_oServer.MapVirtualPath(m_strRequestPage); }
		}

		/// <summary>
		/// The next Count bytes of the body, fewer at its end.
		/// </summary>
		public object BinaryRead(int Count)
		{
			int nCount = Math.Max(0, Math.Min(Count, m_aBody.Length - m_nBodyRead));
			byte[] aRead = new byte[nCount];
			Array.Copy(m_aBody, m_nBodyRead, aRead, 0, nCount);
			m_nBodyRead += nCount;
			return aRead;
		}

		public string MapPath(string InPath)
		{
			return m_oServer.MapVirtualPath(InPath);
		}

		#endregion
	}
}

// Stand-in for the outside web server component's response object (COM), as Catonet's
// CCatoServer and DotNetRequest call it by late binding. It crosses into the ASP.NET domain, so it
// is a MarshalByRefObject. The response is buffered and sent whole once the request is handled.
namespace WebSvrASP
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Text;

	public class ServerResponse : MarshalByRefObject, IResponse
	{
		private MemoryStream m_oBody = new MemoryStream();
		private List<KeyValuePair<string, string>> m_oHeaders = new List<KeyValuePair<string, string>>();
		private int m_nCode = 200;
		private string m_strContentType = "text/html";
		private string m_strCacheControl = null;
		private bool m_bKeepConnection = true;
		private bool m_bCancelDefaultProcessing = false;

		#region Members that Catonet calls

		public int Code
		{
			get { return m_nCode; }
			set { m_nCode = value; }
		}

		public string ContentType
		{
			get { return m_strContentType; }
			set { m_strContentType = value; }
		}

		public string CacheControl
		{
			get { return m_strCacheControl; }
			set { m_strCacheControl = value; }
		}

		public bool KeepConnection
		{
			get { return m_bKeepConnection; }
			set { m_bKeepConnection = value; }
		}

		/// <summary>
		/// Set by a handler that has produced the whole response itself.
		/// </summary>
		public bool CancelDefaultProcessing
		{
			get { return m_bCancelDefaultProcessing; }
			set { m_bCancelDefaultProcessing = value; }
		}

		public void Write(object Content)
		{
			byte[] aBytes = (Content is byte[]) ? (byte[])Content : Encoding.UTF8.GetBytes(Convert.ToString(Content));
			m_oBody.Write(aBytes, 0, aBytes.Length);
		}

		/// <summary>
		/// Writes at most MaxLen bytes (or characters' bytes) of Content.
		/// </summary>
		public void WriteEx(object Content, int MaxLen)
		{
			byte[] aBytes = (Content is byte[]) ? (byte[])Content : Encoding.UTF8.GetBytes(Convert.ToString(Content));
			m_oBody.Write(aBytes, 0, Math.Min(aBytes.Length, MaxLen));
		}

		public void WriteFileEx(string FileName, int Offset, int Length)
		{
			WriteFileEx(FileName, (long)Offset, (long)Length);
		}

		/// <summary>
		/// Writes Length bytes of the file from Offset; a negative Length writes to its end.
		/// </summary>
		public void WriteFileEx(string FileName, long Offset, long Length)
		{
			using (FileStream oFile = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				oFile.Seek(Offset, SeekOrigin.Begin);
				long nLeft = (Length < 0) ? oFile.Length - Offset : Length;
				byte[] aBuffer = new byte[65536];
				int nRead;
				while (nLeft > 0 && (nRead = oFile.Read(aBuffer, 0, (int)Math.Min(aBuffer.Length, nLeft))) > 0)
				{
					m_oBody.Write(aBuffer, 0, nRead);
					nLeft -= nRead;
				}
			}
		}

		public void AddHeader(string Name, string Value)
		{
			m_oHeaders.Add(new KeyValuePair<string, string>(Name, Value));
		}

		/// <summary>
		/// Nothing to push yet: the buffered response goes out whole when the request is done.
		/// </summary>
		public void Flush()
		{
		}

		public void ReserveSpace(int ResponseSpace)
		{
			if (ResponseSpace > m_oBody.Capacity)
			{
				m_oBody.Capacity = ResponseSpace;
			}
		}

		#endregion

		internal void SendError(int nCode)
		{
			m_nCode = nCode;
			m_strContentType = "text/html";
			m_oBody.SetLength(0);
			Write("<html><body><h1>" + nCode + " " + System.Web.HttpWorkerRequest.GetStatusDescription(nCode) + "</h1></body></html>");
		}

		/// <summary>
		/// Writes the status line, the headers and (except for HEAD) the body.
		/// </summary>
		internal void Send(Stream oOutput, bool bHeadOnly, bool bKeepConnection)
		{
			StringBuilder oHead = new StringBuilder();
			oHead.Append("HTTP/1.1 ").Append(m_nCode).Append(' ').Append(System.Web.HttpWorkerRequest.GetStatusDescription(m_nCode)).Append("\r\n");
			oHead.Append("Server: WEBSvr/ASP (managed stand-in)\r\n");
			oHead.Append("Date: ").Append(DateTime.UtcNow.ToString("r")).Append("\r\n");
			if (m_strContentType != null)
			{
				oHead.Append("Content-Type: ").Append(m_strContentType).Append("\r\n");
			}
			if (m_strCacheControl != null)
			{
				oHead.Append("Cache-Control: ").Append(m_strCacheControl).Append("\r\n");
			}
			foreach (KeyValuePair<string, string> oHeader in m_oHeaders)
			{
				oHead.Append(oHeader.Key).Append(": ").Append(oHeader.Value).Append("\r\n");
			}
			oHead.Append("Content-Length: ").Append(m_oBody.Length).Append("\r\n");
			oHead.Append("Connection: ").Append(bKeepConnection ? "keep-alive" : "close").Append("\r\n\r\n");
			byte[] aHead = Encoding.ASCII.GetBytes(oHead.ToString());
			oOutput.Write(aHead, 0, aHead.Length);
			if (bHeadOnly == false)
			{
				m_oBody.WriteTo(oOutput);
			}
			oOutput.Flush();
		}

		#region Members nobody calls

		public void WriteFile(string FileName) { throw new NotSupportedException(); }
		public void WriteImageFile(string ImageFileName) { throw new NotSupportedException(); }
		public void Redirect(string NewPage) { throw new NotSupportedException(); }
		public void WriteMemBytes(int MemoryPtr, int MemorySize) { throw new NotSupportedException(); }
		public void AddCookie(string Name, string Value, int Expires, string Path, string Domain) { throw new NotSupportedException(); }
		public void AppendToLog(string Data) { throw new NotSupportedException(); }
		public void BinaryWrite(object Data) { throw new NotSupportedException(); }
		public void Clear() { throw new NotSupportedException(); }
		public void End() { throw new NotSupportedException(); }
		public void WritePart(int StartIndex, int EndIndex) { throw new NotSupportedException(); }

		#endregion
	}
}

// Stands in for the coclass QuaviTia.solmenixSmtpComClass of the outside SMTP client component (COM).
// A ComImport class cannot be created under Mono, so the original declaration,
// 001_QuaviTia/src/solmenixSmtpComClass.cs, is left out of the build and this managed class of the
// same full name is built into Interop.QuaviTia in its place.
//
// There is no DNS lookup here: every message goes to one relay on this machine, named by the
// environment variable QUAVITIA_SMTP_RELAY as "host" or "host:port" (unset: localhost, port 25).
// Only the members the engine's Transmitter uses do work; the other interface members throw
// NotImplementedException.
namespace QuaviTia
{
	using System;
	using System.IO;
	using System.Net.Sockets;
	using System.Runtime.InteropServices;
	using System.Text;

	public class solmenixSmtpComClass : IwodSmtpCom, solmenixSmtpCom, _IwodSmtpComEvents_Event
	{
		/// <summary>
		/// Name of the environment variable that names the relay, "host" or "host:port".
		/// </summary>
		public const string RelaySetting = "QUAVITIA_SMTP_RELAY";
		private const string DefaultRelayHost = "localhost";
		private const int DefaultRelayPort = 25;
		private const int ProgressChunk = 8192;

		// Body characters are bytes 0 to 255 (see Belririo.Convert.ByteArray2String), sent unchanged.
		private static readonly Encoding m_oLatin1 = Encoding.GetEncoding(28591);

		private string m_strLicenseKey;
		private int m_nTimeout = 60;
		private bool m_bBlocking = true;
		private string m_strMailFrom = "";
		private string m_strMailTo = "";
		private string m_strMyHostname;
		private SmtpMessage m_oMessage = new SmtpMessage();

		private TcpClient m_oClient;
		private NetworkStream m_oStream;
		private StreamReader m_oReader;
		private string m_strLastReply;

		public event _IwodSmtpComEvents_ProgressEventHandler Progress;

		#region Properties the engine sets
		/// <summary>
		/// Kept as given; this stand-in is not the licensed component and has no key to check.
		/// </summary>
		public virtual string LicenseKey
		{
			get { return m_strLicenseKey; }
			set { m_strLicenseKey = value; }
		}

		/// <summary>
		/// Seconds allowed for connecting and for each read or write on the connection; 0 waits for ever.
		/// </summary>
		public virtual int Timeout
		{
			get { return m_nTimeout; }
			set { m_nTimeout = value; }
		}

		public virtual SmtpMessage Message
		{
			get { return m_oMessage; }
		}

		public virtual string MailFrom
		{
			get { return m_strMailFrom; }
			set { m_strMailFrom = value; }
		}

		/// <summary>
		/// One or more addresses, separated by commas or semicolons; each gets its own RCPT TO.
		/// </summary>
		public virtual string MailTo
		{
			get { return m_strMailTo; }
			set { m_strMailTo = value; }
		}

		/// <summary>
		/// When true SendMessage returns only once the relay has accepted or refused the message.
		/// </summary>
		public virtual bool Blocking
		{
			get { return m_bBlocking; }
			set { m_bBlocking = value; }
		}

		/// <summary>
		/// The name given in EHLO/HELO; the machine name when not set.
		/// </summary>
		public virtual string MyHostname
		{
			get { return m_strMyHostname; }
			set { m_strMyHostname = value; }
		}
		#endregion

		#region Sending
		/// <summary>
		/// Connects to the relay if not connected and sends Message.Body as the whole message
		/// (headers and body), from MailFrom to every address in MailTo. A refusal by the relay
		/// throws a COMException with the relay's answer and closes the connection.
		/// </summary>
		public virtual void SendMessage()
		{
			if (!m_bBlocking)
				throw new NotImplementedException("Only blocking sends are supported.");

			try
			{
				if (m_oClient == null)
					Open();

				Command("MAIL FROM:" + Bracket(m_strMailFrom), 2);
				string[] aRecipients = (m_strMailTo == null ? "" : m_strMailTo).Split(new char[] { ',', ';' });
				int nRecipients = 0;
				foreach (string strRecipient in aRecipients)
				{
					if (strRecipient.Trim().Length == 0)
						continue;
					Command("RCPT TO:" + Bracket(strRecipient), 2);
					nRecipients++;
				}
				if (nRecipients == 0)
					throw new COMException("No recipient in MailTo.");

				Command("DATA", 3);
				WriteData(m_oMessage.Body == null ? "" : m_oMessage.Body);
				Expect("end of data", 2);
			}
			catch
			{
				Close();
				throw;
			}
		}

		/// <summary>
		/// Says QUIT and closes the connection. The message is already accepted at this point, so a
		/// connection that fails during QUIT is only closed.
		/// </summary>
		public virtual void Disconnect()
		{
			if (m_oClient == null)
				return;
			try
			{
				Write("QUIT\r\n");
				ReadReply();
			}
			catch (IOException)
			{
			}
			finally
			{
				Close();
			}
		}

		private void Open()
		{
			string strHost = DefaultRelayHost;
			int nPort = DefaultRelayPort;
			string strRelay = Environment.GetEnvironmentVariable(RelaySetting);
			if (strRelay != null && strRelay.Trim().Length > 0)
			{
				strRelay = strRelay.Trim();
				int nColon = strRelay.LastIndexOf(':');
				if (nColon > 0)
				{
					strHost = strRelay.Substring(0, nColon);
					nPort = int.Parse(strRelay.Substring(nColon + 1));
				}
				else
					strHost = strRelay;
			}

			int nMilliseconds = m_nTimeout > 0 ? m_nTimeout * 1000 : System.Threading.Timeout.Infinite;
			m_oClient = new TcpClient();
			IAsyncResult oConnecting = m_oClient.BeginConnect(strHost, nPort, null, null);
			if (!oConnecting.AsyncWaitHandle.WaitOne(nMilliseconds))
				throw new TimeoutException("No connection to the SMTP relay " + strHost + ":" + nPort + " within " + m_nTimeout + " s.");
			m_oClient.EndConnect(oConnecting);
			m_oClient.ReceiveTimeout = m_nTimeout > 0 ? nMilliseconds : 0;
			m_oClient.SendTimeout = m_nTimeout > 0 ? nMilliseconds : 0;
			m_oStream = m_oClient.GetStream();
			m_oReader = new StreamReader(m_oStream, m_oLatin1);

			Expect("greeting", 2);
			string strMyHostname = (m_strMyHostname == null || m_strMyHostname.Trim().Length == 0)
				? Environment.MachineName : m_strMyHostname.Trim();
			Write("EHLO " + strMyHostname + "\r\n");
			if (ReadReply() / 100 != 2)
				Command("HELO " + strMyHostname, 2);
		}

		private void Close()
		{
			if (m_oClient != null)
				m_oClient.Close();
			m_oClient = null;
			m_oStream = null;
			m_oReader = null;
		}

		/// <summary>
		/// Sends the message line by line ending each in CRLF, doubles a leading dot, ends with a
		/// lone dot, and raises Progress with the characters of the body sent so far.
		/// </summary>
		private void WriteData(string strBody)
		{
			int nTotal = strBody.Length;
			StringBuilder oChunk = new StringBuilder();
			int nStart = 0;
			while (nStart < nTotal)
			{
				int nEnd = strBody.IndexOf('\n', nStart);
				int nNext = nEnd < 0 ? nTotal : nEnd + 1;
				if (nEnd < 0)
					nEnd = nTotal;
				int nLength = nEnd - nStart;
				if (nLength > 0 && strBody[nEnd - 1] == '\r')
					nLength--;

				if (nLength > 0 && strBody[nStart] == '.')
					oChunk.Append('.');
				oChunk.Append(strBody, nStart, nLength).Append("\r\n");
				nStart = nNext;

				if (oChunk.Length >= ProgressChunk || nStart >= nTotal)
				{
					Write(oChunk.ToString());
					oChunk.Length = 0;
					OnProgress(nStart, nTotal);
				}
			}
			Write(".\r\n");
		}

		private void OnProgress(int nPosition, int nTotal)
		{
			_IwodSmtpComEvents_ProgressEventHandler oHandler = Progress;
			if (oHandler != null)
				oHandler(nPosition, nTotal);
		}

		private static string Bracket(string strAddress)
		{
			strAddress = strAddress == null ? "" : strAddress.Trim();
			return strAddress.StartsWith("<") ? strAddress : "<" + strAddress + ">";
		}

		private void Command(string strCommand, int nExpectedClass)
		{
			Write(strCommand + "\r\n");
			Expect(strCommand, nExpectedClass);
		}

		private void Write(string strText)
		{
			byte[] aBytes = m_oLatin1.GetBytes(strText);
			m_oStream.Write(aBytes, 0, aBytes.Length);
		}

		private void Expect(string strWhat, int nExpectedClass)
		{
			int nCode = ReadReply();
			if (nCode / 100 != nExpectedClass)
				throw new COMException("SMTP relay refused " + strWhat + ": " + m_strLastReply, nCode);
		}

		/// <summary>
		/// Reads one reply, all its continuation lines included, and returns its code.
		/// </summary>
		private int ReadReply()
		{
			StringBuilder oReply = new StringBuilder();
			string strLine;
			do
			{
				strLine = m_oReader.ReadLine();
				if (strLine == null)
					throw new IOException("The SMTP relay closed the connection.");
				if (oReply.Length > 0)
					oReply.Append(' ');
				oReply.Append(strLine);
			}
			while (strLine.Length > 3 && strLine[3] == '-');

			m_strLastReply = oReply.ToString();
			int nCode;
			if (strLine.Length < 3 || !int.TryParse(strLine.Substring(0, 3), out nCode))
				throw new IOException("Not an SMTP reply: " + strLine);
			return nCode;
		}
		#endregion

		#region Members no caller uses
		public virtual void About() { throw new NotImplementedException(); }
		public virtual void Connect() { throw new NotImplementedException(); }
		public virtual void Reset() { throw new NotImplementedException(); }
		public virtual void QueryDNS(DnsQueryTypes Type, string Address, short Timeout, object ID) { throw new NotImplementedException(); }
		public virtual void CreateSimple(string From, string To, string Subject, string Text) { throw new NotImplementedException(); }
		public virtual void CreateTextHtml(string From, string To, string Subject, string PlainText, string HTMLText) { throw new NotImplementedException(); }
		public virtual void CreateSimpleAttachment(string From, string To, string Subject, string Text, string Attachment) { throw new NotImplementedException(); }
		public virtual void CreateTextHtmlAttachment(string From, string To, string Subject, string PlainText, string HTMLText, string Attachment) { throw new NotImplementedException(); }
		public virtual void SendSimple(string From, string To, string Subject, string Text) { throw new NotImplementedException(); }
		public virtual void SendTextHtml(string From, string To, string Subject, string PlainText, string HTMLText) { throw new NotImplementedException(); }
		public virtual void SendSimpleAttachment(string From, string To, string Subject, string Text, string Attachment) { throw new NotImplementedException(); }
		public virtual void SendTextHtmlAttachment(string From, string To, string Subject, string PlainText, string HTMLText, string Attachment) { throw new NotImplementedException(); }
		#endregion

		/// <summary>
		/// The message the component sends. Body is the whole message source, headers included,
		/// sent as it is; the component adds no headers of its own.
		/// </summary>
		public class SmtpMessage : SmtpMsg
		{
			private string m_strBody = "";

			public virtual string Body
			{
				get { return m_strBody; }
				set { m_strBody = value; }
			}

			public virtual void Save(string Filename) { throw new NotImplementedException(); }
			public virtual void Load(string Filename) { throw new NotImplementedException(); }
			public virtual SmtpMsg Attach(string Filename, object ContentType, object Encoding) { throw new NotImplementedException(); }
			public virtual void Sign(object Cert) { throw new NotImplementedException(); }
			public virtual void Encrypt(object RecipientCert) { throw new NotImplementedException(); }
			public virtual string Embed(string Filename, object ContentType, object Encoding) { throw new NotImplementedException(); }
		}
	}
}

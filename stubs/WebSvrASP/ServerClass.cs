// Stand-in for the outside web server component's coclass WebSvrASP.ServerClass (COM). The
// ComImport original (002_WebSvrASP/src/ServerClass.cs) cannot be created under Mono, so this
// managed class of the same full name is built into Interop.WebSvrASP in its place. It serves
// the files under DefaultDirectory over HTTP (or HTTPS after InitSSL) and hands ASP.NET requests
// to Catonet.CCatoServer.ProcessRequest.
namespace WebSvrASP
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Net;
	using System.Net.Security;
	using System.Net.Sockets;
	using System.Reflection;
	using System.Security.Cryptography.X509Certificates;
	using System.Threading;

	public class ServerClass : MarshalByRefObject, IServer, Server, DServer_events_Event
	{
		// Extensions handed to ASP.NET; it serves the first four and forbids the rest.
		private static readonly string[] m_aASPNETExtensions = { ".aspx", ".ascx", ".asmx", ".axd", ".ashx", ".asax", ".config", ".cs", ".resx" };

		// One Catonet host per process, as the COM server was; its calls are serialized like the
		// calls into that single-threaded server.
		private static object m_oCatoServer = null;
		private static readonly object m_oCatoLock = new object();

		private int m_nPort = 80;
		private string m_strDefaultDirectory = null;
		private string m_strUploadDir = null;
		private string m_strLastError = "";
		private int m_nLogLevel = 0;
		private string m_strLicenseKey = null;

		private string m_strKeyFile = null;
		private string m_strCertificateFile = null;
		private string m_strKeyPassword = null;
		private X509Certificate2 m_oCertificate = null;

		private TcpListener m_oListener = null;

		#region Properties

		public int Port
		{
			get { return m_nPort; }
			set { m_nPort = value; }
		}

		/// <summary>
		/// Kept with a trailing separator: callers append file names to it directly.
		/// </summary>
		public string DefaultDirectory
		{
			get { return m_strDefaultDirectory; }
			set { m_strDefaultDirectory = (value.EndsWith(Path.DirectorySeparatorChar.ToString()) ? value : value + Path.DirectorySeparatorChar); }
		}

		public string UploadDir
		{
			get { return m_strUploadDir; }
			set { m_strUploadDir = value; }
		}

		public string LastError
		{
			get { return m_strLastError; }
		}

		/// <summary>
		/// 2 turns on Catonet's request trace (websvr.net.log in DefaultDirectory).
		/// </summary>
		public int LogLevel
		{
			get { return m_nLogLevel; }
			set { m_nLogLevel = value; }
		}

		internal bool IsSecure
		{
			get { return m_oCertificate != null; }
		}

		#endregion

		#region Starting and stopping

		/// <summary>
		/// The stand-in cannot check the component's licence key: the key is kept and never
		/// reported valid (LorroLix does not read the answer).
		/// </summary>
		public bool InitComponent(string LicenseKey)
		{
			m_strLicenseKey = LicenseKey;
			return false;
		}

		/// <summary>
		/// Keeps the PEM key, the certificate and the key's password; StartServer loads them and
		/// then serves HTTPS only.
		/// </summary>
		public bool InitSSL(string PrivateKeyFile, string CertificateFile, string PrivatePassword)
		{
			m_strKeyFile = PrivateKeyFile;
			m_strCertificateFile = CertificateFile;
			m_strKeyPassword = PrivatePassword;
			if (File.Exists(PrivateKeyFile) == false || File.Exists(CertificateFile) == false)
			{
				m_strLastError = "The SSL key or certificate file does not exist: " + PrivateKeyFile + ", " + CertificateFile;
				return false;
			}
			return true;
		}

		public bool StartServer()
		{
			if (m_oListener != null)
			{
				m_strLastError = "The server is already running";
				return false;
			}
			if (m_strDefaultDirectory == null || Directory.Exists(m_strDefaultDirectory) == false)
			{
				m_strLastError = "The default directory does not exist: " + m_strDefaultDirectory;
				return false;
			}
			try
			{
				if (m_strCertificateFile != null)
				{
					m_oCertificate = LoadCertificate();
				}
				TcpListener oListener = new TcpListener(IPAddress.Any, m_nPort);
				oListener.Start();
				m_oListener = oListener;
				Thread oThread = new Thread(new ParameterizedThreadStart(Listen));
				oThread.IsBackground = true;
				oThread.Start(oListener);
				m_strLastError = "";
				return true;
			}
			catch (Exception e)
			{
				m_strLastError = e.Message;
				return false;
			}
		}

		public bool StopServer()
		{
			if (m_oListener == null)
			{
				m_strLastError = "The server is not running";
				return false;
			}
			m_oListener.Stop();
			m_oListener = null;
			return true;
		}

		/// <summary>
		/// SslStream needs the key and the certificate together: openssl joins the PEM key and the
		/// certificate into a PKCS#12 file, with the older ciphers that Mono's X509Certificate2 reads.
		/// </summary>
		private X509Certificate2 LoadCertificate()
		{
			string strPfx = Path.GetTempFileName();
			try
			{
				ProcessStartInfo oInfo = new ProcessStartInfo("openssl", "pkcs12 -export -inkey \"" + m_strKeyFile + "\" -in \"" + m_strCertificateFile + "\" -passin env:WEBSVR_KEYPASS -passout env:WEBSVR_KEYPASS -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1 -out \"" + strPfx + "\"");
				oInfo.UseShellExecute = false;
				oInfo.RedirectStandardError = true;
				oInfo.EnvironmentVariables["WEBSVR_KEYPASS"] = m_strKeyPassword == null ? "" : m_strKeyPassword;
				using (Process oProcess = Process.Start(oInfo))
				{
					string strError = oProcess.StandardError.ReadToEnd();
					oProcess.WaitForExit();
					if (oProcess.ExitCode != 0)
					{
						throw new InvalidOperationException("The SSL key or certificate cannot be read: " + strError.Trim());
					}
				}
				return new X509Certificate2(File.ReadAllBytes(strPfx), m_strKeyPassword == null ? "" : m_strKeyPassword, X509KeyStorageFlags.Exportable);
			}
			finally
			{
				File.Delete(strPfx);
			}
		}

		private void Listen(object oState)
		{
			TcpListener oListener = (TcpListener)oState;
			while (true)
			{
				TcpClient oClient;
				try
				{
					oClient = oListener.AcceptTcpClient();
				}
				catch (Exception)
				{
					// Stop closes the socket, which ends the wait here.
					return;
				}
				ThreadPool.QueueUserWorkItem(new WaitCallback(Serve), oClient);
			}
		}

		#endregion

		#region Serving

		private void Serve(object oState)
		{
			TcpClient oClient = (TcpClient)oState;
			try
			{
				oClient.ReceiveTimeout = 30000;
				Stream oStream = oClient.GetStream();
				if (m_oCertificate != null)
				{
					SslStream oSsl = new SslStream(oStream, false);
					oSsl.AuthenticateAsServer(m_oCertificate);
					oStream = oSsl;
				}
				BufferedStream oInput = new BufferedStream(oStream);
				IPEndPoint oLocal = (IPEndPoint)oClient.Client.LocalEndPoint;
				IPEndPoint oRemote = (IPEndPoint)oClient.Client.RemoteEndPoint;
				bool bKeepConnection = true;
				while (bKeepConnection)
				{
					ServerRequest oRequest = ServerRequest.Read(oInput, this, oLocal, oRemote);
					if (oRequest == null)
					{
						break;
					}
					ServerResponse oResponse = new ServerResponse();
					Handle(oRequest, oResponse);
					bKeepConnection = oRequest.KeepAlive && oResponse.KeepConnection;
					oResponse.Send(oStream, oRequest.RequestType == "HEAD", bKeepConnection);
				}
			}
			catch (Exception)
			{
				// The client went away or sent something unreadable: the connection is dropped.
			}
			finally
			{
				oClient.Close();
			}
		}

		private void Handle(ServerRequest oRequest, ServerResponse oResponse)
		{
			if (oRequest.RequestPage == null)
			{
				oResponse.SendError(400);
				return;
			}
			string strExtension = Path.GetExtension(oRequest.RequestPage).ToLowerInvariant();
			if (Array.IndexOf(m_aASPNETExtensions, strExtension) >= 0)
			{
				ProcessASPNET(oRequest, oResponse);
			}
			else if (oRequest.RequestType != "GET" && oRequest.RequestType != "HEAD")
			{
				oResponse.SendError(405);
			}
			else if (oRequest.RequestPage.StartsWith("/bin/", StringComparison.OrdinalIgnoreCase))
			{
				oResponse.SendError(403);
			}
			else if (File.Exists(oRequest.DefaultResponseFile) == false)
			{
				oResponse.SendError(404);
			}
			else
			{
				oResponse.ContentType = System.Web.MimeMapping.GetMimeMapping(oRequest.DefaultResponseFile);
				oResponse.WriteFileEx(oRequest.DefaultResponseFile, 0L, -1L);
			}
		}

		private void ProcessASPNET(ServerRequest oRequest, ServerResponse oResponse)
		{
			try
			{
				if (m_strUploadDir != null)
				{
					oRequest.SaveUploads(m_strUploadDir);
				}
				lock (m_oCatoLock)
				{
					if (m_oCatoServer == null)
					{
						m_oCatoServer = CreateCatoServer();
					}
					m_oCatoServer.GetType().InvokeMember("ProcessRequest", BindingFlags.InvokeMethod, null, m_oCatoServer, new object[] { this, oRequest, oResponse });
				}
			}
			catch (Exception e)
			{
				if (e is TargetInvocationException && e.InnerException != null)
				{
					e = e.InnerException;
				}
				m_strLastError = e.Message;
				oResponse.SendError(500);
			}
		}

		/// <summary>
		/// Catonet.exe is looked for in the web root's bin folder, then beside this assembly.
		/// </summary>
		private object CreateCatoServer()
		{
			string[] aPlaces = { Path.Combine(Path.Combine(m_strDefaultDirectory, "bin"), "Catonet.exe"), Path.Combine(Path.GetDirectoryName(typeof(ServerClass).Assembly.Location), "Catonet.exe") };
			foreach (string strPlace in aPlaces)
			{
				if (File.Exists(strPlace))
				{
					return Assembly.LoadFrom(strPlace).CreateInstance("Catonet.CCatoServer");
				}
			}
			throw new FileNotFoundException("Catonet.exe is neither in " + aPlaces[0] + " nor in " + aPlaces[1]);
		}

		/// <summary>
		/// Maps a virtual path to a file under DefaultDirectory.
		/// </summary>
		public string MapVirtualPath(string InPath)
		{
			return m_strDefaultDirectory + InPath.Replace('\\', '/').TrimStart('/').Replace('/', Path.DirectorySeparatorChar);
		}

		/// <summary>
		/// The server is handed to the ASP.NET domain and lives as long as the process.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		#endregion

		#region Members nobody calls

		public string URLEncode(string EncodeString) { throw new NotSupportedException(); }
		public void SetCallback(int CallbackFn, int CallbackParam) { throw new NotSupportedException(); }
		public bool AddASPObject(string ScriptingName, object ObjectInstance) { throw new NotSupportedException(); }
		public void ExecuteASPPage_FromFile(string FileName, object RequestObject, object ResponseObject) { throw new NotSupportedException(); }
		public void SetIncludeCallback(int CallbackFn, int CallbackParam) { throw new NotSupportedException(); }
		public void SetEventHandler(object EventHandler) { throw new NotSupportedException(); }
		public void AddVirtualDir(string VirtualDir, string RealDir) { throw new NotSupportedException(); }
		public void SetThreadCallback(int CallbackAddress, int CallbackParam) { throw new NotSupportedException(); }
		public bool SaveConfig(string Location) { throw new NotSupportedException(); }
		public bool LoadConfig(string Location) { throw new NotSupportedException(); }
		public Collection MIMETypes() { throw new NotSupportedException(); }

		#endregion
	}
}

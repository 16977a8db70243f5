/*
 * Holds the engine's process-wide settings in static fields behind one shared instance, reading
 * them from a small config file and a database settings row, and writing every change made through
 * a property setter back to the database. Init builds this state in a fixed order: it checks the
 * path, loads the config, opens the database, copies the settings into fields, and starts two
 * pollers. One poller reads *.eml files from a pickup folder every 10 seconds; the other reads
 * POP3 mailboxes at a configurable period. Each incoming message is queued to the thread pool and
 * handled under a reader lock on m_oStopProcess, so StopEngine can wait for in-flight messages by
 * taking the writer lock. Init must run before the timers, the database or the database-backed
 * setters are used.
 */
namespace Belririo.AML.Engine
{
	#region using...

	using System;
	using System.Collections;
	using System.Threading;
	using System.IO;
	using System.Diagnostics;
	using System.Security.Principal;
	using System.Security;
	using System.Data;
	using System.Windows.Forms;
	using System.Xml.Serialization;
	using System.Net;
	using System.Runtime.CompilerServices;
	using Microsoft.Win32;
	using Belririo.Logger;
	using Belririo.Security.Cryptography;
	using Belririo.IO;
	using Belririo.SecureMail;
	using Belririo.SecureMail.Tree;
	using Belririo.LicenceManager;
    using Belririo.POP3.Client;

    #endregion //using...

	/// <summary>
	/// Deriving from MarshalByRefObject lets remote callers reach this single instance through a
	/// proxy rather than receiving a copy.
	/// </summary>
	public class AML : MarshalByRefObject
	{
		#region Private object members
        public const string     VERSION = "1.2.2";
        /// <summary>
        /// Guards m_oSigningKey and m_dSigningKeyTime inside GetSigningKey.
        /// </summary>
        private static object               m_oSigningLock = new object();
		private static PKCS12				m_oSigningKey = null;
		/// <summary>
		/// Last-write time of SigningKey.pfx at the moment the cached key was loaded; any other
		/// timestamp on the file forces a reload.
		/// </summary>
		private static DateTime				m_dSigningKeyTime;
		/// <summary>
		/// Message processing holds the reader side of this lock and StopEngine takes the writer
		/// side. StopEngine may replace the object on timeout, so readers keep a local reference to
		/// the instance they locked.
		/// </summary>
		internal static ReaderWriterLock	m_oStopProcess = new ReaderWriterLock();
		private static string				m_strApplicationPath;

		/// <summary>
		/// Static field initializers run before the static constructor body, so
		/// m_strApplicationPath is still null here and this evaluates to just "AML.cfg"; Init
		/// rebuilds it from the real path before LoadConfig reads it.
		/// </summary>
		private static string	CONFIG_FILE                     = m_strApplicationPath + "AML.cfg";
		internal static Database Database                       = null;

		/// <summary>
		/// These values are defaults only; Init overwrites each of them from the database settings.
		/// </summary>
		private static int		m_nRequiredSelfModeratedMessages= 0;
		private static int		m_nListWaybillTimeout			= 0;
		private static int		m_nTransmitterThreads			= 10;
		private static string	m_strMailFromAddress			= "";
		private static string	m_strAffCode					= "";
		private static string	m_strHostName					= "";
        private static string   m_strPOP3Server                 = "";
        private static string   m_strPOP3User                   = "";
        private static string   m_strPOP3Password               = "";
		private static string	m_strDisplayEmailName			= "";
		/// <summary>
		/// Member ID of the administrator; zero or a negative value makes the Admin getter return
		/// null.
		/// </summary>
		private static int		m_nAdmin						= 0;
		
		/// <summary>
		/// ApplicationPath is still null at this point, so the value is "Web" until Init sets the
		/// full path and then the stored WEBROOTDIR.
		/// </summary>
		private static string	m_strWebRootDirectory			= ApplicationPath + "Web";

		private static bool		m_bDirectAccessFromInternet		= true;
		private static bool		m_bUseIIS						= false;
		/// <summary>
		/// On first run, when AML.cfg is missing, SaveConfig writes these port defaults and
		/// LoadConfig immediately reads them back.
		/// </summary>
		private static int[]	m_aWebServerPorts				= { 20002 };
		private static int[]	m_aWebServerSSLPorts			= { 20003 };
		private static string	m_strWebServerURL				= "http://www.listserver.example";

		private static bool		m_bUseIISSMTP					= false;
		private static string	m_strIISSMTPFolder				= @"c:\Inetpub\Mailroot\Drop";
		private static string	m_strIISSMTPErrorFolder			= @"c:\";
		/// <summary>
		/// Null means no outgoing IP; Init stores null when the saved value does not parse.
		/// </summary>
		private static IPAddress m_oSMTPOutgoingIP				= IPAddress.Parse("127.0.0.1");
		private static RememberLoginStates m_eRememberLoginState= RememberLoginStates.RememberEmail;
		private static bool		m_bDisplayAllListsOnMembersSubscriptionPage	= true;
		private static object	m_oLockObject					= new object();
		private static ICertificateStorage m_iCertificateStorage = new OpenSSL();
		/// <summary>
		/// Database directory.
		/// </summary>
		private static string	m_strDBDirectory				= ApplicationPath + "Data";

		/// <summary>
		/// 1 while the engine is stopped, 0 while it runs; the pollers check it through
		/// EngineStopped.
		/// </summary>
		private static int		m_nEngineStopped				= 0;

		/// <summary>
		/// Drives the pickup-folder poll; it is paused for the length of each pass.
		/// </summary>
		private static System.Threading.Timer	m_oTimer		= null;
        private static System.Threading.Timer    m_oPOP3Timer   = null;
        /// <summary>
        /// Raw stored period; the POP3period getter turns zero or a negative value into
        /// Timeout.Infinite.
        /// </summary>
        private static int      m_nPOP3period                   = 0;

		private static int				m_nBackupTime			= 3;
		private static string			m_strBackupDirectory	= @"c:\backup";
		private static BackupDays		m_eBackupDays			= BackupDays.Monday;

		private static SigningModes		m_eSigning	= SigningModes.Never;
		private static EncryptingModes	m_eEncrypting= EncryptingModes.Never;

		#endregion //Private object members

		#region Private object methods
		#endregion //Private object methods

		#region Public object methods
		#region Singleton implementation
		/// <summary>
		/// Created eagerly when the type initializes; the private constructor prevents any other
		/// instance.
		/// </summary>
		private static AML		m_oInstance	= new AML();

		/// <summary>
		/// Records the base directory as a default path and ignores any failure, which leaves the
		/// path null until Init supplies one.
		/// </summary>
		static AML()
		{
			try
			{
				m_strApplicationPath = AppDomain.CurrentDomain.BaseDirectory;
			}
			catch{}
		}

		private AML()
		{
		}
		#endregion //Singleton implementation


        #region POP3 process methods
        /// <summary>
        /// On a static method, Synchronized locks on the type, so overlapping POP3 timer callbacks
        /// run one at a time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void GetNewMessagesFromPOP3(object oObjectInfo)
        {
            // When the engine is stopped, the method returns without touching the timer, so the
            // timer keeps its current schedule.
            if (Instance.EngineStopped)
                return;
            try
            {
                // The timer is paused while the mailboxes are read so a slow server cannot stack
                // callbacks. The finally block restarts it with the current POP3period, so a
                // period changed during the poll takes effect right away, and Infinite leaves it
                // disabled.
                m_oPOP3Timer.Change(Timeout.Infinite, Timeout.Infinite);
                // Every list whose POP3 settings are usable fetches its own mailbox first; the
                // engine's own mailbox is read last.
                foreach (List oList in List.GetLists())
                    if (oList.POP3.IsUsable)
                        oList.GetNewMessagesFromPOP3Server();
                    else
                        continue;
                Instance.GetNewMessagesFromAMLPOP3Server();
            }
            finally
            {
                m_oPOP3Timer.Change(Instance.POP3period, Instance.POP3period);
            }                
        }

        /// <summary>
        /// Connects to the engine mailbox with the POP3Server, POP3User and POP3Password settings,
        /// queues each message for IncomingEmailProcess with an empty list array, and deletes it
        /// from the server. Returns 0 when the engine is stopped, the settings are unusable, the
        /// mailbox is empty, or the connect fails before the loop.
        /// </summary>
        public int GetNewMessagesFromAMLPOP3Server()
        {
            int nEmails = 0;
            POPClient popClient = new POPClient();
            try
            {
                if (Instance.EngineStopped)
                    return 0;
                POP3Structure pop3 = new POP3Structure();
                pop3.Login = POP3User;
                pop3.Password = POP3Password;
                pop3.Server = POP3Server;
                if (!pop3.IsUsable)
                    return 0;
                popClient.Connect(pop3);
                // GetNumberOfEmails is asked again in the loop condition on every iteration.
                if (popClient.GetNumberOfEmails() <= 0)
                    return 0;
                nEmails = 1;
                // Messages are numbered from 1 up to the count, as POP3 numbers them.
                for (; nEmails < popClient.GetNumberOfEmails() + 1; nEmails++)
                {
                    // The stop flag is checked before each message, so messages not yet fetched
                    // stay on the server for the next poll.
                    if (Instance.EngineStopped)
                    {
                        nEmails--;
                        break;
                    }
                    // The message is retrieved synchronously and only its bytes go to the pool.
                    // The empty list array means no target list is resolved here, unlike the
                    // folder path, which reads x-receiver.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(IncomingEmailProcess), new IncomingEmailTuple(popClient.Retrieve(nEmails), new List[0]));
                    // The message is deleted right after it is queued, before any processing of it
                    // has run.
                    popClient.Delete(nEmails);
                }
            }
            catch (System.Exception e)
            {
                Logger.LogMessage(LogLevel.Error, "Email POP3 : Exception thrown: " + e.Message);
                Logger.LogMessage(LogLevel.Debug, "Email POP3: Stack: " + e.StackTrace);
            }
            finally
            {
                // Disconnect runs in its own try so an error while closing cannot escape or
                // replace the result.
                try
                {
                    popClient.Disconnect();
                }
                catch
                {
                }
            }
            return nEmails;
        }
		#endregion

		#region Process new messages methods
		/// <summary>
		/// Timer callback.
		/// </summary>
		/// <param name="oObjectInfo">Not used.</param>
		public static void GetNewMessagesFromFolder(object oObjectInfo)
		{
			// Reads IISSMTPFolder on every tick, so a folder change takes effect on the next pass.
			GetNewMessagesFromFolder(Instance.IISSMTPFolder);
		}
        
        /// <summary>
        /// For each *.eml file, reads the whole file, parses only its headers to find the sender
        /// and the target list, queues the raw bytes, and moves the file into a Processed
        /// subfolder. The folder timer is stopped for the pass and always restarted with a fixed
        /// 10-second due time and period.
        /// </summary>
        public static int GetNewMessagesFromFolder(string FolderPath)
        {
            m_oTimer.Change(Timeout.Infinite, Timeout.Infinite);
            try
            {
            // When the folder is missing, the pass does nothing and the finally block still
            // restarts the timer.
            if (System.IO.Directory.Exists(FolderPath))
            {
                foreach (string FilePath in System.IO.Directory.GetFiles(FolderPath, "*.eml"))
                {
                    Stream oStream = null;
                    try
                    {
                    // The whole file is read with one Read call sized by the stream Length.
                    oStream = System.IO.File.Open(FilePath, FileMode.Open);
                    byte[] aRawMessage = new byte[oStream.Length];
                    oStream.Read(aRawMessage, 0, aRawMessage.Length);
                    // Only the header block is parsed here; IncomingEmailProcess builds the full
                    // message from the same bytes later.
                    MailHeaderFieldCollection oHeaders = MailHeaderFieldCollection.ParseHeader(new MailPart(aRawMessage));
                    ArrayList oLists = new ArrayList();
                    ArrayList oUnknownLists = new ArrayList();
                    string strSender = null;
                    // x-sender is tried first, then From overrides it when present and parseable.
                    // Parse errors are swallowed, so for x-sender "a" and an unparseable From the
                    // sender stays "a".
                    try
                    {
                        strSender = EmailAddressTuple.Parse(((MailHeaderField)oHeaders.Find("x-sender")).Body).EmailAddress;
                    }
                    catch{}

                    try
                    {
                        strSender = EmailAddressTuple.Parse(((MailHeaderField)oHeaders.Find("From")).Body).EmailAddress;
                    }
                    catch{}
                    // A file with no usable sender is not queued, but it is still moved to
                    // Processed below.
                    if(!Tools.IsEmpty(strSender)){

                        foreach(MailHeaderField oHeader in (ArrayList)oHeaders)
                        {
                            // Only the first header whose name equals "x-receiver" exactly is
                            // used, because every branch breaks. If it matches a list, the message
                            // goes to that list. If it equals MailFromAddress, ignoring case and
                            // surrounding spaces, nothing is recorded. Otherwise the address is
                            // recorded as unknown.
                            if(oHeader.Name.Equals("x-receiver")){
                                List oList = List.FindByEmail(oHeader.Body);
                                if(oList != null){
                                    oLists.Add(oList);
                                    break;
                                }else{
                                    if(oHeader.Body.Trim().ToLower().Equals(Instance.MailFromAddress.ToLower()))
                                        break;
                                        
                                    oUnknownLists.Add(oHeader.Body);
                                    break;
                                }
                            }
                        }

                        // Each unknown address produces a ListWithRecipientsEmailNotFound report
                        // for the sender, and the message is still queued with an empty list
                        // array.
                        if(oUnknownLists.Count>0){
                            foreach(string strUnknownListEmail in oUnknownLists)
                                Transmitter.NewReport(Transmitter.ReportType.ListWithRecipientsEmailNotFound, strSender, strUnknownListEmail);
                        }
                        // Copies the ArrayList into the typed array that IncomingEmailTuple takes.
                        List[] aLists = new List[oLists.Count];
                        int nCounter = 0;
                        foreach (List oList in oLists)
                            aLists[nCounter++] = oList;
                        ThreadPool.QueueUserWorkItem(new WaitCallback(IncomingEmailProcess), new IncomingEmailTuple(aRawMessage, aLists));
                    }
                    // The Processed subfolder is created inside the pickup folder when first
                    // needed.
                    string strProcessedPath = FolderPath + Path.DirectorySeparatorChar + "Processed";
                    if (!System.IO.Directory.Exists(strProcessedPath))
                        System.IO.Directory.CreateDirectory(strProcessedPath);
                    // The stream is closed before the move, because File.Open with only a mode
                    // opens the file without sharing and the move would fail while it is open.
                    oStream.Close();
                    // Each file leaves the pickup folder after one pass; an existing file with the
                    // same name in Processed makes the moved file get a unique suffix.
                    string strTargetPath = strProcessedPath  + Path.DirectorySeparatorChar + Path.GetFileName(FilePath);
                    // For example, if Processed already has mail.eml, the file is moved as
                    // mail.<32 hex digits>.eml.
                    if (System.IO.File.Exists(strTargetPath))
                        strTargetPath = strProcessedPath + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(FilePath) + "." + Guid.NewGuid().ToString("N") + Path.GetExtension(FilePath);
                    System.IO.File.Move(FilePath, strTargetPath);
                    }
                    catch (System.Exception ex)
                    {
                        // When a file fails, its stream is closed and the error is logged; the
                        // file is not moved and is picked up again on the next pass.
                        if (oStream != null)
                            oStream.Close();
                        Logger.LogMessage(LogLevel.Error, "Email folder: Exception thrown for " + FilePath + ": " + ex.Message);
                    }
                }
            }
            }
            catch (System.Exception e)
            {
                Logger.LogMessage(LogLevel.Error, "Email folder: Exception thrown: " + e.Message);
            }
            finally
            {
                // Restarts with 10000 ms due time and period whatever the outcome; no setting
                // controls this interval.
                m_oTimer.Change(10000, 10000);
            }
            // The result is 0 on every path.
            return 0;
        }
		#endregion //Process new messages methods

		#region Comfortability
		public static int GetLastGroupingID()
		{
			// Returns the last ID the database reports for the "GroupingToProcess" table.
			return Database.GetLastID("GroupingToProcess");
		}

        /// <summary>
        /// Logs the unhandled exception. When the runtime is terminating, it also shows a message
        /// box with the ServiceNotification option, so the message can appear even though the code
        /// runs as a service.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject is Exception)
            {
                Exception Ex = e.ExceptionObject as Exception;
                // A ThreadAbortException is logged with its message only, without its type or
                // stack trace.
                if(Ex is ThreadAbortException)
                    Logger.LogMessage(LogLevel.Error, "Service: " + Ex.Message);
                else
                    Logger.LogMessage(LogLevel.Error, "Service: unhandled exception " + Ex.GetType() + ", " + Ex.Message + "\n" + Ex.StackTrace);
            }else
                Logger.LogMessage(LogLevel.Error, "Service: unhandled exception " + e.ExceptionObject.ToString());

            if(e.IsTerminating)
                MessageBox.Show("The service with the AML failed. Start it again please!", "Error",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error,
                        MessageBoxDefaultButton.Button1,
                        MessageBoxOptions.ServiceNotification);

        }

        /// <summary>
        /// The order of steps matters: the database must exist before settings are read, the
        /// settings must be loaded before the timers use POP3period, and the admin, web server,
        /// backup schedule and remote commands are set up last.
        /// </summary>
        public static void Init(string strApplicationPath)
        {
            // Each call to Init adds one more subscription to this handler.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

			if(!Directory.Exists(strApplicationPath))
				throw new ArgumentException("The application path is invalid.");
            
            // Adds a trailing backslash, so "C:\AML" becomes "C:\AML\" and appending "AML.cfg"
            // forms a file path. The trim applies only to the test, not to the stored string.
            if(!strApplicationPath.Trim().EndsWith("\\"))
                strApplicationPath+='\\';

			m_strApplicationPath = strApplicationPath;

			// These fields are rebuilt from the checked path; LoadConfig then replaces
			// m_strDBDirectory with the value from the file.
			CONFIG_FILE = m_strApplicationPath + "AML.cfg";
			m_strDBDirectory		= m_strApplicationPath + "Data";

			m_strWebRootDirectory			= m_strApplicationPath + "Web";

			// LoadConfig runs before CreateDirectory so that the directory named in the config
			// file is the one created.
			LoadConfig();

			Directory.CreateDirectory(m_strDBDirectory);
			// create the database instance
			Database = new Database(m_strDBDirectory);

			// load setting from database
			Hashtable oSettings = Database.GetAMLSettings();
			// These are direct casts: a missing entry for an int or bool key throws on unboxing
			// and aborts Init. Only HOSTNAME, the POP3 keys and AMLSAUXS10 fall back to "" when
			// null.
			m_nRequiredSelfModeratedMessages	= (int)oSettings["SELFMODMES"];
			m_nListWaybillTimeout				= (int)oSettings["LWTIMEOUT"];
			m_nTransmitterThreads				= (int)oSettings["TRANSTHREA"];
			m_strMailFromAddress				= ((string)oSettings["MAILFROMAD"]).Trim();
			m_strHostName						= oSettings["HOSTNAME"] == null ? "" : ((string)oSettings["HOSTNAME"]).Trim();
			m_strPOP3Server						= oSettings["POP3SERVER"] == null ? "" : ((string)oSettings["POP3SERVER"]).Trim();
			m_strPOP3User						= oSettings["POP3USER"] == null ? "" : ((string)oSettings["POP3USER"]).Trim();
			m_strPOP3Password					= oSettings["POP3PASS"] == null ? "" : ((string)oSettings["POP3PASS"]).Trim();
			// A license that fails to load is ignored and leaves m_oLicense null.
			try
			{
				m_oLicense = new AMLLicenceManager((string)oSettings["LICENSE"]);
			}
			catch{}



			m_strDisplayEmailName				= ((string)oSettings["DISPNAMEEM"]).Trim();

			// These paths are taken as stored, without trimming, and replace the path-based
			// defaults set earlier in Init.
			m_strWebRootDirectory				= (string)oSettings["WEBROOTDIR"];
			m_strWebServerURL					= (string)oSettings["SERVERURL"];

			m_strIISSMTPErrorFolder				= (string)oSettings["SMTPERRDIR"];
			m_strIISSMTPFolder					= (string)oSettings["IISSMTPDIR"];


			m_strAffCode						= oSettings["AMLSAUXS10"] == null ? "" : ((string)oSettings["AMLSAUXS10"]).Trim();

			m_bDirectAccessFromInternet			= (bool)oSettings["DIRECACCES"];
			m_bUseIIS							= (bool)oSettings["USEIIS"];
			m_bUseIISSMTP						= (bool)oSettings["USEIISSMTP"];

			m_bDisplayAllListsOnMembersSubscriptionPage = (bool)oSettings["ALLLISTS"];

			m_nAdmin							= (int)oSettings["ADMIN"];
			
			m_nPOP3period						= (int)oSettings["POP3PERIOD"];

			m_nBackupTime						= (int)oSettings["BACKUPTIME"];
			m_strBackupDirectory				= (string)oSettings["BACKUPDIR"];
			m_eBackupDays						= (BackupDays)oSettings["BACKUPDAYS"];

			m_eSigning							= (SigningModes)oSettings["SIGNINMODE"];
			m_eEncrypting						= (EncryptingModes)oSettings["ENCRYPMODE"];

			// Assigned to the field directly, so the LastAccess setter and its database write are
			// skipped.
			m_dLastAccess						= (DateTime)oSettings["LASTACCESS"];

			// A missing or unparseable SMTPOUTGIP value is caught here and leaves the outgoing IP
			// null.
			try
			{
				m_oSMTPOutgoingIP					= IPAddress.Parse((string)oSettings["SMTPOUTGIP"]);
			}
			catch
			{
				m_oSMTPOutgoingIP = null;
			}

			m_eRememberLoginState				= (RememberLoginStates)oSettings["REMEMLOGIN"];

			// just to invoke the static constructors 
			MemberWaybillThread.Touch();
			ListWaybillThread.Touch();
			Transmitter.Touch();

            //start the timer, when it's time it will call new message proccesing method
			m_oTimer						= new System.Threading.Timer(new TimerCallback(GetNewMessagesFromFolder), null, 10000, 10000);
            // The folder timer first fires 10 s after Init. The POP3 timer uses POP3period, which
            // is Infinite when no positive period is stored, so it then never fires.
            m_oPOP3Timer                    = new System.Threading.Timer(new TimerCallback(GetNewMessagesFromPOP3), null, Instance.POP3period, Instance.POP3period);

			// The Admin getter returns null when no positive admin ID is stored.
			if(Instance.Admin == null)
			{
				// the client does not have admin assigned, create him new one
				Member oAdmin = Member.FindByEmail("admin@aml.belririo");	
				// An existing member with the fixed admin address is reused. Otherwise one is
				// created with a generated password, and that password is written to
				// AdminPassword.txt in the application folder.
				if(oAdmin == null)
				{
					// member does not exist, create him
					oAdmin = Member.FindOrCreateByEmail(new EmailAddressTuple("AML Administrator", "admin@aml.belririo"));

					string strPassword = Member.GeneratePassword();
					oAdmin.SetPassword(strPassword);
					StreamWriter oPasswordFile =
						File.CreateText(ApplicationPath + "AdminPassword.txt");
					oPasswordFile.Write(strPassword);
					oPasswordFile.Close();
				}
				// The setter persists the admin's ID, so this branch runs only until an admin is
				// stored.
				Instance.Admin = oAdmin;
			}
			Database.CreateList("");
			InternalWebServer.Init();
			BackupingTimer.CountNextBackup();

			// iniitialize the remote commands
			RemoteController.Init(strApplicationPath, false);
		}

		/// <summary>
		/// Loads the configuration file.
		/// </summary>
		private static void LoadConfig()
		{
			// On first run SaveConfig writes the current defaults, so ReadConfigFile always finds
			// a file.
			if(!File.Exists(CONFIG_FILE))
				SaveConfig();
			Hashtable oSettings = IOTools.ReadConfigFile(CONFIG_FILE);

			m_strDBDirectory				= (string)oSettings["databasedirectory"];
			// Ports are read as comma-separated values, for example "20002" gives { 20002 }.
			m_aWebServerPorts				= Belririo.Convert.IntsFromCSV((string)oSettings["webserverports"]);
			m_aWebServerSSLPorts			= Belririo.Convert.IntsFromCSV((string)oSettings["webserversslports"]);
		}

		/// <summary>
		/// Writes the configuration file with current settings
		/// valid for the AML engine instance.
		/// </summary>
		private static void SaveConfig()
		{
			// Replaces the whole file with two comment lines and three settings; every other
			// setting lives in the database.
			StreamWriter oWriter = File.CreateText(CONFIG_FILE);

			oWriter.WriteLine("# Automatically generated by AML engine (" + DateTime.Now + ")");
			oWriter.WriteLine("# Before you change the values in this file, you must stop AML engine. Otherwise the changes will be overriden!");

			oWriter.WriteLine("DatabaseDirectory="		+ m_strDBDirectory);
			oWriter.WriteLine("WebServerPorts="			+ Belririo.Convert.ToCSV(m_aWebServerPorts));
			oWriter.WriteLine("WebServerSSLPorts="		+ Belririo.Convert.ToCSV(m_aWebServerSSLPorts));

			oWriter.Close();
		}
		#endregion //Comfortability
		#endregion //Public object methods

		#region Public object properties
        #region Configuration properties

		/// <summary>
		/// Indicates whether the certificate for signing messages is OK.
		/// </summary>
		public bool IsSigningKeyOK
		{
			// Returns false instead of throwing when the signing key cannot be loaded.
			get
			{
				try
				{
					return GetSigningKey() != null;
				}
				catch
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Indicates whether the SSL key is OK.
		/// </summary>
		public bool IsSSLKeyOK
		{
			get
			{
				try
				{
					string strPassword = null;
					// Reads the SSLKeyPass registry value and builds a PKCS12 from ServerCert.cer
					// and ServerKey.pem in the base directory only as a test. The object is
					// discarded, and any exception gives false.
					RegistryKey key = Belririo.Win32.RegistryKeys.GetApplicationLocalMachineRoot("AML");
					strPassword = (string)key.GetValue("SSLKeyPass");
					new PKCS12(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServerCert.cer"), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServerKey.pem"), strPassword);
					return true;
				}
				catch
				{
					return false;
				}
			}
		}

		/// <summary>
		/// License for the application.
		/// </summary>
		private static AMLLicenceManager m_oLicense;
		/// <summary>
		/// The setter stores the key, or "" for null, in row 1 of the AML table before updating the
		/// field, under m_oLockObject.
		/// </summary>
		public AMLLicenceManager License
		{
			get
			{
				return m_oLicense;
			}
			set
			{
				lock(m_oLockObject)
				{
					// store content in the database
					if(value != null)
						Database.ChangeMember(Tables.AML, 1, "License", value.Key);
					else
						Database.ChangeMember(Tables.AML, 1, "License", "");

					m_oLicense = value;
				}
			}
		}

        
		/// <summary>
		/// Application path.
		/// </summary>
		internal static string ApplicationPath
		{
			get
			{
				return m_strApplicationPath;
			}
		}

		/// <summary>
		/// AML configuration file.
		/// </summary>
		public static string ConfigFile
		{
			get
			{
				return CONFIG_FILE;
			}
		}

		/// <summary>
		/// Each setter follows this pattern: it writes to row 1 of Tables.AML first and then to the
		/// field, so if ChangeMember throws, the field keeps its old value.
		/// </summary>
		public int RequiredSelfModeratedMessages
		{
			get
			{
				return m_nRequiredSelfModeratedMessages;
			}
			set
			{
				lock(m_oLockObject)
				{
					// store new value
					Database.ChangeMember(Tables.AML, 1, "SelfModMes", value);
					m_nRequiredSelfModeratedMessages = value;
				}
			}
		}

		public int ListWaybillTimeout
		{
			get
			{
				return m_nListWaybillTimeout;
			}
			set
			{
				lock(m_oLockObject)
				{
					// store new value
					Database.ChangeMember(Tables.AML, 1, "LWTIMEOUT", value);
					m_nListWaybillTimeout = value;
				}
			}
		}

		public int TransmitterThreads
		{
			get
			{
				return m_nTransmitterThreads;
			}
			set
			{
				lock(m_oLockObject)
				{
					// store new value
					Database.ChangeMember(Tables.AML, 1, "TransThrea", value);
					m_nTransmitterThreads = value;
				}
			}
		}

		public string MailFromAddress
		{
			get
			{
				return m_strMailFromAddress;
			}
			set
			{
				// The value is lowercased before the comparison, so a change of case alone returns
				// early. ValidateNewEmail, through Database.CheckNewEmail, runs before anything is
				// stored.
				lock(m_strMailFromAddress)
				{
					value = value.ToLower();
					if(value.Equals(m_strMailFromAddress))
						return;

					ValidateNewEmail(value);

					Database.ChangeMember(Tables.AML, 1, "MailFromAd", value);
					m_strMailFromAddress = value;
				}
			}
		}

		public string AffiliationCode
		{
			get
			{
				return m_strAffCode;
			}
			set
			{
				lock(m_strAffCode)
				{
					// Lowercased and compared like MailFromAddress, but with no validation of the
					// new value.
					value = value.ToLower();
					if(value.Equals(m_strAffCode))
						return;
					
					Database.ChangeMember(Tables.AML, 1, "AMLsAuxS10", value);
					m_strAffCode = value;
				}
			}
		}

		public string HostName
		{
			get
			{
				return m_strHostName;
			}
			set
			{
				lock(m_strHostName)
				{
					Database.ChangeMember(Tables.AML, 1, "HostName", value);
					m_strHostName = value;
				}
			}
		}

		public string POP3Server
		{
			get
			{
				return m_strPOP3Server;
			}
			set
			{
				lock(m_strPOP3Server)
				{
					Database.ChangeMember(Tables.AML, 1, "POP3Server", value);
					m_strPOP3Server = value;
				}
			}
		}

		public string POP3User
		{
			get
			{
				return m_strPOP3User;
			}
			set
			{
				lock(m_strPOP3User)
				{
					Database.ChangeMember(Tables.AML, 1, "POP3User", value);
					m_strPOP3User = value;
				}
			}
		}

		public string POP3Password
		{
			get
			{
				return m_strPOP3Password;
			}
			set
			{
				lock(m_strPOP3Password)
				{
					Database.ChangeMember(Tables.AML, 1, "POP3Pass", value);
					m_strPOP3Password = value;
				}
			}
		}

		public string DisplayEmailName
		{
			get
			{
				return m_strDisplayEmailName;
			}
			set
			{
				lock(m_strDisplayEmailName)
				{
					Database.ChangeMember(Tables.AML, 1, "DispNameEm", value);
					m_strDisplayEmailName = value;
				}
			}
		}

		/// <summary>
		/// Each read loads the member from the database by ID; the setter stores 0 for null.
		/// </summary>
		public Member Admin
		{
			get
			{
				if(m_nAdmin <= 0)
					return null;

				return Member.GetMember(m_nAdmin);
			}
			set
			{
				lock(m_oLockObject)
				{
					// store new value
					int nID = 0;
					if(value != null)
						nID = value.ID;
					Database.ChangeMember(Tables.AML, 1, "Admin", nID);
					m_nAdmin = nID;
				}
			}
		}

		public bool DirectAccessFromInternet
		{
			get
			{
				return m_bDirectAccessFromInternet;
			}
			set
			{
				lock(m_oLockObject)
				{
					// store new value
					Database.ChangeMember(Tables.AML, 1, "DirecAcces", value);
					m_bDirectAccessFromInternet = value;
				}
			}
		}

		/// <summary>
		/// Ports are saved to the config file, not the database. Only the first port is compared,
		/// so going from { 20002, 20004 } to { 20002 } causes no restart. On a restart the
		/// StartPage.url and Documentation.url shortcuts are rewritten to point at localhost on the
		/// new first port, and errors while writing them are ignored.
		/// </summary>
		public int[] WebServerPorts
		{
			get
			{
				return m_aWebServerPorts;
			}
			set
			{
				lock(m_aWebServerPorts)
				{
					bool bEqual	= m_aWebServerPorts.Length > 0 && value.Length > 0 && m_aWebServerPorts[0] == value[0];
					m_aWebServerPorts = value;
					SaveConfig();
					if(!bEqual)
					{
						InternalWebServer.Restart();
						try
						{
							StreamWriter oStartPage = File.CreateText(m_strApplicationPath + "StartPage.url");
							oStartPage.Write("[InternetShortcut]\nURL=http://localhost:" + value[0] + "/MemberSettings.aspx\n");
							oStartPage.Close();

							oStartPage = File.CreateText(m_strApplicationPath + "Documentation.url");
							oStartPage.Write("[InternetShortcut]\nURL=http://localhost:" + value[0] + "/Docs/index.html\n");
							oStartPage.Close();
						}
						catch{}
					}
				}
			}
		}

		/// <summary>
		/// Uses the same first-port rule as WebServerPorts, but writes no shortcut files.
		/// </summary>
		public int[] WebServerSSLPorts
		{
			get
			{
				return m_aWebServerSSLPorts;
			}
			set
			{
				lock(m_aWebServerSSLPorts)
				{
					bool bEqual	= m_aWebServerSSLPorts.Length > 0 && value.Length > 0 && m_aWebServerSSLPorts[0] == value[0];
					m_aWebServerSSLPorts = value;
					SaveConfig();
					if(!bEqual)
					{
						InternalWebServer.Restart();
					}
				}
			}
		}

		/// <summary>
		/// The database is written before the comparison; the server restarts only when the path
		/// text differs, with a case-sensitive comparison.
		/// </summary>
		public string WebRootDirectory
		{
			get
			{
				return m_strWebRootDirectory;
			}
			set
			{
				lock(m_strWebRootDirectory)
				{
					// store new value
					Database.ChangeMember(Tables.AML, 1, "WebRootDir", value);

					bool bEqual	= value.Equals(m_strWebRootDirectory);
					m_strWebRootDirectory	= value;
					if(!bEqual)
					{
						InternalWebServer.Restart();
					}
				}
			}
		}

		public bool UseIIS
		{
			get
			{
				return m_bUseIIS;
			}
			set
			{
				lock(m_oLockObject)
				{
					// store new value
					Database.ChangeMember(Tables.AML, 1, "UseIIS", value);

					// The XOR is true only when the flag actually changes, so the web server
					// restarts only on a real change.
					bool bUpdate = m_bUseIIS ^ value;
					m_bUseIIS = value;
					
					if(bUpdate)
						InternalWebServer.Restart();
				}
			}
		}

		public string WebServerURL
		{
			get
			{
				return m_strWebServerURL;
			}
			set
			{
				lock(m_strWebServerURL)
				{
					// store new value
					Database.ChangeMember(Tables.AML, 1, "ServerURL", value);
					m_strWebServerURL = value;
				}
			}
		}

		public bool UseIISSMTP
		{
			get
			{
				return m_bUseIISSMTP;
			}
			set
			{
				lock(m_oLockObject)
				{
					// store new value
					Database.ChangeMember(Tables.AML, 1, "UseIISSMTP", value);
					m_bUseIISSMTP = value;
				}
			}
		}

		public string IISSMTPFolder
		{
			get
			{
				return m_strIISSMTPFolder;
			}
			set
			{
				lock(m_strIISSMTPFolder)
				{
					// store new value
					Database.ChangeMember(Tables.AML, 1, "IISSMTPDir", value);
					m_strIISSMTPFolder = value;
				}
			}
		}

		public string IISSMTPErrorFolder
		{
			get
			{
				return m_strIISSMTPErrorFolder;
			}
			set
			{
				lock(m_strIISSMTPErrorFolder)
				{
					// store new value
					Database.ChangeMember(Tables.AML, 1, "SMTPErrDir", value);
					m_strIISSMTPErrorFolder = value;
				}
			}
		}

		public IPAddress SMTPOutgoingIP
		{
			get
			{
				return m_oSMTPOutgoingIP;
			}
			set
			{
				lock(m_oLockObject)
				{
					string strSMTPOutIP = "";
					if(value != null)
						strSMTPOutIP = value.ToString();
					// store new value
					Database.ChangeMember(Tables.AML, 1, "SMTPOutgIP", strSMTPOutIP);
					m_oSMTPOutgoingIP = value;
				}
			}
		}

		public ICertificateStorage CertificateStorage
		{
			get
			{
				return m_iCertificateStorage;
			}
		}

		public RememberLoginStates RememberLoginState
		{
			get
			{
				return m_eRememberLoginState;
			}
			set
			{
				lock(m_oLockObject)
				{
					// Enum settings are stored as the string of their integer value.
					Database.ChangeMember(Tables.AML, 1, "RememLogin", ((int)value).ToString());
					m_eRememberLoginState = value;
				}
			}
		}

		public bool DisplayAllListsOnMebersSubscriptionPage
		{
			get
			{
				return m_bDisplayAllListsOnMembersSubscriptionPage;
			}
			set
			{
				lock(m_oLockObject)
				{
					Database.ChangeMember(Tables.AML, 1, "AllLists", value);
					m_bDisplayAllListsOnMembersSubscriptionPage = value;
				}
			}
		}

		/// <summary>
		/// The getter maps zero or a negative value to Timeout.Infinite, so a stored 0 disables
		/// polling and 60000 polls every 60000 ms.
		/// </summary>
		public int POP3period
		{
			get
			{
				if(m_nPOP3period <= 0)
					return Timeout.Infinite;
				else
					return m_nPOP3period;
			}
			set
			{
				lock(m_oLockObject)
				{					
					Database.ChangeMember(Tables.AML, 1, "POP3PERIOD", value);
					m_nPOP3period = value;
					// The timer is rescheduled at once, so this setter requires that Init has
					// already created m_oPOP3Timer.
					m_oPOP3Timer.Change(POP3period,POP3period);
				}
			}

		}

		#region Backup settings
		/// <summary>
		/// Backup directory where to put the AML backup files.
		/// </summary>
		public string BackupDirectory
		{
			get
			{
				return m_strBackupDirectory;
			}
			set
			{
				lock(m_oLockObject)
				{
					Database.ChangeMember(Tables.AML, 1, "BackupDir", value);
					m_strBackupDirectory = value;
				}
			}
		}

		public BackupDays BackupDaysSelection
		{
			get
			{
				return m_eBackupDays;
			}
			set
			{
				lock(m_oLockObject)
				{
					Database.ChangeMember(Tables.AML, 1, "BackupDays", ((int)value).ToString());
					m_eBackupDays = value;
					// The next backup is recomputed inside the lock here; BackupTimeSelection
					// recomputes it after releasing the lock.
					BackupingTimer.CountNextBackup();
				}
			}
		}

		/// <summary>
		/// Time at which the backups should happen.
		/// </summary>
		public int BackupTimeSelection
		{
			get
			{
				return m_nBackupTime;
			}
			set
			{
				lock(m_oLockObject)
				{
					Database.ChangeMember(Tables.AML, 1, "BackupTime", value);
					m_nBackupTime = value;
				}
				BackupingTimer.CountNextBackup();
			}
		}
		#endregion // Backup settings

		public SigningModes SigningMode
		{
			get
			{
				return m_eSigning;
			}
			set
			{
				lock(m_oLockObject)
				{
					Database.ChangeMember(Tables.AML, 1, "SigninMode", ((int)value).ToString());
					m_eSigning = value;
				}
			}
		}

		public EncryptingModes EncryptingMode
		{
			get
			{
				return m_eEncrypting;
			}
			set
			{
				lock(m_oLockObject)
				{
					Database.ChangeMember(Tables.AML, 1, "EncrypMode", ((int)value).ToString());
					m_eEncrypting = value;
				}
			}
		}

		/// <summary>
		/// Stays DateTime.MinValue until Init loads LASTACCESS.
		/// </summary>
		private static DateTime m_dLastAccess = DateTime.MinValue;
		public DateTime LastAccess
		{
			get
			{
				return m_dLastAccess;
			}
			set
			{
				lock(m_oLockObject)
				{
					Database.ChangeMember(Tables.AML, 1, "LastAccess", value);
					m_dLastAccess = value;
				}
			}
		}
		
		#endregion //Configuration properties

		#region Informative properties
		public string Version
		{
			get
			{
				return VERSION;
			}
		}
		#endregion //Informative properties
		#endregion //Public object properties

		#region Operating methods
		/// <summary>
		/// An empty key clears the license. Otherwise the new AMLLicenceManager is built first, so
		/// if it throws the current license is kept. Monitor locks are reentrant, so the setter's
		/// lock on the same object does not block.
		/// </summary>
		public void SetLicense(string strLicenseKey)
		{
			lock(m_oLockObject)
			{
				if(Tools.IsEmpty(strLicenseKey))
					License = null;
				else
					License = new AMLLicenceManager(strLicenseKey);
			}
		}

		/// <summary>
		/// The ReaderWriterLock writer lock belongs to one thread and IsWriterLockHeld checks the
		/// calling thread, so only the thread that ran StopEngine can start the engine again; on
		/// any other thread this does nothing.
		/// </summary>
		public static void StartEngine()
		{
			if(m_oStopProcess.IsWriterLockHeld)
			{
				m_oStopProcess.ReleaseWriterLock();
				Logger.LogMessage(LogLevel.Error, "Engine: Started at " + DateTime.Now);
				m_nEngineStopped = 0;
			}
		}

		/// <summary>
		/// Sets the stop flag first so the pollers stop queuing, then waits for the writer lock,
		/// which is granted once every in-flight IncomingEmailProcess has released its reader lock.
		/// After 120 s it replaces the lock with a new one and acquires that one at once. Old
		/// readers still release the lock instance they copied.
		/// </summary>
		public static void StopEngine()
		{
			if(m_oStopProcess.IsWriterLockHeld)
				return;
			m_nEngineStopped = 1;
			while(true)
			{
				try
				{
					m_oStopProcess.AcquireWriterLock(120000);	// timeout 120 seconds
					Logger.LogMessage(LogLevel.Error, "Engine: Stopped at " + DateTime.Now);
				}
				catch(ApplicationException)
				{
					Logger.LogMessage(LogLevel.Error, "Engine: The stopping of the Engine reached timeout. The Engine will be stopped incorectly.");
					m_oStopProcess = new ReaderWriterLock();
					continue;
				}
				break;
			}
		}

		/// <summary>
		/// The public overload only queues the work; the private static overload builds the
		/// WebMessage and processes it. Web messages do not take the stop reader lock.
		/// </summary>
		public void ProcessWebMessage(IncomingWebMessageTuple oInfo)
		{
			ThreadPool.QueueUserWorkItem(new WaitCallback(ProcessWebMessage), oInfo);
		}
		private static void ProcessWebMessage(object oStateInfo)
		{
			// A thread's Name can be set only once and pool threads are reused, so the name is set
			// only when it is still empty.
			if(Tools.IsEmpty(Thread.CurrentThread.Name))
				Thread.CurrentThread.Name = "Processing of an incomming email. (ThreadID = " + Thread.CurrentThread.GetHashCode() + ")";
			IncomingWebMessageTuple oInfo = (IncomingWebMessageTuple)oStateInfo;
			// build the web message
			WebMessage oWebMessage = new WebMessage(oInfo.m_oSender, oInfo.Subject, oInfo.Body);
			ProcessIncomingMessage(oWebMessage, oInfo.m_aRecipients);
		}

		/// <summary>
		/// Thread process function which takes care about every email.
		/// </summary>
		/// <param name="oStateInfo">Contains the email and list recipient(s) and sender.</param>
		internal static void IncomingEmailProcess(object oStateInfo)
		{
			if(Tools.IsEmpty(Thread.CurrentThread.Name))
				Thread.CurrentThread.Name = "Processing of an incomming email. (ThreadID = " + Thread.CurrentThread.GetHashCode() + ")";

			IncomingEmailTuple oInfo = (IncomingEmailTuple)oStateInfo;
			// go ahead and process the email
			IncomingEmailProcess(oInfo.Email, oInfo.Recipients);
		}
		internal static void IncomingEmailProcess(byte[] aSource, List[] aLists)
		{
			// The local copy makes the release hit the same lock even if StopEngine swaps the
			// field. The -1 timeout waits without limit, so while the engine is stopped new
			// messages block here until StartEngine releases the writer lock.
			ReaderWriterLock oStopProcess = m_oStopProcess;
			oStopProcess.AcquireReaderLock(-1);
			try
			{
				Message oMessage = EmailMessage.Build(aSource);
				// Commands are handled by the message itself and never reach the waybill queue.
				if(oMessage.IsCommand)
				{
					Logger.LogMessage(LogLevel.Error, "Engine: The new email command detected!");
					oMessage.ProcessIncomingCommand(aLists);
					return;
				}

				Logger.LogMessage(LogLevel.Error, "Engine: The new email detected!");
				ProcessIncomingMessage(oMessage, aLists);
			}
			finally
			{
				oStopProcess.ReleaseReaderLock();
			}
		}

		/// <summary>
		/// Collects the list waybills for every target list. If Validate rejects them the message
		/// is dropped without a log entry; otherwise it is attached to the queue. With an empty
		/// list array, Validate receives an empty collection.
		/// </summary>
		private static void ProcessIncomingMessage(Message oMessage, List[] aLists)
		{
			MessageWaybill oMessageWaybill = oMessage.BuildMessageWaybill();
			ArrayList aListWaybills = new ArrayList();
			for(int i=0;i<aLists.Length;i++)
				aListWaybills.AddRange(oMessageWaybill.BuildListWaybill(aLists[i]));
			// validate the messagewaybill
			if(!oMessageWaybill.Validate(aListWaybills))
				return;
				
			// let the engine check the received message
			oMessageWaybill.AttachToQueue();
		}

		public void ValidateNewEmail(string strNewEmail)
		{
			Database.CheckNewEmail(strNewEmail);
		}

		/// <summary>
		/// StopEngine runs first so in-flight messages finish before the web server, the worker
		/// threads, Transmitter and RemoteController are shut down.
		/// </summary>
		public static void Dispose()
		{
			StopEngine();
			InternalWebServer.StopServer();
			ListWaybillThread.Dispose();
			MemberWaybillThread.Dispose();
			Transmitter.Dispose();
			RemoteController.Dispose();
		}

		#endregion //Operating methods

		#region Signing

		/// <summary>
		/// Gets the key for signing the messages.
		/// </summary>
		/// <returns>PFXKey for signing the messages.</returns>
		internal static PKCS12 GetSigningKey()
		{
			// The cached key is reloaded when none is loaded or when the last-write time of
			// SigningKey.pfx has changed. Any exception clears the cache and returns null, so the
			// next call tries again.
			try
			{
				lock(m_oSigningLock)
				{
					if(m_oSigningKey == null || File.GetLastWriteTime(ApplicationPath + "SigningKey.pfx").CompareTo(m_dSigningKeyTime) != 0)
					{
						// the key has been changed or is not loaded at all
						// create the key
						m_dSigningKeyTime = File.GetLastWriteTime(ApplicationPath + "SigningKey.pfx");
						string strPassword = null;
						RegistryKey key = Belririo.Win32.RegistryKeys.GetApplicationLocalMachineRoot("AML");
						strPassword = (string)key.GetValue("SigningKeyPass");
						m_oSigningKey = new PKCS12(ApplicationPath + "SigningKey.pfx", strPassword);
					}
				}
				return m_oSigningKey;
			}
			catch(Exception)
			{
				m_oSigningKey = null;
				return null;
			}
		}

		#endregion //Signing

		#region Properties
		/// <summary>
		/// Gets the number of lists.
		/// </summary>
		public int NumOfLists
		{
			get
			{
				// Each read queries the database; no count is cached.
				return Database.GetNumOfLists();
			}
		}

		/// <summary>
		/// Gets the number of members.
		/// </summary>
		public int NumOfMembers
		{
			get
			{
				return Database.GetNumOfMembers();
			}
		}

		/// <summary>
		/// Get the service instance - singleton implementation.
		/// </summary>
		public static AML Instance
		{
			get
			{
				return m_oInstance;
			}
		}

		/// <summary>
		/// Get the AML service name.
		/// </summary>
		public static string ServiceName
		{
			get
			{
				return "AML Server Service";
			}
		}

		/// <summary>
		/// Get the AML service installer program location.
		/// </summary>
		public static string ServiceInstallerLocation
		{
			get
			{
				// Built from the AppDomain base directory, not from the path passed to Init.
				return AppDomain.CurrentDomain.BaseDirectory + "AML Server Service.exe";
			}
		}

		/// <summary>
		/// Get the AML service display name.
		/// </summary>
		public static string ServiceDisplayName
		{
			get
			{
                return ServiceName;
			}
		}

		/// <summary>
		/// Indicates whether the engine was stopped.
		/// </summary>
		public bool EngineStopped
		{
			get
			{
				// True only while the flag holds 1.
				return m_nEngineStopped == 1;
			}
		}

		/// <summary>
		/// Database directory location.
		/// </summary>
		public static string DatabaseDirectory
		{
			get
			{
				return m_strDBDirectory;
			}
		}

		#endregion // Properties

		#region public enums
        /// <summary>
        /// These values are stored as integers, so DoNotAllow=0, RememberEmail=1 and
        /// RememberEmailAndPassword=2 must keep their order.
        /// </summary>
        public enum RememberLoginStates:int{DoNotAllow, RememberEmail, RememberEmailAndPassword};
		/// <summary>
		/// Stored as integers: Daily=0, Monday=1 through Sunday=7, OnWeekdays=8, Never=9;
		/// reordering would change the meaning of saved settings.
		/// </summary>
		public enum BackupDays:int{Daily = 0, Monday, Tuesday, Wednesday, Thursday, Friday, Saturday, Sunday, OnWeekdays, Never};
		#endregion
	}
}

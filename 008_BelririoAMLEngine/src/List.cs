namespace Belririo.AML.Engine
{
	using System;
	using System.Security;
	using System.Security.Cryptography.X509Certificates;
	using Belririo.Logger;
	using System.Data.SqlClient;
	using System.Collections;
	using System.Text;
	using System.Threading;
	using System.Net.Mail;
	using Belririo.SecureMail.Engine;
	using System.Collections.Specialized;
	using Belririo.POP3.Client;
	using Belririo.IO;
	using Belririo.Security;
	
	/// <summary>
	/// Defines a single list on a remote AML host
	/// </summary>
	public class List : Cached, IListContainer
	{
		#region Object internal

		/// <summary>
		/// List name
		/// </summary>
		private string				m_strName;

		/// <summary>
		/// List ID
		/// </summary>
		private int					m_nID				= -1;

		/// <summary>
		/// Maximum mail size in bytes, accepted on this list
		/// </summary>
		private int					m_nMaxMailSize		= -1;

		/// <summary>
		/// Safe extensions
		/// </summary>
		private StringCollection	m_oSafeExtensions   = new StringCollection();

		/// <summary>
		/// Forbidden extensions
		/// </summary>
		private StringCollection	m_oForbiddenExtensions  = new StringCollection();

		/// <summary>
		/// Number of messages from a new author that should be moderated before author becomes excluded from moderation
		/// </summary>
		private int					m_nModeratedMessages	= 0;

		/// <summary>
		/// Number of seconds while a moderation approval is valid
		/// </summary>
		private int					m_nApprovalTimeout		= 0;

		/// <summary>
		/// Email, to which messages sent to the list
		/// </summary>
		private string				m_strEmail				= "";

		/// <summary>
		/// Short description of the list (subject line)
		/// </summary>
		private string				m_strDescription		= "";

		/// <summary>
		/// Long description of the list (body text)
		/// </summary>
		private string				m_strLongDescription	= "";

		/// <summary>
		/// Default codepage for the list
		/// </summary>
		private Encoding			m_oDefaultCharset		= Encoding.UTF8;

		/// <summary>
		/// FromField mode
		/// </summary>
		private FromFields			m_eFromField			= FromFields.Sender;

		/// <summary>
		/// ReplyToField mode
		/// </summary>
		private ReplyToFields		m_eReplyToField			= ReplyToFields.List;

		/// <summary>
		/// Message signing mode
		/// </summary>
		private SigningModes	m_eSigning = SigningModes.IfPossible;

		/// <summary>
		/// Message encryption mode
		/// </summary>
		private EncryptingModes	m_eEncrypting				= EncryptingModes.Never;

		/// <summary>
		/// Who can subscribe to this list
		/// </summary>
		private AllowToCommand		m_eAllowToSubscribe		= AllowToCommand.Anybody;

		/// <summary>
		/// Who can unsubscribe from this list
		/// </summary>
		private AllowToCommand		m_eAllowToUnsubscribe	= AllowToCommand.Anybody;

		/// <summary>
		/// Who can change subscriber's settings on this list
		/// </summary>
		private AllowToCommand		m_eAllowToChangeSubscription	= AllowToCommand.Anybody;

		/// <summary>
		/// How to authenticate list subscription
		/// </summary>
		private AuthenticationMethod	m_eSubscriptionAuthorizationRequired	= AuthenticationMethod.ResentCode;

		/// <summary>
		/// Send welcoming letter settings
		/// </summary>
		private WelcomeModes		m_eWelcomeMode	= WelcomeModes.Always;

		/// <summary>
		/// How to authenticate change of subscription
		/// </summary>
		private AuthenticationMethod	m_eChangeSubscriptionAuthorizationRequired	= AuthenticationMethod.ResentCode;

		/// <summary>
		/// Report subscription changes to moderators
		/// </summary>
		private ReportChangesModes	m_eReportChangesMode	= ReportChangesModes.Always;

		/// <summary>
		/// How to authenticate unsubscription from the list
		/// </summary>
		private AuthenticationMethod	m_eUnsubscriptionAuthorizationRequired	= AuthenticationMethod.ResentCode;	
	
		/// <summary>
		/// Send goodbye message settings
		/// </summary>
		private GoodbyeModes		m_eGoodbyeMode	= GoodbyeModes.Always;

		/// <summary>
		/// Whose archive is available on request by this post
		/// </summary>
		private ListMembersHierarchy	m_eCanReadArchive		= ListMembersHierarchy.Subscriber;

		/// <summary>
		/// Subscribers list can be sent to
		/// </summary>
		private ListMembersHierarchy	m_eCanAccessSubscribers	= ListMembersHierarchy.Moderator;

		/// <summary>
		/// Who can post to a list
		/// </summary>
		private ListMembersHierarchy	m_eCanPost				= ListMembersHierarchy.Subscriber;

		/// <summary>
		/// How sender must be authenticated for posting to a list
		/// </summary>
		private AuthenticationMethod	m_eAuthorAuthentication	= AuthenticationMethod.EmailAddress;

		/// <summary>
		/// Moderation mode
		/// </summary>
		private ModerationModes		m_eModerationMode			= ModerationModes.FirstMessages;

		/// <summary>
		/// Where's the number of moderated messages stored?
		/// </summary>
		private ModeratedMessagesRegionModes	m_eModeratedMessagesRegion	= ModeratedMessagesRegionModes.List;

		/// <summary>
		/// Is advertised publicly
		/// </summary>
		private bool				m_bPublic						= true;

		/// <summary>
		/// List supervisor (smaller authority than admin)
		/// </summary>
		private int					m_nSupervisor					= 0;

		/// <summary>
		/// Maximum number of attachments
		/// </summary>
		private int					m_nMaxAttNum					= -1;

		/// <summary>
		/// Message source for this list
		/// </summary>
		private MessageSources		m_eMessageSource				= MessageSources.IIS;

		/// <summary>
		/// Insert confirmation codes on confirmation page
		/// </summary>
		private bool				m_bInsertConfirmationCodes		= true;

		/// <summary>
		/// Show email address of senders of subscribers list, if True
		/// </summary>
		private bool				m_bShowSendersEmail				= true;

		/// <summary>
		/// Authentication method required on moderation stage
		/// </summary>
		private AuthenticationMethod m_eModerationAuthenticationRequired = AuthenticationMethod.ResentCode;

		/// <summary>
		/// Maximum attachment size
		/// </summary>
		private int					m_nMaxAttachmentSize			= 100;

		/// <summary>
		/// Login and password for POP3 messages sent to this list
		/// </summary>
		private POP3Structure		m_sPOP3;

		/// <summary>
		/// Login and password for important AML messages sent to this list
		/// </summary>
		private	POP3Structure		m_sErrorPOP3;

		/// <summary>
		/// PrivateKey used to sign messages
		/// </summary>
		private string				m_strPrivateKey;

		/// <summary>
		/// Password for the PrivateKey
		/// </summary>
		private string				m_strPrivateKeyPassword;

		#endregion

		#region Object handling

		/// <summary>
		/// Defines list field, from which message sender is taken
		/// </summary>
		public enum FromFields
		{
			Sender,		// From: field is copied from message
			List,		// From: field is set to the list email
			System,		// From: field is set to the system email
		}
		
		/// <summary>
		/// Defines list field, to which auto replies are sent
		/// </summary>
		public enum ReplyToFields
		{
			List,		// Reply-To: field is set to the list
			NotSet,		// Reply-To: field is not set
			Sender,		// Reply-To: field is set to the sender of the message
		}
		
		/// <summary>
		/// Defines who can post to a list
		/// </summary>
		public enum AllowToCommand
		{
			/// <summary>
			/// Anybody
			/// </summary>
			Anybody,

			/// <summary>
			/// Only if list did send special notice first
			/// </summary>
			WithApproval,

			/// <summary>
			/// Only list owners
			/// </summary>
			Moderators,

			/// <summary>
			/// Only supervisor
			/// </summary>
			Supervisor
		}
	
		/// <summary>
		/// Defines how and where the list should be moderated
		/// </summary>
		public enum ModerationModes
		{
			Moderated,			// Always
			FirstMessages,		// Until X messages is moderated
			NotModerated		// Never
		}

		/// <summary>
		/// Defines whether the number of moderated messages should be counted against
		/// user list, or the system account
		/// </summary>
		public enum ModeratedMessagesRegionModes
		{
			List,		// Count against the list user record
			System,		// Count against the system record
		}
		
		/// <summary>
		/// Defines when a welcome message should be sent
		/// </summary>
		public enum WelcomeModes
		{
			/// <summary>
			/// Never
			/// </summary>
			Never,

			/// <summary>
			/// Always
			/// </summary>
			Always,
		}
		
		/// <summary>
		/// Defines when a goodbye message should be sent
		/// </summary>
		public enum GoodbyeModes
		{
			/// <summary>
			/// Never
			/// </summary>
			Never,

			/// <summary>
			/// Always
			/// </summary>
			Always,
		}
		
		/// <summary>
		/// Defines when subscription changes should be reported
		/// </summary>
		public enum ReportChangesModes
		{
			/// <summary>
			/// Never
			/// </summary>
			Never,

			/// <summary>
			/// Always
			/// </summary>
			Always,
		}
		
		/// <summary>
		/// Defines where to get new messages from
		/// </summary>
		public enum MessageSources
		{
			/// <summary>
			/// From POP3 mail box
			/// </summary>
			POP3,

			/// <summary>
			/// From IIS 6 POST submission
			/// </summary>
			IIS,

			/// <summary>
			/// Manual console submission only
			/// </summary>
			UIOnly
		}

		// To create the Admin List instance
		private List()
		{
		}

		/// <summary>
		/// Creates a new list account
		/// </summary>
		/// <param name="strEmailAddress"></param>
		public List(string strEmailAddress)
		{
			// Addresses are stored lower-case so that FindByEmail, which lowers its argument too,
			// matches regardless of case.
			strEmailAddress = strEmailAddress.ToLower();

			// Ensure, that email address is valid
			AML.Instance.ValidateNewEmail(strEmailAddress);

			// Create account
			Init(AML.Database.CreateList(strEmailAddress));

			// If admin is not set, set him as a supervisor
			if(Supervisor == null)
				Supervisor = AML.Instance.Admin;

			// Subscribe supervisor
			try
			{
				// The supervisor is also given moderator settings on the new list. A failure here
				// is ignored, because the list itself already exists.
				MemberListSettings oSettings = new MemberListSettings(ID, Supervisor.ID);
				oSettings.Permission = ListPermission.Moderator;
			}
			catch {}
		}

		/// <summary>
		/// Initialize object from database
		/// </summary>
		private void Init(int nID)
		{
			Init(AML.Database.GetListInfo(nID));
		}

		/// <summary>
		/// Initialize object from a hashtable
		/// </summary>
		private void Init(Hashtable oMembers)
		{
			// Main info
			m_nID = (int)oMembers["ID"];
			// Every column is cast straight from the row. A missing key or a DBNull value throws
			// here, and the object is then left partly filled. GetList(int) turns that into a null
			// result.
			m_eAuthorAuthentication	= (AuthenticationMethod)((int)oMembers["AUTH4POST"]);
			m_nMaxMailSize			= (int)oMembers["MAXMAILSIZ"];
			m_oForbiddenExtensions.Clear();
			// Extensions are kept as a CSV string in one column and split back into the collection
			// here. Clearing first lets Init be repeated without piling up duplicates.
			m_oForbiddenExtensions.AddRange(Belririo.Convert.StringsFromCSV((string)oMembers["FORBIDENAT"]));
			m_oSafeExtensions.Clear();
			m_oSafeExtensions.AddRange(Belririo.Convert.StringsFromCSV((string)oMembers["SAFEATTACH"]));

			m_nModeratedMessages	= (int)oMembers["MODSUCCMES"];
			m_eModeratedMessagesRegion
									= (ModeratedMessagesRegionModes)((int)oMembers["SUCCMESREG"]);
			m_nApprovalTimeout		= (int)oMembers["APPTIMEOUT"];

			// Server login info
			m_sPOP3.Server			= ((string)oMembers["POP3SERVER"]).Trim();
			m_sPOP3.Login			= ((string)oMembers["POP3LOGIN"]).Trim();
			m_sPOP3.Password		= ((string)oMembers["POP3PASS"]).Trim();
			m_sPOP3.Port			= (int)oMembers["POP3PORT"];
			m_sErrorPOP3.Server		= ((string)oMembers["ERRPOP3SRV"]).Trim();
			m_sErrorPOP3.Login		= ((string)oMembers["EPOP3LOGIN"]).Trim();
			m_sErrorPOP3.Password	= ((string)oMembers["ERPOP3PASS"]).Trim();
			m_sErrorPOP3.Port		= (int)oMembers["ERPOP3PORT"];

			// List info
			m_strEmail				= ((string)oMembers["EMAIL"]).Trim();
			m_strName				= ((string)oMembers["NAME"]).Trim();
			m_strDescription		= ((string)oMembers["DESCRIP"]).Trim();
			m_strLongDescription	= ((string)oMembers["LONGDESC"]).Trim();
			m_strPrivateKey			= ((string)oMembers["PRIVATEKEY"]).Trim();
			m_strPrivateKeyPassword	= ((string)oMembers["KEYPASWORD"]).Trim();
			m_eFromField			= (List.FromFields)((int)oMembers["FROMFIELD"]);
			m_eReplyToField			= (List.ReplyToFields)((int)oMembers["REPLYTOFIE"]);
			m_eSigning				= (SigningModes)((int)oMembers["SIGNING"]);
			m_eEncrypting			= (EncryptingModes)((int)oMembers["ENCRYPTING"]);
			m_eAllowToSubscribe		= (List.AllowToCommand)((int)oMembers["ALLOWTOSUB"]);
			m_eAllowToChangeSubscription
									= (List.AllowToCommand)((int)oMembers["ALLOWTOCHA"]);
			m_eAllowToUnsubscribe	= (List.AllowToCommand)((int)oMembers["ALLOWTOUNS"]);
			m_eWelcomeMode			= (List.WelcomeModes)((int)oMembers["WELCOMEMOD"]);
			m_eReportChangesMode	= (List.ReportChangesModes)((int)oMembers["REPORTMODE"]);
			m_eGoodbyeMode			= (List.GoodbyeModes)((int)oMembers["GOODBYEMOD"]);
			m_eCanReadArchive		= (ListMembersHierarchy)((int)oMembers["READARCHIV"]);
			m_eCanAccessSubscribers	= (ListMembersHierarchy)((int)oMembers["ACCTOSUBS"]);
			m_eCanPost				= (ListMembersHierarchy)((int)oMembers["CANPOST"]);
			m_eModerationMode		= (List.ModerationModes)((int)oMembers["MODERATION"]);
			// The stored value is a code page number, as written by DefaultCharset. An unknown
			// code page makes GetEncoding throw.
			m_oDefaultCharset		= Encoding.GetEncoding((int)oMembers["DEFCHARSET"]);
			m_nSupervisor			= (int)oMembers["SUPERVISOR"];

			m_eSubscriptionAuthorizationRequired
									= (AuthenticationMethod)((int)oMembers["SUBCONFREQ"]);
			m_eChangeSubscriptionAuthorizationRequired
									= (AuthenticationMethod)((int)oMembers["CHASUBCONF"]);
			m_eUnsubscriptionAuthorizationRequired
									= (AuthenticationMethod)((int)oMembers["UNSUBCONF"]);
			m_bPublic				= (bool)oMembers["PUBLIC"];
			m_bInsertConfirmationCodes	= (bool)oMembers["INSCONFCOD"];
			m_bShowSendersEmail		= (bool)oMembers["SHOWEMAIL"];
			m_nMaxAttNum			= (int)oMembers["MAXATTNUM"];
			m_eMessageSource		= (MessageSources)((int)oMembers["MSGSRC"]);
			m_eModerationAuthenticationRequired 
									= (AuthenticationMethod)((int)oMembers["MODAUTHREQ"]);

			// Cache the list
			AddToCache();
		}

		/// <summary>
		/// Process message goes to a list
		/// </summary>
		/// <param name="oSender">Message sender</param>
		/// <returns></returns>
		public bool Moderated(Member oSender)
		{
			// Determine, what listsettings to read
			MemberListSettings  oSettings = MemberListSettings.GetUsableSettings(ID, oSender.ID);

			// If user is moderator, do not moderate
			if(GetMemberPositions(oSender) >= ListMembersHierarchy.Moderator)
				return false;

			// If user is explicitly excluded, approve
			if(oSettings.Permission > 0)
				return false;

			// If user permissions are explicitly set to moderate, moderate
			if(oSettings.Permission < 0)
				return true;

			// Account is transparent base on this point
			// List is regularly moderated, so message will be moderated
			if(ModerationMode == ModerationModes.Moderated)
				return true;

			// List is not moderated, allow
			if(ModerationMode == ModerationModes.NotModerated)
				return false;

			// Check moderation success part
			// Input and return successfully delivered messages count
			// ListSettings region
			if(m_eModeratedMessagesRegion == ModeratedMessagesRegionModes.List)
				// If the user has posted more messages than this value, request no more approval
				return ModeratedMessages > oSettings.SuccessfulPosts;
			// Member region
			else
				return ModeratedMessages > oSender.SuccessfulPosts;
		}

		/// <summary>
		/// Returns member position in a list
		/// </summary>
		/// <param name="oMember"></param>
		/// <returns></returns>
		public ListMembersHierarchy GetMemberPositions(Member oMember)
		{
			// Anyone is always appliable
			ListMembersHierarchy oPosition = ListMembersHierarchy.Anyone;
			
			// A null result means the member has no subscription here. The member then keeps
			// Anyone, unless the supervisor or admin checks below add a flag.
			MemberListSettings oSettings = oMember.GetSubsriptionSettings(this);
			
			// Test, whether member is subscriber
			if(oSettings != null)
			{
				// Assigned rather than OR-ed, so Anyone is replaced once the member is known to
				// subscribe. The later flags are OR-ed on top. A subscribed moderator, for
				// example, ends up as Subscriber | Moderator.
				oPosition  = ListMembersHierarchy.Subscriber;

				// SubscriptionSettings does not contain Supervisor state, so test for moderator
				if(oSettings.IsModerator)
					oPosition |= ListMembersHierarchy.Moderator;
			}

			// Test, whether member is supervisor of this list
			if(oMember.Equals(Supervisor))
					oPosition |= ListMembersHierarchy.Supervisor;

			// Test, whether member is admin of the system
			oPosition |= (oMember.Equals(AML.Instance.Admin) ? ListMembersHierarchy.Admin : 0);

			// The result is a flag set. Callers compare it with >= as well, so the enum values
			// must rise with authority.
			return oPosition;
		}

		#endregion

		#region Handling of groups of items

		/// <summary>
		/// Returns default list. Redirect to Get(0)
		/// </summary>
		/// <returns>Default list or null</returns>
		public static List GetDefaultList()
		{
			// List 0 serves as the default list.
			return List.GetList(0);
		}

		/// <summary>
		/// Returns List with specified ID
		/// </summary>
		/// <param name="nID">List ID</param>
		/// <returns>List or null if no list found</returns>
		internal static List GetList(int nID)
		{
			// Try to find in the cache
			List oList = (List) List.FindInCache("List", nID.ToString());
	
			// If the list was not cached, read it from the DB
			if(oList == null)
			{
				// Uses the private constructor, which does not touch the database. Init fills the
				// object and caches it.
				oList = new List();
				try
				{
					oList.Init(AML.Database.GetListInfo(nID));
				}
				catch
				{
					// Any load failure, including a missing row, is reported as null rather than
					// as an exception.
					return null;
				}
			}

			return oList;
		}
		
		/// <summary>
		/// Returns List initialized from hashtable
		/// </summary>
		/// <param name="oData">Hashtable with List data</param>
		/// <returns>List</returns>
		private static List GetList(Hashtable oData)
		{
			// Try to find in the cache
			List oList = (List) List.FindInCache("List", ((int)oData["ID"]).ToString());
	
			// If the list was not cached, read it from the hashtable
			if(oList == null)
			{
				// Unlike GetList(int), a bad row here throws to the caller.
				oList = new List();
				oList.Init(oData);
			}

			return oList;
		}

		/// <summary>
		/// Returns the array with all the lists registered in the system
		/// </summary>
		/// <returns>
		/// List with all the lists or 
		/// null if no default server IS selected
		/// </returns>
		public static List[] GetLists()
		{
			// A null result from the database becomes an empty array, so callers never need to
			// check for null.
			ArrayList	oLists = AML.Database.GetLists();

			// If result set is empty, return empty array
			if(oLists == null)
				return new List[0];

			// If result set is not empty, return initialized array of userAccounts
			List[] retList = new List[oLists.Count];
			int i = 0;
			foreach(Hashtable oInfo in oLists)
				retList[i++] = GetList(oInfo);

			return retList;
		}

		/// <summary>
		/// Returns the array with all the lists registered in the system
		/// </summary>
		/// <returns>
		/// List with all the lists or 
		/// null if no default server IS selected
		/// </returns>
		public static List[] GetLists(int nStartIndex, int nCount)
		{
			ArrayList	oLists = AML.Database.GetLists(nStartIndex, nCount);

			// If result set is empty, return empty array
			if(oLists == null)
				return new List[0];

			// If result set is not empty, return initialized array of userAccounts
			List[] retList = new List[oLists.Count];
			int i = 0;
			foreach(Hashtable oInfo in oLists)
				retList[i++] = GetList(oInfo);

			return retList;
		}
		
		/// <summary>
		/// Returns lists count in the database
		/// </summary>
		public static int CountLists()
		{
			return AML.Database.CountLists();
		}
		
		/// <summary>
		/// Returns the array with all the public lists registered in the system
		/// </summary>
		/// <returns>
		/// List with public lists or 
		/// null if no default server IS selected
		/// </returns>
		public static List[] GetPublicLists()
		{
			ArrayList	oLists = AML.Database.GetPublicLists();

			// If result set is empty, return empty array
			if(oLists == null)
				return new List[0];

			// If result set is not empty, return initialized array of userAccounts
			List[] retList = new List[oLists.Count];
			int i = 0;
			foreach(Hashtable oInfo in oLists)
				retList[i++] = GetList(oInfo);

			return retList;
		}

		/// <summary>
		/// Returns the array with all the public lists registered in the system
		/// </summary>
		/// <returns>
		/// List with public lists or 
		/// null if no default server IS selected
		/// </returns>
		public static List[] GetPublicLists(int nStartIndex, int nCount)
		{
			ArrayList	oLists = AML.Database.GetPublicLists(nStartIndex, nCount);

			// If result set is empty, return empty array
			if(oLists == null)
				return new List[0];

			// If result set is not empty, return initialized array of userAccounts
			List[] retList = new List[oLists.Count];
			int i = 0;
			foreach(Hashtable oInfo in oLists)
				retList[i++] = GetList(oInfo);

			return retList;
		}

		/// <summary>
		/// Returns public lists count in the database
		/// </summary>
		public static int CountPublicLists()
		{
			return AML.Database.CountPublicLists();
		}

		#endregion

		#region Nested lists

		/// <summary>
		/// Unset this list as a nested list for list oNestedList
		/// </summary>
		public bool UnsetNestedList(List oNestedList)
		{
			return AML.Database.UnsetNestedList(ID, oNestedList.ID);
		}

		/// <summary>
		/// Set this list as a nested list of list oNestedList
		/// </summary>
		public bool SetNestedList(List oNestedList)
		{
			return AML.Database.SetNestedList(ID, oNestedList.ID);
		}

		/// <summary>
		/// Returns the list of nested lists
		/// </summary>
		public List[] GetNestedLists()
		{
			ArrayList	oIDs = AML.Database.GetNestedListsIDs(ID);
			List[]		oNestedLists = new List[oIDs.Count];
			
			int i = 0;
			// Each ID goes through GetList(int), so a nested list that cannot be loaded leaves a
			// null slot in the array.
			foreach(int nID in oIDs)
				oNestedLists[i++] = GetList(nID);

			return oNestedLists;
		}

		#endregion

		#region Handling individual items

		/// <summary>
		/// Deletes the list
		/// </summary>
		/// <remarks>
		/// The object should not be used following the deletion call. 
		/// Some of its members can still return values based on the data 
		/// read before deletion, however, they will do that for the first
		/// time only. 
		/// </remarks>
		public void Delete()
		{
			// Make this operation thread safe
			lock (this)
			{
				// Just delete the info from the table
				AML.Database.DeleteList(ID);

				//
				// Invalidate local caches
				//
				this.ClearTableCache();
				// Whole tables are cleared because cached entries are not indexed by list. This
				// costs reloads for every other list as well.
				Cached.ClearTableCache("ListWaybill");
				Cached.ClearTableCache("MemberWaybill");

				// Clear all MemberListSettings linked with deleted list
				Cached.ClearTableCache("MemberListSettings");
			}
		}

		/// <summary>
		/// Returns list by its address
		/// </summary>
		/// <param name="strEmail">Email</param>
		/// <returns>List or null</returns>
		public static List FindByEmail(string strEmail)
		{
			// Lowered to match how addresses are stored.
			strEmail = strEmail.ToLower();

			Hashtable oData = AML.Database.FindListByEmail(strEmail);
			
			// If no such list, just return null
			if(oData == null)
				return null;

			return GetList(oData);
		}

		#endregion

		#region MemberListSettings collection handling
		internal static MemberListSettings GetDefaultMemberSettings(int nListID)
		{
			// Member ID 0 holds the list-wide default settings. They are created when missing, so
			// this never returns null.
			MemberListSettings	oSettings = MemberListSettings.GetSettings(nListID, 0);
			
			if(oSettings == null)
				oSettings = new MemberListSettings(nListID, 0);

			return oSettings;
		}

		/// <summary>
		/// Cancels all the member subscriptions
		/// </summary>
		public void CancelSubscriptions()
		{
			AML.Database.CancelListSubscriptions(ID);
		}

		/// <summary>
		/// Returns all the members on the list
		/// </summary>
		public MemberListSettings[] GetMembers()
		{
			// A non-empty result is converted row by row, and each row is resolved through the
			// settings cache.
			ArrayList		oMembers = AML.Database.GetListMembers(ID);
			
			// If list is empty, just return an empty array
			if(oMembers.Count == 0)
				return new MemberListSettings[0];

			// Convert values to array of MemberListSettings
			int i						= 0;
			MemberListSettings[] oRets	= new MemberListSettings[oMembers.Count];
			foreach(Hashtable oInfo in oMembers)
				oRets[i++] = MemberListSettings.GetSettings(oInfo);

			return oRets;
		}
		
		/// <summary>
		/// Returns moderators only
		/// </summary>
		public Member[] GetModerators()
		{
			ArrayList		oResults = AML.Database.GetListModerators(ID);
			
			if(oResults.Count == 0)
				return new Member[0];

			int i = 0;
			Member[] oRets = new Member[oResults.Count];
			// Each moderator is loaded by ID. The array keeps the order in which the database
			// returned them.
			foreach(int nMemberID in oResults)
				oRets[i++] = Member.GetMember(nMemberID);

			return oRets;
		}

		#endregion


		private object POP3RuningLock =  new object();

		/// <summary>
		/// Gets POP3 letters from the list mail server
		/// Returns number of retrieved messages
		/// </summary>
		public int GetNewMessagesFromPOP3Server()
		{
			// Stays 0 when the mailbox is empty or the engine is stopped.
			int No = 0;
			// One fetch at a time per list object. Two concurrent sessions on the same mailbox
			// could both retrieve and queue the same message.
			lock(POP3RuningLock)
			{
				POPClient oPop = new POPClient();
				try
				{		
					// Checked before connecting, so a stopped engine opens no POP3 session and the
					// method returns 0.
					if(AML.Instance.EngineStopped)
						return 0;

					oPop.Connect(POP3);
					if(oPop.GetNumberOfEmails() > 0)
					{						
						No = 1;
						// POP3 message numbers are 1-based, so the loop runs from 1 up to and
						// including the mailbox count. The count is read again on each pass, so
						// messages that arrive during the loop are picked up too.
						for(;No<oPop.GetNumberOfEmails()+1;No++)
						{
							if(AML.Instance.EngineStopped)
							{
								// On a stop request, step back one so that No counts only the
								// messages already queued. The method returns that number.
								No--;
								break;
							}
							// Each message is retrieved and handed to the thread pool before it is
							// deleted from the mailbox. If Retrieve throws, the delete is skipped
							// and the message stays on the server for the next poll. Processing
							// runs in parallel with this loop, so messages from one fetch may
							// finish in any order.
							ThreadPool.QueueUserWorkItem(new WaitCallback(AML.IncomingEmailProcess), 
								new IncomingEmailTuple(oPop.Retrieve(No), new List[]{this}));
							// In POP3 a delete only takes effect when the session ends normally.
							// Disconnect in the finally block is what commits the deletes queued
							// in this loop.
							oPop.Delete(No);
						}
					}
				}
				catch(Exception ex)
				{			
					// Any failure ends the fetch quietly. The caller only sees the count of
					// messages queued before the error.
					Logger.LogMessage(LogLevel.Error, "Email POP3 : Exception thrown: "+ex.Message);
					Logger.LogMessage(LogLevel.Details, "Email POP3: Stack: "+ex.StackTrace);
				}
				finally
				{
					
					// Disconnect errors are swallowed so a broken connection cannot hide the
					// exception already logged above or escape from this method.
					try{oPop.Disconnect();}catch{}
				}
			}			
			return No;
		}


		#region Properties
			
		/// <summary>
		/// Returns ID of a list
		/// </summary>
		public int ID { get { return m_nID; } }

		/// <summary>
		/// POP3 connection settings
		/// </summary>
		public POP3Structure POP3 { set {lock(this){AML.Database.ChangeMember(Tables.List, ID, "POP3Server"	, value.Server);
			AML.Database.ChangeMember(Tables.List, ID, "POP3Login"	, value.Login);
			AML.Database.ChangeMember(Tables.List, ID, "POP3Pass"	, value.Password);
			AML.Database.ChangeMember(Tables.List, ID, "POP3Port"	, value.Port);
			// The four columns are written one by one. A failure partway can leave the row with
			// some new and some old values, while the field keeps the old structure.
			m_sPOP3						= value;}}
			get {return m_sPOP3;}}

		/// <summary>
		/// Sets POP3 server, login and password
		/// </summary>
		public void SetPOP3(string Host, string Name, string Pass)
		{
			// Only server, login and password are set. Port keeps the default value of a new
			// structure.
			POP3Structure sPOP3 = new POP3Structure();
			sPOP3.Server	= Host;
			sPOP3.Login		= Name;
			sPOP3.Password	= Pass;
			POP3 = sPOP3;
		}

		/// <summary>
		/// Who's authentication is required to post messages to this list
		/// </summary>
		public AuthenticationMethod AuthorAuthentication		{ set {lock(this){AML.Database.ChangeMember(Tables.List, ID, "Auth4Post"	, ((int)value).ToString());
			m_eAuthorAuthentication	= value;}}
			get {return m_eAuthorAuthentication;}}

		/// <summary>
		/// Maximum mail size in bytes, accepted on this list
		/// </summary>
		public int MaxMailSize					{ set {lock(this){AML.Database.ChangeMember(Tables.List, ID, "MaxMailSiz"	, value);
			m_nMaxMailSize			= value;}}
			get {return m_nMaxMailSize;}}

		/// <summary>
		/// Poles maximum number of attachments
		/// </summary>
		public int MaxAttNum					{ set {lock(this){AML.Database.ChangeMember(Tables.List, ID, "MaxAttNum"	, value);
			m_nMaxAttNum			= value;}}
			get {return m_nMaxAttNum;}}

		/// <summary>
		/// Number of the messages, sent to moderator on approval, before sender is 
		/// considered permenently validated
		/// </summary>
		public int ModeratedMessages			{ set {lock(this){AML.Database.ChangeMember(Tables.List, ID, "ModSuccMes"	, value);
			m_nModeratedMessages	= value;}}
			get {return m_nModeratedMessages;}}

		/// <summary>
		/// Moderation mode
		/// </summary>
		public ModerationModes ModerationMode	{ set {lock(this){AML.Database.ChangeMember(Tables.List, ID, "Moderation"	, ((int)value).ToString());
			m_eModerationMode		= value;}}
			get {return m_eModerationMode;}}
				
		/// <summary>
		/// Approval timeout in seconds
		/// </summary>
		public int ApprovalTimeout				{ set {lock(this){AML.Database.ChangeMember(Tables.List, ID, "AppTimeOut"	, value);
			m_nApprovalTimeout		= value;}}
			get {return m_nApprovalTimeout;}}

		/// <summary>
		/// Email Address
		/// </summary>
		public string Email						{ set 
			{
				lock(this)
				{
					// Trimmed and lowered before comparing, so a change that differs only in case
					// or spacing writes nothing.
					value = value.Trim().ToLower();
					// If making change
					if(!value.Equals(m_strEmail))
					{
						// Make sure new Email is valid
						AML.Instance.ValidateNewEmail(value);
						AML.Database.ChangeMember(Tables.List, ID, "Email"			, value);
						m_strEmail				= value;
					}
				}
				
			} 
			get {return m_strEmail;}}

		/// <summary>
		/// List name
		/// </summary>
		public string Name						{ set {lock(this){
			value = value.Trim();
			AML.Database.ChangeMember(Tables.List, ID, "Name"			, value);
			m_strName				= value;}}
			get {return m_strName;}}

		/// <summary>
		/// Short description (subject line)
		/// </summary>
		public string ShortDescription			{ set {lock(this){
			value = value.Trim();
			AML.Database.ChangeMember(Tables.List, ID, "Descrip"		, value);
			m_strDescription		= value;}}
			get {return m_strDescription;}}

		/// <summary>
		/// Long description (email body)
		/// </summary>
		public string LongDescription			{ set {lock(this){
			value = value.Trim();
			AML.Database.ChangeMember(Tables.List, ID, "LongDesc"		, value);
			m_strLongDescription	= value;}}
			get {return m_strLongDescription;}}

		/// <summary>
		/// List private key (list signature certificate)
		/// </summary>
		public string PrivateKey				{ set {lock(this){AML.Database.ChangeMember(Tables.List, ID, "PrivateKey"	, value);
			m_strPrivateKey			= value;}}
			get {return m_strPrivateKey;}}

		/// <summary>
		/// List private key password
		/// </summary>
		public string PrivateKeyPassword		{ set {lock(this){AML.Database.ChangeMember(Tables.List, ID, "KeyPasword"	, value);
			m_strPrivateKeyPassword	= value;}}
			get {return m_strPrivateKeyPassword;}}

		/// <summary>
		/// Whether to insert confirmation codes on confirmation pages
		/// </summary>
		public bool InsertConfirmationCodes		{ set {lock(this){AML.Database.ChangeMember(Tables.List, ID, "InsConfCod"	, (value ? "1" : "0"));
			m_bInsertConfirmationCodes= value;}}
			get {return m_bInsertConfirmationCodes;}}

		/// <summary>
		/// Message source
		/// </summary>
		public MessageSources MessageSource		{ set {lock(this){AML.Database.ChangeMember(Tables.List, ID, "MsgSrc"		, ((int)value).ToString());
			m_eMessageSource		= value;}}
			get {return m_eMessageSource;}}

		/// <summary>
		/// From field mode
		/// </summary>
		public FromFields FromField				{ set {lock(this){AML.Database.ChangeMember(Tables.List, ID, "FROMFIELD"	, ((int)value).ToString());
			m_eFromField			= value;}}
			get {return m_eFromField;}}

		/// <summary>
		/// ReplyTo field mode
		/// </summary>
		public ReplyToFields ReplyToField		{ set {lock(this){AML.Database.ChangeMember(Tables.List, ID, "REPLYTOFIE"	, ((int)value).ToString());
			m_eReplyToField			= value;}}
			get {return m_eReplyToField;}}

		/// <summary>
		/// Message signing mode
		/// </summary>
		public SigningModes Signing
			{ set {lock(this){AML.Database.ChangeMember(Tables.List, ID, "Signing"		, ((int)value).ToString());
			m_eSigning				= value;}}
			get {return m_eSigning;}}

		/// <summary>
		/// Message encryption mode
		/// </summary>
		public EncryptingModes Encrypting			{ set {lock(this){AML.Database.ChangeMember(Tables.List, ID, "Encrypting"	, ((int)value).ToString());
			m_eEncrypting			= value;}}
			get {return m_eEncrypting;}}

		/// <summary>
		/// Who can subscribe to the list
		/// </summary>
		public AllowToCommand AllowToSubscribe	{ set {lock(this){AML.Database.ChangeMember(Tables.List, ID, "AllowToSub"	, ((int)value).ToString());
			m_eAllowToSubscribe		= value;}}
			get {return m_eAllowToSubscribe;}}

		/// <summary>
		/// Who can change member's subscription on the list
		/// </summary>
		public AllowToCommand AllowToChangeSubscription		{ set {lock(this){AML.Database.ChangeMember(Tables.List, ID, "AllowToCha"	, ((int)value).ToString());
			m_eAllowToChangeSubscription	= value;}}
			get {return m_eAllowToChangeSubscription;}}

		/// <summary>
		/// Who can ubsubscribe from the list
		/// </summary>
		public AllowToCommand AllowToUnsubscribe	{ set {lock(this){AML.Database.ChangeMember(Tables.List, ID, "AllowToUns"	, ((int)value).ToString());
			m_eAllowToUnsubscribe	= value;}}
			get {return m_eAllowToUnsubscribe;}}

		/// <summary>
		/// Whether to send the welcome message to new subscribers
		/// </summary>
		public WelcomeModes WelcomeMode			{ set {lock(this){AML.Database.ChangeMember(Tables.List, ID, "WelcomeMod"	, ((int)value).ToString());
			m_eWelcomeMode			= value;}}
			get {return m_eWelcomeMode;}}

		/// <summary>
		/// Whether the changes of subscription should be reported to the moderators
		/// </summary>
		public ReportChangesModes ReportChangesMode	{ set {lock(this){AML.Database.ChangeMember(Tables.List, ID, "ReportMode"	, ((int)value).ToString());
			m_eReportChangesMode	= value;}}
			get {return m_eReportChangesMode;}}

		/// <summary>
		/// Whether to send the goodbye message to members who are about to unsubscribe
		/// </summary>
		public GoodbyeModes GoodbyeMode			{ set {lock(this){AML.Database.ChangeMember(Tables.List, ID, "GoodbyeMod"	, ((int)value).ToString());
			m_eGoodbyeMode			= value;}}
			get {return m_eGoodbyeMode;}}

		/// <summary>
		/// Who can request the archive
		/// </summary>
		public ListMembersHierarchy CanReadArchive		{ set {lock(this){AML.Database.ChangeMember(Tables.List, ID, "ReadArchiv"	, ((int)value).ToString());
			m_eCanReadArchive		= value;}}
			get {return m_eCanReadArchive;}}

		/// <summary>
		/// Who can get the subscribers list
		/// </summary>
		public ListMembersHierarchy CanAccessSubscribers	{ set {lock(this){AML.Database.ChangeMember(Tables.List, ID, "AccToSubs"	, ((int)value).ToString());
			m_eCanAccessSubscribers	= value;}}
			get {return m_eCanAccessSubscribers;}}

		/// <summary>
		/// Who can post to a list
		/// </summary>
		public ListMembersHierarchy CanPost		{ set {lock(this){AML.Database.ChangeMember(Tables.List, ID, "CanPost"		, ((int)value).ToString());
			m_eCanPost				= value;}}
			get {return m_eCanPost;}}

		/// <summary>
		/// Number of messages username have to send successfully before username become permanently validated.
		/// 0 value means list-wide setting used
		/// </summary>
		/// <remarks>
		/// Only available for SubscriptionSettings, which have 0 ID
		/// </remarks>
		public ModeratedMessagesRegionModes ModeratedMessagesRegion{ set {lock(this){AML.Database.ChangeMember(Tables.List, ID, "SuccMesReg"	, ((int)value).ToString());
			m_eModeratedMessagesRegion= value;}}
			get {return m_eModeratedMessagesRegion;}}

		/// <summary>
		/// Default charset is used, if a source encoding is not recognized
		/// </summary>
		public Encoding DefaultCharset			{ set {lock(this){AML.Database.ChangeMember(Tables.List, ID, "DefCharset"	, value.CodePage);
			m_oDefaultCharset		= value;}}
			get {return m_oDefaultCharset;}}

		/// <summary>
		/// Defines mode, by which messages are authenticated on moderation
		/// </summary>
		public AuthenticationMethod ModerationAuthenticationRequired 
													{ set {lock(this){AML.Database.ChangeMember(Tables.List, ID, "ModAuthReq"	, ((int)value).ToString());
			m_eModerationAuthenticationRequired	= value;}}
			get {return m_eModerationAuthenticationRequired;}}

		/// <summary>
		/// How change of subscription is confirmed
		/// </summary>
		public AuthenticationMethod ChangeSubscriptionAuthorizationRequired	
													{ set {lock(this){AML.Database.ChangeMember(Tables.List, ID, "ChaSubConf"	, ((int)value).ToString());
			m_eChangeSubscriptionAuthorizationRequired	= value;}}
			get {return m_eChangeSubscriptionAuthorizationRequired;}}

		/// <summary>
		/// How subscription is confirmed
		/// </summary>
		public AuthenticationMethod SubscriptionAuthorizationRequired	
													{ set {lock(this){AML.Database.ChangeMember(Tables.List, ID, "SubConfReq"	, ((int)value).ToString());
			m_eSubscriptionAuthorizationRequired	= value;}}
			get {return m_eSubscriptionAuthorizationRequired;}}

		/// <summary>
		/// How unsubscription is confirmed
		/// </summary>
		public AuthenticationMethod UnsubscriptionAuthorizationRequired	
													{ set {lock(this){AML.Database.ChangeMember(Tables.List, ID, "UnsubConf"	, ((int)value).ToString());
			m_eUnsubscriptionAuthorizationRequired= value;}}
			get {return m_eUnsubscriptionAuthorizationRequired;}}

		/// <summary>
		/// Is advertised publicly
		/// </summary>
		public bool Public									{ set {lock(this){AML.Database.ChangeMember(Tables.List, ID, "Public"	, (value ? "1" : "0"));
			m_bPublic= value;}}
			get {return m_bPublic;}}

		/// <summary>
		/// Requires showing email addresses of lists senders on subscribers list, if True
		/// </summary>
		public bool ShowSendersEmail						{ set {lock(this){AML.Database.ChangeMember(Tables.List, ID, "ShowEmail"	, (value ? "1" : "0"));
			m_bShowSendersEmail= value;}}
			get {return m_bShowSendersEmail;}}

		/// <summary>
		/// Lists safe extensions (safe means no double-extensions required)
		/// </summary>
		public string[] SafeExtensions							{ set {if(value == null)
															value = new string[0];
			lock(this){
			AML.Database.ChangeMember(Tables.List, ID, "SafeAttach"	, Belririo.Convert.ToCSV(value));
			m_oSafeExtensions.Clear();
			m_oSafeExtensions.AddRange(value);}}				

			get { string[] retExts;
				// The getter hands out a copy, so callers cannot change the collection. Note that
				// it locks the collection while the setter locks the object.
				lock(m_oSafeExtensions)
				{
					retExts = new string[m_oSafeExtensions.Count];
					m_oSafeExtensions.CopyTo(retExts, 0);
				}
				return retExts;
			}}

		/// <summary>
		/// Lists forbidden extensions
		/// </summary>
		public string[] ForbiddenExtensions						{ set {if(value == null)
															value = new string[0];
			lock(this){
			AML.Database.ChangeMember(Tables.List, ID, "ForbidenAt"	, Belririo.Convert.ToCSV(value));
			m_oForbiddenExtensions.Clear();
			m_oForbiddenExtensions.AddRange(value);}}					

			get {string[] retExts;
			lock(m_oForbiddenExtensions)
			{
				retExts = new string[m_oForbiddenExtensions.Count];
				m_oForbiddenExtensions.CopyTo(retExts, 0);
			}
			return retExts;
			}}

		/// <summary>
		/// Sets message, in the case of error in sending a letter
		/// </summary>
		public POP3Structure ErrorsPOP3							{ set {lock(this){AML.Database.ChangeMember(Tables.List, ID, "ErrPOP3Srv"	, value.Server);
			AML.Database.ChangeMember(Tables.List, ID, "EPOP3Login"	, value.Login);
			AML.Database.ChangeMember(Tables.List, ID, "ErPOP3Pass"	, value.Password);
			AML.Database.ChangeMember(Tables.List, ID, "ErPOP3Port"	, value.Port);
			m_sErrorPOP3			= value;}}
			get {return m_sErrorPOP3;}}

		/// <summary>
		/// Defines supervisor of the list
		/// </summary>
		public Member Supervisor							{ set {lock(this){int sup = -1;
			// A null supervisor is stored as -1. The getter treats any value of 0 or less as no
			// supervisor.
			if(value != null)
				sup = value.ID;
			AML.Database.ChangeMember(Tables.List, ID, "Supervisor"	, sup);
			m_nSupervisor			= sup;}}
			get {if(m_nSupervisor > 0)
						return Member.GetMember(m_nSupervisor);
					else
						return null;
			}}

		/// <summary>
		/// Sets supervisor by ID
		/// </summary>
		public int SupervisorID								{ set {lock(this){AML.Database.ChangeMember(Tables.List, ID, "Supervisor"	, value);
			m_nSupervisor			= value;}}
			get {if(m_nSupervisor > 0)
						return Member.GetMember(m_nSupervisor).ID;
					else
						return -1;
			}}

		#endregion

		/// <summary>
		/// This method checks attachments for unsafe file extensions
		/// </summary>
		/// <returns>
		/// True for safe extensions, false otherwise
		/// </returns>
		public bool CheckExtensions(StringCollection oExtensionsToCheck, Hashtable oBadExtensions)
		{
			bool bRetVal = true;
			
			foreach(string strExtention in oExtensionsToCheck)
			{
				// Matching is done on lower-case text, so the forbidden list must be kept in lower
				// case to match. Null entries are skipped.
				if(strExtention != null && m_oForbiddenExtensions.Contains(strExtention.ToLower()))
				{
					// Every offending extension is recorded, in lower case and once only, rather
					// than stopping at the first hit, so the caller can report them all.
					oBadExtensions[strExtention.ToLower()] = new object();
					bRetVal = false;
				}
			}
			return bRetVal;
		}
		
		/// <summary>
		/// These two keys identify this object in the cache. They must agree with the "List" and ID
		/// lookups in GetList.
		/// </summary>
		protected override string ItemID { get { return ID.ToString();}}

		protected override string TableID { get { return "List";}}

		#region IListContainer Members

		List IListContainer.List {
			get { return this; }
		}

		#endregion
	}
}

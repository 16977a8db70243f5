/*
 * Represents a mailing-list member built from a database row hashtable, and keeps one instance per
 * member ID in the shared cache. Every factory first asks FindInCache("Member", id) and builds a
 * new object only on a miss; that object's Init copies the row and calls AddToCache. Property
 * setters and counters lock the instance, write the new value through AML.Database.ChangeMember,
 * and only then update the in-memory field. Subscription changes go through MemberListSettings and
 * the Commands validators, with Transmitter reports addressed to the main email. Passwords are
 * held only as SHA-1 hashes, and authentication codes hash a per-member seed together with the
 * text being signed.
 */
using System;
using System.Data;
using System.Text;
using System.Security;
using System.Collections;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Belririo;
using Belririo.SecureMail;
using Belririo.Collections;
using Belririo.AML.Engine.Commands;


namespace Belririo.AML.Engine
{
	public class Member:Cached
	{
		#region Internal types

		/// <summary>
		/// One entry of the member's address list as GetMembersEmails fills it: the trimmed
		/// address, its stored failure count and the time of its last failure.
		/// </summary>
		[Serializable]
		public struct MembersEmailInfo
		{
			public string Email;
			public int Failures;
            public DateTime LastFail;
		}

		#endregion

		#region Local		
		/// <summary>
		/// Stays -1 until Init copies the ID from the row; cache keys and every database write use
		/// this value.
		/// </summary>
		private int m_nID = -1;
		private string m_strFullName;
		private int m_nSuccessfulPosts = 0;
		/// <summary>
		/// Minutes between adaptive mails; -1 until loaded, and any value at or below zero makes
		/// NextAdaptiveCalculation throw.
		/// </summary>
		private int m_nAdaptiveFrequency = -1;
		private bool m_bRequiredSelfModeratedMessages = false;
		private DateTime m_dNextAdaptiveMail = DateTime.MinValue;
		private bool m_bReceiveOwnPosts = true;
		/// <summary>
		/// Bytes placed in front of the text in BuildAuthenticationCode, so the same text gives
		/// different codes for different members.
		/// </summary>
		private byte[] m_aSeed;
		/// <summary>
		/// SHA-1 hash of the UTF-16 password bytes, or an empty array when the row holds none.
		/// </summary>
		private byte[] m_aPassword;
		private int m_aPhoto = 0;
		private byte[] m_aSignat;

		private SendFormats m_eSendFormat;
		private SendImageOptions m_eSendImageOption;
		private bool m_bUseForms;
		private Encoding m_oCharset;
		private bool m_bShowHelpInEditing = true;
		private bool m_bShowHelpInSettings = true;
        private MessageAggregationMethods m_MsgAggrMod = MessageAggregationMethods.ContinuosText;
		#endregion

		#region Constructors

		private Member()
		{
		}

		/// <summary>
		/// Loads the row for the ID and hands it to the Hashtable overload.
		/// </summary>
		private void Init(int nID)
		{
			this.Init(AML.Database.GetMemberInfo(nID));
		}

		/// <summary>
		/// Copies each column by its upper-case key. An absent or null entry for any int, bool,
		/// enum or DateTime column makes its unboxing throw before AddToCache runs, so the object
		/// is then not cached.
		/// </summary>
		private void Init(Hashtable oMembers)
		{
			m_nID = (int)oMembers["ID"];
			m_nSuccessfulPosts = (int)oMembers["SUCCPOSTS"];
			m_bRequiredSelfModeratedMessages = (bool)oMembers["SELFMODREQ"];
			m_strFullName = (string)oMembers["FULLNAME"];
			m_nAdaptiveFrequency = (int)oMembers["ADAPTFREQ"];
		    m_MsgAggrMod = (MessageAggregationMethods)oMembers["MSGAGGRMOD"];
			m_dNextAdaptiveMail = (DateTime)oMembers["NEXTADAPT"];
			m_aSeed = (byte[])oMembers["SEED"];
			m_aPassword = (byte[])oMembers["PASSWORD"];
			// A null password column becomes an empty array so CheckPassword can read its Length
			// and HasEmptyPassword reports true.
			if ( m_aPassword == null )
				m_aPassword = new byte[0];
			m_eSendFormat = (SendFormats)oMembers["SENDFORMAT"];
			m_eSendImageOption = (SendImageOptions)oMembers["SENDIMGOPT"];
			m_bReceiveOwnPosts = (bool)oMembers["RCVOWN"];
			m_bUseForms = (bool)oMembers["USEFORMS"];
			m_bShowHelpInEditing = (bool)oMembers["SHOWHLPEDI"];
			m_bShowHelpInSettings = (bool)oMembers["SHOWHLPSET"];
			// The column holds a code page number, the same value the Charset setter writes.
			m_oCharset = Encoding.GetEncoding((int)oMembers["CHARSET"]);
			m_aPhoto = (int)oMembers["MMBRAUXI01"];
			m_aSignat = (byte[])oMembers["SIGNATIMG"];

			// Registers under TableID "Member" and ItemID, the same pair the factories look up, so
			// later requests for this ID return this instance.
			AddToCache();
		}

		/// <summary>
		/// Member with ID 0, loaded through the cache like any other member.
		/// </summary>
		public static Member GetDefaultMember()
		{
			return Member.GetMember(0);
		}

		internal static Member GetMember(int nID)
		{
			Member oMember;
			// A cache hit returns the shared instance; on a miss the row is fetched and the new
			// object caches itself in Init.
			if ((oMember = (Member)Member.FindInCache("Member", nID.ToString())) == null)
			{
				oMember = new Member();
				oMember.Init(AML.Database.GetMemberInfo(nID));
			}
			return oMember;
		}

		/// <summary>
		/// Uses a row already fetched, so a cache miss needs no database read; on a hit the row is
		/// ignored and the cached object keeps its own values.
		/// </summary>
		internal static Member GetMember(Hashtable oTable)
		{
			Member oMember;
			if ((oMember = (Member)Member.FindInCache("Member", ((int)oTable["ID"]).ToString())) == null)
			{
				oMember = new Member();
				oMember.Init(oTable);
			}
			return oMember;
		}

		/// <summary>
		/// Turns every row into a Member through GetMember(int); a null list gives an empty array.
		/// Only the row's ID is used, so each uncached member is read from the database a second
		/// time.
		/// </summary>
		public static Member[] GetMembers()
		{
			ArrayList oMembers = AML.Database.GetMembers();
			if ( oMembers == null )
				return new Member[0];

			Member[] aMembers = new Member[oMembers.Count];
			int i = 0;
			foreach(Hashtable oMember in oMembers)
			{
				aMembers[i++] = Member.GetMember((int)oMember["ID"]);
			}
			return aMembers;
		}

		/// <summary>
		/// Same as GetMembers, for the window nStartIndex and nCount that is passed to the
		/// database.
		/// </summary>
		public static Member[] GetMembers(int nStartIndex, int nCount)
		{
			ArrayList oMembers = AML.Database.GetMembers(nStartIndex, nCount);
			if ( oMembers == null )
				return new Member[0];

			Member[] aMembers = new Member[oMembers.Count];
			int i = 0;
			foreach(Hashtable oMember in oMembers)
			{
				aMembers[i++] = Member.GetMember((int)oMember["ID"]);
			}
			return aMembers;
		}

		public static int CountMembers()
		{
			return AML.Database.CountMembers();
		}
		#endregion

		#region Methods

		#region Merge
		/// <summary>
		/// Folds another member, found by email and proved by its password, into this one.
		/// </summary>
		public void MergeWith(string strEmail, string strPasswordMergedMember)
		{
			Member oMergedMember = Member.FindByEmail(strEmail);
			// An unknown address throws the same exception as a wrong password, so a caller cannot
			// tell the two cases apart.
			if ( oMergedMember == null )
				throw new SecurityException("Invalid password");

			// Merging with oneself does nothing and returns before any password check.
			if (oMergedMember.ID == this.ID )
				return;

			if ( !oMergedMember.CheckPassword(strPasswordMergedMember) )
				throw new SecurityException("Invalid password");
			// Each list subscription of the other member moves to this member unless this member
			// is already on that list. In that case the duplicate is dropped through
			// DropSubscription(List), which sends a goodbye report when the list's GoodbyeMode is
			// Always.
			foreach(MemberListSettings oMemberListSettings in oMergedMember.GetSubsriptionSettings())
				if ( this.GetSubsriptionSettings(oMemberListSettings.List) == null )
					oMemberListSettings.SetMember(this);
				else
					oMergedMember.DropSubscription(oMemberListSettings.List);
			// Messages are reassigned in the database and the merged object leaves the cache, so
			// later lookups by its ID reload it.
			AML.Database.MergeMemberMessages(this.ID, oMergedMember.ID);
			oMergedMember.RemoveFromCache();
		}
		#endregion

		#region Subscription
		public MemberListSettings AttachToList(int nList)
		{
			return this.AttachToList(List.GetList(nList));
		}

		/// <summary>
		/// Sends the welcome report only when the list's WelcomeMode is Always.
		/// </summary>
		internal MemberListSettings AttachToList(List oList)
		{
			return this.AttachToList(oList, oList.WelcomeMode == List.WelcomeModes.Always);
		}

		public MemberListSettings AttachToList(int nList, bool bSendWelcome)
		{
			return this.AttachToList(List.GetList(nList), bSendWelcome);
		}

		internal MemberListSettings AttachToList(List oList, bool bSendWelcome)
		{
			MemberListSettings oMemberListSettings = MemberListSettings.GetOrCreateSettings(oList.ID, this.ID);
			if ( bSendWelcome == true )
				Transmitter.NewReport(Transmitter.ReportType.SubscriptionWelcome, this.MainEmailAddress, oList, oList, this);
			return oMemberListSettings;
		}

        /// <summary>
        /// Applies the Subscribe command's rules to one list. Validate is asked for resent-code
        /// authentication and reports the method still needed through eAuthMeth. If valid, the
        /// subscription happens now (OK). If ResentCode is needed, a code mail is sent
        /// (ResendCode). Otherwise an authentication-failed report goes out (Signature). A missing
        /// list gives InvalidList, and any exception gives Failed.
        /// </summary>
        public SubscriptionState SubscribeToListWithRules(int nListID)
        {
            try
            {
                List[] aList = new List[] { List.GetList(nListID) };
                if (aList[0] == null)
                {
                    return SubscriptionState.InvalidList;
                }
                AuthenticationMethod eAuthMeth = AuthenticationMethod.ResentCode;
                if (Commands.Subscribe.Validate(null, aList, this, AuthenticationMethod.ResentCode, out eAuthMeth))
                {
                    Commands.Subscribe.DoIt(null, aList, this);
                    return SubscriptionState.OK;
                }
                if (eAuthMeth == AuthenticationMethod.ResentCode)
                {
                    Transmitter.NewReport(Transmitter.ReportType.CommandAuthenticationByResendCodeRequired, this.MainEmailAddress, "{Subscribe:}", aList, this);
                    return SubscriptionState.ResendCode;
                }
                Transmitter.NewReport(Transmitter.ReportType.CommandAuthenticationFailed, this.MainEmailAddress, "{Subscribe:}", aList, this);
                return SubscriptionState.Signature;
            }
            catch
            {
                return SubscriptionState.Failed;
            }
        }
        #endregion

		/// <summary>
		/// True when the code equals, by exact string comparison, the code this member would build
		/// for the same text.
		/// </summary>
		public bool CheckAuthenticity(string strAuthenticatedString, string strAuthenticationCode)
		{
			return( strAuthenticationCode.Equals(this.BuildAuthenticationCode(strAuthenticatedString)) );
		}

		/// <summary>
		/// Hashes the seed bytes followed by the UTF-8 text with SHA-1 and returns Base64; the
		/// 20-byte hash always gives 28 characters ending in one '='.
		/// </summary>
		internal string BuildAuthenticationCode(string strToAuthenticate)
		{
			ByteArrayCollection oBuffer = new ByteArrayCollection();
			oBuffer.Add(m_aSeed);
			oBuffer.Add(Encoding.UTF8.GetBytes(strToAuthenticate));
			SHA1CryptoServiceProvider oHashProvider = new SHA1CryptoServiceProvider();
			byte[] aBuffer = oHashProvider.ComputeHash(oBuffer.Join());
			return System.Convert.ToBase64String(aBuffer);
		}

		#region Successful Posts
		/// <summary>
		/// Writes the incremented count to the database before changing the field, so a failing
		/// write leaves the field unchanged.
		/// </summary>
		internal int IncreaseSuccessfulPosts()
		{
			lock(this)
			{
				AML.Database.ChangeMember(Tables.Member, this.ID, "SuccPosts", m_nSuccessfulPosts + 1);
				m_nSuccessfulPosts++;
            }
			return m_nSuccessfulPosts;
		}

		internal int DecreaseSuccessfulPosts()
		{
			lock(this)
			{
				// The count never drops below zero; at zero nothing is written.
				if ( m_nSuccessfulPosts > 0 )
				{
					AML.Database.ChangeMember(Tables.Member, this.ID, "SuccPosts", m_nSuccessfulPosts - 1);
					m_nSuccessfulPosts--;
				}
			}
			return m_nSuccessfulPosts;
		}

		/// <summary>
		/// Passes the delivery outcome for one of the member's addresses to the database.
		/// </summary>
		internal void SendingEmailResult(string strUsedEmail, bool bSent)
		{
			AML.Database.SendingEmailResult(this.ID, strUsedEmail, bSent);
		}
		#endregion

		#region Adaptive
		internal void RecountNextAdaptive()
		{
			this.RecountNextAdaptive(this.AdaptiveFrequency);
		}

		/// <summary>
		/// Stores the next adaptive mail time in the database and then in the field. A frequency at
		/// or below zero throws from NextAdaptiveCalculation before anything is written.
		/// </summary>
		internal void RecountNextAdaptive(int nAdaptiveFrequency)
		{
			DateTime dNewNext;
			lock(this)
			{
				dNewNext = NextAdaptiveCalculation(nAdaptiveFrequency);
				AML.Database.ChangeMember(Tables.Member, this.ID, "NextAdapt", dNewNext);
				m_dNextAdaptiveMail = dNewNext;
			}
		}

		internal static DateTime NextAdaptiveCalculation(Hashtable oMemberData)
		{
			int nAdaptiveFreq = (int)oMemberData["ADAPTFREQ"];
			return Member.NextAdaptiveCalculation(nAdaptiveFreq);
		}

		/// <summary>
		/// Returns local time now plus the frequency in minutes; for example, 90 at 10:00 gives
		/// 11:30.
		/// </summary>
		internal static DateTime NextAdaptiveCalculation(int nAdaptiveFreq)
		{
			DateTime dNewNext;
			if ( nAdaptiveFreq > 0 )
				dNewNext = System.DateTime.Now.AddMinutes(nAdaptiveFreq);
			else
				throw new ArgumentException("The adaptive frequency is set to <=0");
			return dNewNext;
		}
		#endregion

		#region Unsubscription
		public void DropSubscription(int nList)
		{
			this.DropSubscription(List.GetList(nList));
		}

		public void DropSubscription(List oList)
		{
			this.DropSubscription(oList, oList.GoodbyeMode == List.GoodbyeModes.Always);
		}

		public void DropSubscription(int nList, bool bSendWelcome)
		{
			this.DropSubscription(List.GetList(nList), bSendWelcome);
		}

		/// <summary>
		/// Removes the subscription, then sends a goodbye report to the main address when the flag
		/// is true; here the bSendWelcome flag controls the goodbye report.
		/// </summary>
		public void DropSubscription(List oList, bool bSendWelcome)
		{
			MemberListSettings.DropSubscription(oList.ID, this.ID);
			if ( bSendWelcome == true )
				Transmitter.NewReport(Transmitter.ReportType.UnsubscriptionGoodbye, this.MainEmailAddress, oList, oList, this);
		}

        /// <summary>
        /// Mirrors SubscribeToListWithRules with the Unsubscribe command: same outcome mapping,
        /// with reports tagged "{Unsubscribe:}".
        /// </summary>
        public SubscriptionState UnsubscribeToListWithRules(int nListID)
        {
            try
            {
                List[] aList = new List[] { List.GetList(nListID) };
                if (aList[0] == null)
                {
                    return SubscriptionState.InvalidList;
                }
                AuthenticationMethod eAuthMeth = AuthenticationMethod.ResentCode;
                if (Commands.Unsubscribe.Validate(null, aList, this, AuthenticationMethod.ResentCode, out eAuthMeth))
                {
                    Commands.Unsubscribe.DoIt(null, aList, this);
                    return SubscriptionState.OK;
                }
                if (eAuthMeth == AuthenticationMethod.ResentCode)
                {
                    Transmitter.NewReport(Transmitter.ReportType.CommandAuthenticationByResendCodeRequired, this.MainEmailAddress, "{Unsubscribe:}", aList, this);
                    return SubscriptionState.ResendCode;
                }
                Transmitter.NewReport(Transmitter.ReportType.CommandAuthenticationFailed, this.MainEmailAddress, "{Unsubscribe:}", aList, this);
                return SubscriptionState.Signature;
            }
            catch
            {
                return SubscriptionState.Failed;
            }
        }
        #endregion

		#region Find and/or Create Methods
        /// <summary>
        /// An unknown address is validated, which may throw, and then created with the tuple's
        /// name. A known address is served from the cache or built from the found row.
        /// </summary>
        public static Member FindOrCreateByEmail(EmailAddressTuple oEmail)
        {
            Member oMember;
            Hashtable oFind = AML.Database.FindMemberByEmail(oEmail.EmailAddress);
            if (oFind == null)
            {
                AML.Instance.ValidateNewEmail(oEmail.EmailAddress);
                oMember = new Member();
                oMember.Init(AML.Database.CreateMember(oEmail.EmailAddress, oEmail.Name));
            }
            else if ((oMember = (Member)Member.FindInCache("Member", oFind["ID"].ToString())) == null)
            {
                oMember = new Member();
                oMember.Init(oFind);
            }
            return oMember;
        }

        /// <summary>
        /// Returns null for an empty address or when no member has it.
        /// </summary>
        public static Member FindByEmail(string strEmail)
        {
            if (Tools.IsEmpty(strEmail))
                return null;

            Member oMember;
            Hashtable oFind = AML.Database.FindMemberByEmail(strEmail);
            if (oFind == null)
                return null;

            if ((oMember = (Member)Member.FindInCache("Member", oFind["ID"].ToString())) == null)
            {
                oMember = new Member();
                oMember.Init(oFind);
            }
            return oMember;
        }

        public MemberListSettings GetSubsriptionSettings(List oList)
        {
            return MemberListSettings.GetSettings(oList.ID, this.ID);
        }

        /// <summary>
        /// Builds settings objects from the member's rows; no rows gives an empty array, never
        /// null.
        /// </summary>
        public MemberListSettings[] GetSubsriptionSettings()
        {
            ArrayList oMemListSett = AML.Database.GetMemberListSettingsForMember(this.ID);
            if (oMemListSett == null || oMemListSett.Count == 0)
                return new MemberListSettings[0];

            MemberListSettings[] aMemListSett = new MemberListSettings[oMemListSett.Count];
            int nCounter = 0;
            foreach (Hashtable oMemSett in oMemListSett)
                aMemListSett[nCounter++] = MemberListSettings.GetSettings(oMemSett);
            return aMemListSett;
        }
        #endregion

        #region Passeord
        /// <summary>
        /// Fills 21 random bytes and encodes them as Base64, which gives 28 characters with no
        /// padding because 21 is a multiple of 3. Removing '+' and '/' leaves at most 28 letters
        /// and digits.
        /// </summary>
        public static string GeneratePassword()
        {
            byte[] aBytes = new byte[21];
            using (RNGCryptoServiceProvider oRandomizer = new RNGCryptoServiceProvider())
                oRandomizer.GetBytes(aBytes);
            return Regex.Replace(System.Convert.ToBase64String(aBytes), @"[^A-Za-z0-9]", "");
        }

        /// <summary>
        /// Rejects null or empty input, then stores the SHA-1 hash of the UTF-16 bytes in the
        /// database first and in the field second.
        /// </summary>
        public void SetPassword(string strPassword)
        {
            if (strPassword == null || strPassword.Length == 0)
                throw new InvalidPasswordFormatException("The password could not be set, because has invalid format (UID=" + this.ID + "&password='" + strPassword + "')");

            lock (this)
            {
                SHA1CryptoServiceProvider oHashProvider = new SHA1CryptoServiceProvider();
                byte[] aNewPassword = oHashProvider.ComputeHash(Encoding.Unicode.GetBytes(strPassword));
                AML.Database.ChangeMember(Tables.Member, ID, "Password", aNewPassword);
                m_aPassword = aNewPassword;
            }
        }

        /// <summary>
        /// Hashes the candidate the same way SetPassword does and compares byte by byte from the
        /// end. An empty stored hash never matches, because the lengths differ (20 against 0).
        /// </summary>
        public bool CheckPassword(string strPassword)
        {
            SHA1CryptoServiceProvider oHashProvider = new SHA1CryptoServiceProvider();
            byte[] aPassword = oHashProvider.ComputeHash(Encoding.Unicode.GetBytes(strPassword));

            if (aPassword.Length != m_aPassword.Length)
                return false;
            int nLength = aPassword.Length;
            while (nLength-- > 0)
                if (aPassword[nLength] != m_aPassword[nLength])
                    return false;
            return true;
        }

        /// <summary>
        /// The current password must check out before the new one is stored.
        /// </summary>
        public void SetPassword(string strOldPassword, string strNewPassword)
        {
            if (!CheckPassword(strOldPassword))
                throw new SecurityException("Invalid password");

            SetPassword(strNewPassword);
        }
        #endregion

        #region Emails
        /// <summary>
        /// Only addresses the member does not already hold go through ValidateNewEmail, compared
        /// trimmed and in lower case; a stored address given again with other case or spaces is not
        /// validated again. The whole array, empty entries included, is then passed to the database
        /// as the new set.
        /// </summary>
        public void SetMembersEmails(string[] aEmails)
        {
            MembersEmailInfo[] aArchivedMembersEmails = this.GetMembersEmails();
            Hashtable oArchivedMembersEmails = new Hashtable();
            foreach (MembersEmailInfo oMembInfo in aArchivedMembersEmails)
                oArchivedMembersEmails[oMembInfo.Email.ToLower()] = 1;

            foreach (string strEmail in aEmails)
                if (!Tools.IsEmpty(strEmail) && oArchivedMembersEmails[strEmail.Trim().ToLower()] == null)
                    AML.Instance.ValidateNewEmail(strEmail);
            AML.Database.ChangeMembersEmailsSet(this.ID, aEmails);
        }

        /// <summary>
        /// Reads each row's ORDER value alongside it and sorts the result by those keys with
        /// Array.Sort(keys, items); rows with orders 2, 0, 1 come back ordered 0, 1, 2.
        /// </summary>
        public MembersEmailInfo[] GetMembersEmails()
        {
            ArrayList memEmails = AML.Database.GetMembersEmails(this.ID);
            MembersEmailInfo[] aResult = new MembersEmailInfo[memEmails.Count];
            int[] aMembersEmailOrder = new int[aResult.Length];
            int nCounter = -1;
            foreach (Hashtable oMembEmailInfo in memEmails)
            {
                nCounter++;
                aMembersEmailOrder[nCounter] = (int)oMembEmailInfo["ORDER"];
                aResult[nCounter].Email = ((string)oMembEmailInfo["EMAIL"]).Trim();
                aResult[nCounter].Failures = (int)oMembEmailInfo["FAILURES"];
                aResult[nCounter].LastFail = (DateTime)oMembEmailInfo["LASTFAIL"];
            }
            Array.Sort(aMembersEmailOrder, aResult);
            return aResult;
        }
        #endregion

        #endregion

        #region Internal types
        public enum SendFormats
		{
			Alternative = 0,
			HTML = 1,
			TXT = 2
		}
		public enum SendImageOptions
		{
			Any = 0,
			Embed = 1,
			Links = 2,
			None = 3
		}

		/// <summary>
		/// The values are flags, so Both is 3, the union of the other two.
		/// </summary>
		public enum MessageAggregationMethods
		{
			ContinuosText = 1,
            MIMEMultiPart = 2,
            Both = ContinuosText | MIMEMultiPart
        }
        /// <summary>
        /// Outcomes returned by SubscribeToListWithRules and UnsubscribeToListWithRules.
        /// </summary>
        public enum SubscriptionState
        {
            OK,
            ResendCode,
            Signature,
            Failed,
            InvalidList
        }
		#endregion

		public int ID
		{
			get{return m_nID;}
		}

		/// <summary>
		/// True when the member flag is set, when successful posts are below the instance's
		/// RequiredSelfModeratedMessages, or when that setting is negative. With a threshold of 3,
		/// a member with 2 posts needs moderation and one with 3 does not unless flagged. The
		/// setter changes only the flag.
		/// </summary>
		public bool SelfModerationRequired
		{
			get
			{
				return m_bRequiredSelfModeratedMessages || m_nSuccessfulPosts < AML.Instance.RequiredSelfModeratedMessages || AML.Instance.RequiredSelfModeratedMessages < 0;
			}
			set
			{
				lock(this)
				{
					AML.Database.ChangeMember(Tables.Member, this.ID, "SelfModReq", value);
                    m_bRequiredSelfModeratedMessages =value;
				}
			}
		}

		public int SuccessfulPosts
		{
			get{return m_nSuccessfulPosts;}
		}

		/// <summary>
		/// Read from the database on every access rather than kept in a field; any failure yields
		/// an empty string.
		/// </summary>
		public string MainEmailAddress
		{
			get{try
	{
					return AML.Database.GetMemberMainEmail(this.ID).Trim();
				}
				catch{}
				return "";
			}
		}

		public string FullName
		{
			get{return m_strFullName;}
			set
			{
				lock(this)
				{
					AML.Database.ChangeMember(Tables.Member, this.ID, "FullName", value);
					m_strFullName = value;
				}
			}
		}

		/// <summary>
		/// The setter recalculates the next adaptive mail only for positive values; zero or
		/// negative values are stored without touching NextAdaptiveMail. The nested lock in
		/// RecountNextAdaptive is taken by the same thread, which Monitor allows.
		/// </summary>
		public int AdaptiveFrequency
		{
			get{ return m_nAdaptiveFrequency; }
			set
			{
				lock(this)
				{
					AML.Database.ChangeMember(Tables.Member, this.ID, "AdaptFreq", value);
					m_nAdaptiveFrequency = value;
					if ( value > 0 )
						RecountNextAdaptive();
				}
			}
		}

	    /// <summary>
	    /// Enum setters like this one write the integer value as a string, and Init casts the
	    /// column back to the enum.
	    /// </summary>
	    public MessageAggregationMethods MessageAggregationMethod
	    {
	        get{ return this.m_MsgAggrMod;}
	        set
	        {
	            lock(this)
	            {
	                AML.Database.ChangeMember(Tables.Member, this.ID, "MsgAggrMod", ((int)value).ToString() );
	                this.m_MsgAggrMod = value;
	            }
	        }
	    }

        public DateTime NextAdaptiveMail
		{
			get{ return m_dNextAdaptiveMail; }
		}

		public SendFormats SendFormat
		{
			get{ return m_eSendFormat; }
			set
			{
				lock(this)
				{
					AML.Database.ChangeMember(Tables.Member, this.ID, "SendFormat", ((int)value).ToString() );
					m_eSendFormat = value;
				}
			}
		}

		public SendImageOptions SendImageOption
		{
			get{ return m_eSendImageOption; }
			set
			{
				lock(this)
				{
					AML.Database.ChangeMember(Tables.Member, this.ID, "SendImgOpt", ((int)value).ToString() );
					m_eSendImageOption = value;
				}
			}
		}

		public bool ReceiveOwnPosts
		{
			get{ return m_bReceiveOwnPosts; }
			set
			{
				lock(this)
				{
					AML.Database.ChangeMember(Tables.Member, this.ID, "RcvOwn", value);
					m_bReceiveOwnPosts = value;
				}
			}
		}

		public bool UseForms
		{
			get{ return m_bUseForms; }
			set
			{
				lock(this)
				{
					AML.Database.ChangeMember(Tables.Member, this.ID, "UseForms", value);
					m_bUseForms = value;
				}
			}
		}

		/// <summary>
		/// Stored as its code page number, which Init turns back into an Encoding.
		/// </summary>
		public Encoding Charset
		{
			get{ return m_oCharset; }
			set
			{
				lock(this)
				{
					AML.Database.ChangeMember(Tables.Member, this.ID, "Charset", value.CodePage);
					m_oCharset = value;
				}
			}
		}

		/// <summary>
		/// Integer kept in the MMBRAUXI01 column.
		/// </summary>
		public int Photo
		{
		    get { return this.m_aPhoto;}
			set
			{
				lock(this)
				{
					AML.Database.ChangeMember(Tables.Member, this.ID, "MMBRAUXI01", value);
					m_aPhoto = value;
                }
		    }
		}

		public bool ShowHelpInEditing
		{
			get{ return m_bShowHelpInEditing; }
			set
			{
				lock(this)
				{
					AML.Database.ChangeMember(Tables.Member, this.ID, "ShowHlpEdi", value);
					m_bShowHelpInEditing = value;
				}
			}
		}

		public bool ShowHelpInSettings
		{
			get
			{
				return m_bShowHelpInSettings;
			}
			set
			{
				lock(this)
				{
					AML.Database.ChangeMember(Tables.Member, this.ID, "ShowHlpSet", value);
					m_bShowHelpInSettings = value;
				}
			}
		}

		/// <summary>
		/// True for members whose password column was null, because Init turns that into an empty
		/// array.
		/// </summary>
		public bool HasEmptyPassword
		{
			get{ return ( this.m_aPassword == null || this.m_aPassword.Length == 0 ); }
		}

		#region Cache
		/// <summary>
		/// ItemID and TableID form the cache key, matching the "Member" and ID strings the
		/// factories pass to FindInCache.
		/// </summary>
		protected override string ItemID
		{
			get{ return this.ID.ToString(); }
		}

		protected override string TableID
		{
			get{ return "Member";}
		}

		/// <summary>
		/// Two members are equal when their IDs match; GetHashCode returns the ID, so equal members
		/// hash alike.
		/// </summary>
		public override bool Equals(object oCompare)
		{
			if (oCompare != null)
				if ( oCompare.GetType().Equals(typeof(Member)) || typeof(Member).IsInstanceOfType(oCompare.GetType()) )
					return (oCompare as Member).ID == this.ID;
			return false;
		}

		public override int GetHashCode()
		{
			return this.ID;
		}
		#endregion

	}
}

/*
 * Holds one member's settings for one list: permission, post count, digest schedule, subscription
 * method and quote limits. Every setter writes the database column first and then the field, under
 * a lock on the instance. Instances are looked up in the shared cache under a 20-character
 * list-and-member key, with a database read as fallback. Changing the digest frequency or hour
 * recomputes the next digest time through NextDigestCalculation, which MemberWaybillThread also
 * hands to BuildDigests.
 */
using System;
using System.Collections;

namespace Belririo.AML.Engine
{
	#region MemberListSettings
	public class MemberListSettings : Cached
	{
		private MemberListSettings() {}
	
		/// <summary>
		/// Inserts a new settings row for the pair and fills the fields from what the database
		/// returns; GetOrCreateSettings calls it only after GetSettings found no row.
		/// </summary>
		internal MemberListSettings(int nListID, int nMemberID)
		{
			Hashtable oData = AML.Database.CreateMemberListSettings(nListID, nMemberID);
			Init (oData);
		}

		/// <summary>
		/// Each column is cast straight from the table, so every key must be present with the
		/// matching boxed type; a missing key yields null, and unboxing null into an int or enum
		/// throws.
		/// </summary>
		private void Init(Hashtable oData)
		{
			m_nList = (int) oData["LIST"];
			m_nMember = (int) oData["MEMBER"];
			m_ePermission = (ListPermission) oData["PERMISSION"];
			m_nSuccessfulPosts = (int) oData["SUCCPOSTS"];
			m_nDigestShift = (int) oData["DIGESTSHIF"];
			m_eDigestFrequency = (DigestFrequency) oData["DIGESTFREQ"];
			m_eSubscriptionMethod = (SubscribeMethod) oData["SUBSMETHOD"];
			m_dNextDigestMail = (DateTime) oData["NEXTDIGEST"];
			m_dSubscribed = (DateTime) oData["SUBSCRIBED"];
			m_nTextLimit = (int) oData["TEXTLIMIT"];
			m_nAttachmentsLimit = (int) oData["ATACHLIMIT"];
		}

		private void Init(int nListID, int nMemberID)
		{
			Init (AML.Database.GetMemberListSettingsInfo(nListID, nMemberID));
		}

		/// <summary>
		/// Falls back to the list's default member settings when the member has no row, so Validate
		/// in MessageWaybill can read a permission either way.
		/// </summary>
		internal static MemberListSettings GetUsableSettings(int nListID, int nMemberID)
		{
			MemberListSettings oResult = GetSettings(nListID, nMemberID);
			return (oResult != null)? oResult : List.GetDefaultMemberSettings(nListID);
		}

		/// <summary>
		/// Deletes the row before evicting any cached instance, so a later GetSettings for the pair
		/// goes back to the database instead of returning the dropped object.
		/// </summary>
		internal static void DropSubscription(int nList, int nMember)
		{
			AML.Database.DropSubscription(nList, nMember);
			// The key is the list ID and then the member ID, each right-aligned to 10 characters
			// with spaces. List 7 and member 42 give nine spaces, 7, eight spaces, 42, the same
			// string that ID and ItemID build.
			MemberListSettings oCachedItem = (MemberListSettings)
				FindInCache("MemberListSettings", nList.ToString().PadLeft(10, ' ')+nMember.ToString().PadLeft(10, ' '));
			if (oCachedItem != null)
				oCachedItem.RemoveFromCache();
		}

		/// <summary>
		/// Inserts a row only when both the cache and the database miss.
		/// </summary>
		internal static MemberListSettings GetOrCreateSettings(int nListID, int nMemberID)
		{
			MemberListSettings oResult = GetSettings (nListID, nMemberID);
			if (oResult == null)
				oResult = new MemberListSettings(nListID, nMemberID);
			return oResult;
		}

		/// <summary>
		/// A cached instance for the same list and member wins over the row the caller passes in,
		/// so the cached state is kept; a null row gives null.
		/// </summary>
		internal static MemberListSettings GetSettings(Hashtable oData)
		{
			if (oData == null) return null;
			MemberListSettings oResult;
			int nListID = (int) oData["LIST"];
			int nMemberID = (int) oData["MEMBER"];
			oResult = (MemberListSettings)FindInCache("MemberListSettings", nListID.ToString().PadLeft(10, ' ')+nMemberID.ToString().PadLeft(10, ' '));
			if (oResult == null)
			{
				oResult = new MemberListSettings();
				oResult.Init(oData);
			}
			return oResult;
		}

		internal static MemberListSettings GetSettings (int nListID, int nMemberID)
		{
			MemberListSettings oResult;
			oResult = (MemberListSettings)FindInCache("MemberListSettings", nListID.ToString().PadLeft(10, ' ') + nMemberID.ToString().PadLeft(10, ' '));
			if (oResult == null)
			{
				Hashtable oData = AML.Database.GetMemberListSettingsInfo(nListID, nMemberID);
				if (oData == null) return null;
				oResult = new MemberListSettings();
				oResult.Init (oData);
			}
			return oResult;
		}

		/// <summary>
		/// Takes the 20-character ID form: the substrings at 0 and 10 hold the space-padded list
		/// and member IDs, and int.Parse accepts the leading spaces. A shorter string makes
		/// Substring throw.
		/// </summary>
		internal static MemberListSettings GetSettings(string strID)
		{
			MemberListSettings oResult;
			oResult= (MemberListSettings) FindInCache("MemberListSettings", strID);
			if (oResult == null)
			{
				int nListID = int.Parse(strID.Substring(0, 10));
				int nMemberID = int.Parse(strID.Substring(10, 10));
				Hashtable oData = AML.Database.GetMemberListSettingsInfo(nListID, nMemberID);
				if (oData == null) return null;
				oResult = new MemberListSettings();
				oResult.Init (oData);
			}
			return oResult;
		}

		internal static DateTime NextDigestCalculation (Hashtable oMLSData)
		{
			return NextDigestCalculation ((DigestFrequency) oMLSData["DIGESTFREQ"],
							(int) oMLSData["DIGESTSHIF"]);
		}

		/// <summary>
		/// Result is in local time at hour nShift, which must lie between 0 and 23 or the final
		/// DateTime constructor throws. Once the current hour has reached nShift, the day moves on
		/// by one; weekly modes then step forward to their weekday, and OnWeekdays skips Saturday
		/// and Sunday. Example with Friday and shift 8: at Friday 09:00 the date moves to Saturday,
		/// then on to next Friday at 08:00; at Friday 07:00 the result is today at 08:00.
		/// </summary>
		internal static DateTime NextDigestCalculation (DigestFrequency eFrequency, int nShift)
		{
			DateTime time = DateTime.Now;
			switch (eFrequency)
			{
				case DigestFrequency.Daily:
					if (time.Hour >= nShift)
						time = time.AddDays(1);
					break;
				case DigestFrequency.Sunday:
					if (time.Hour >= nShift)
						time = time.AddDays(1);
					while (time.DayOfWeek != DayOfWeek.Sunday)
						time = time.AddDays(1);
					break;
				case DigestFrequency.Friday:
					if (time.Hour >= nShift)
						time = time.AddDays(1);
					while (time.DayOfWeek != DayOfWeek.Friday)
						time = time.AddDays(1);
					break;
				case DigestFrequency.Monday:
					if (time.Hour >= nShift)
						time = time.AddDays(1);
					while (time.DayOfWeek != DayOfWeek.Monday)
						time = time.AddDays(1);
					break;
				case DigestFrequency.Tuesday:
					if (time.Hour >= nShift)
						time = time.AddDays(1);
					while (time.DayOfWeek != DayOfWeek.Tuesday)
						time = time.AddDays(1);
					break;
				case DigestFrequency.Wednesday:
					if (time.Hour >= nShift)
						time = time.AddDays(1);
					while (time.DayOfWeek != DayOfWeek.Wednesday)
						time = time.AddDays(1);
					break;
				case DigestFrequency.Thursday:
					if (time.Hour >= nShift)
						time = time.AddDays(1);
					while (time.DayOfWeek != DayOfWeek.Thursday)
						time = time.AddDays(1);
					break;
				case DigestFrequency.Saturday:
					if (time.Hour >= nShift)
						time = time.AddDays(1);
					while (time.DayOfWeek != DayOfWeek.Saturday)
						time = time.AddDays(1);
					break;
				case DigestFrequency.OnWeekdays:
					if (time.Hour >= nShift)
						time = time.AddDays (1);
					while (time.DayOfWeek == DayOfWeek.Saturday ||
						time.DayOfWeek == DayOfWeek.Sunday)
						time = time.AddDays(1);
					break;
				default:
					throw new ArgumentException ("Unknown Digest frequency : " + eFrequency);
			}
			// Minutes and seconds are dropped, so the result always falls exactly on hour nShift.
			time = new DateTime (time.Year, time.Month, time.Day, nShift, 0, 0);
			return time;
		}

		/// <summary>
		/// Writes only when the computed time differs from the stored one. The setters call this
		/// while already holding the instance lock, which Monitor lets the same thread take again.
		/// </summary>
		public void RecountNextDigestMail()
		{
			lock (this)
			{
				DateTime nextDigest = NextDigestCalculation(m_eDigestFrequency, m_nDigestShift);
				if (!nextDigest.Equals(m_dNextDigestMail))
				{
					AML.Database.ChangeMember (Tables.MemberListSettings, ID, "NextDigest", nextDigest); 
					m_dNextDigestMail = nextDigest;
				}
			}
		}

		/// <summary>
		/// ID is built from m_nMember, so the database update must run before the field changes, or
		/// it would address the new member's row.
		/// </summary>
		internal void SetMember(Member oMember)
		{
			lock (this)
			{
				AML.Database.ChangeMember (Tables.MemberListSettings, ID, "Member", oMember.ID);
				m_nMember = oMember.ID;
			}
		}

		/// <summary>
		/// Database first, then memory, so a failed write leaves the count as it was.
		/// </summary>
		internal int IncreaseSuccessfulPosts()
		{
			lock (this)
			{
				AML.Database.ChangeMember (Tables.MemberListSettings, ID, "SuccPosts", (m_nSuccessfulPosts+1));
				m_nSuccessfulPosts ++;
			}
			return m_nSuccessfulPosts;
		}

		/// <summary>
		/// The count never goes below zero; at zero nothing is written and 0 is returned.
		/// </summary>
		internal int DecreaseSuccessfulPosts()
		{
			lock (this)
			{
				if (m_nSuccessfulPosts > 0)
				{
					AML.Database.ChangeMember (Tables.MemberListSettings, ID, "SuccPosts", (m_nSuccessfulPosts-1));
					m_nSuccessfulPosts --;
				}
			}
			return m_nSuccessfulPosts;
		}

		public string ID
		{
			get { return m_nList.ToString().PadLeft(10, ' ') + m_nMember.ToString().PadLeft(10, ' '); }
		}

		public ListPermission Permission
		{
			set 
			{
				lock (this)
				{
					AML.Database.ChangeMember (Tables.MemberListSettings, ID, "Permission", (int)value);
					m_ePermission = value;
				}
			}
			get { return m_ePermission; }
		}

		public int SuccessfulPosts
		{
			get
			{ return m_nSuccessfulPosts; }
		}

		public DigestFrequency DigestFrequency
		{
			set 
			{
				lock (this)
				{
					AML.Database.ChangeMember (Tables.MemberListSettings, ID, "DigestFreq", ((int)value).ToString());
					m_eDigestFrequency = value;
					RecountNextDigestMail();
				}
			}
			get
			{ return m_eDigestFrequency; }
		}

		public int DigestShift
		{
			set 
			{
				lock (this)
				{
					AML.Database.ChangeMember (Tables.MemberListSettings, ID, "DigestShif", value);
					m_nDigestShift = value;
					RecountNextDigestMail();
				}
			}
			get
			{ return m_nDigestShift; }
		}

		public SubscribeMethod SubscriptionMethod
		{
			set 
			{
				lock (this)
				{
					AML.Database.ChangeMember (Tables.MemberListSettings, ID, "SubsMethod", ((int)value).ToString());
					m_eSubscriptionMethod = value;
				}
			}
			get
			{ return m_eSubscriptionMethod; }
		}

		public DateTime NextDigestMail
		{
			get
			{return m_dNextDigestMail;}
		}

		/// <summary>
		/// Resolved on every read from the stored ID rather than kept as a reference; List below
		/// works the same way.
		/// </summary>
		public Member Member
		{
			get 
			{return Member.GetMember(m_nMember); }
		}

		public List List
		{
			get 
			{return List.GetList(m_nList); }
		}

		public DateTime Subscribed
		{
			get 
			{return m_dSubscribed; }
		}

		public int TextLimit
		{
			set 
			{
				lock (this)
				{
					AML.Database.ChangeMember (Tables.MemberListSettings, ID, "TextLimit", value);
					m_nTextLimit = value;
				}
			}
			get 
			{return m_nTextLimit; }
		}

		public int AttachmentsLimit
		{
			set 
			{
				lock (this)
				{
					AML.Database.ChangeMember (Tables.MemberListSettings, ID, "AtachLimit", value);
					m_nAttachmentsLimit = value;
				}
			}
			get 
			{return m_nAttachmentsLimit; }
		}

		/// <summary>
		/// Relies on enum order: Moderator and every higher permission count.
		/// </summary>
		public bool IsModerator
		{
			get 
			{ return (m_ePermission >= ListPermission.Moderator); }
		}

		protected override String ItemID
		{
			get
			{ return m_nList.ToString().PadLeft(10, ' ')+m_nMember.ToString().PadLeft(10, ' '); }
		}

		/// <summary>
		/// Must equal the table name passed to FindInCache above, or cached instances would not be
		/// found.
		/// </summary>
		protected override string TableID
		{
			get
			{ return "MemberListSettings"; }
		}

		// Member variables

		// Fields
		private DateTime m_dSubscribed;

		// Quote restrictions
		private int m_nTextLimit;
		private int m_nAttachmentsLimit;

		// Fields
		private int m_nList = -1;
		private int m_nMember = -1;
		private ListPermission m_ePermission = ListPermission.Regular;

		private int m_nSuccessfulPosts = 0;

		// Digest Fields
		private int m_nDigestShift = 0;
		private DigestFrequency m_eDigestFrequency = DigestFrequency.Daily;
		private SubscribeMethod m_eSubscriptionMethod = SubscribeMethod.Adaptive;
		private DateTime m_dNextDigestMail = DateTime.MinValue;
	}




	#endregion
}

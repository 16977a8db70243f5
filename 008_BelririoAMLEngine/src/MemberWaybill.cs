/*
 * Records that one message is to be delivered to one member through one list, and keeps each
 * record in the shared cache under a 30-character key of member, list and message IDs.
 * AttachToQueue walks a posted list's members and builds a waybill for each one that takes mail.
 * The constructor serializes concurrent creation per key and refuses duplicates with
 * UniqueException. A direct subscriber can also get a Grouping straight away.
 */
using System.Collections;
using Belririo.Logger;

namespace Belririo.AML.Engine
{
	#region MemberWaybill
	public class MemberWaybill : Cached, IMessageContainer, IListContainer
	{
		#region Consts + static variables

		public enum Error
		{
			None,
		}

		private static object m_oNewIDLocker = new object();
		/// <summary>
		/// Maps each creation key to the object that creations for that key lock on; the table
		/// itself is locked only while that object is looked up or removed.
		/// </summary>
		private static Hashtable m_oWaybillCreationLock = new Hashtable();

		#endregion

		private MemberWaybill () { }


		/// <summary>
		/// For every method except Digest, the duplicate check and the lock key use list 0 instead
		/// of the real list, while CreateMemberWaybill still receives the real list ID.
		/// </summary>
		internal MemberWaybill (int nListID, int nMessageID, int nMemberID, SubscribeMethod eSubscriptionMethod, bool bCreateGrouping)
		{
			int nRealListID = nListID;
			if (eSubscriptionMethod != SubscribeMethod.Digest)
				nListID = 0;

			// A direct subscription through list 5 for message 9 and member 3 gives the key
			// "0,9,3".
			string strKey = nListID + "," + nMessageID + "," + nMemberID;
			object oSynLock;
			lock (m_oWaybillCreationLock)
			{
				oSynLock = m_oWaybillCreationLock[strKey];
				if (oSynLock == null)
				{
					oSynLock = new object();
					m_oWaybillCreationLock[strKey] = oSynLock;
				}
			}

			lock (oSynLock)
			{
				// Checks the database as well as the cache, so a row that exists but was never
				// loaded is also caught.
				if ((FindInCache("MemberWaybill", nMemberID.ToString().PadLeft(10, ' ')+nListID.ToString().PadLeft(10, ' ')+nMessageID.ToString().PadLeft(10, ' ')) != null) ||
					(AML.Database.GetMemberWaybillInfo(nMessageID, nListID, nMemberID) != null))
					throw new UniqueException ("The MemberWaybill for the message with ID=" + nMessageID + " and the list ID=" + nListID +
						" and the Member ID=" + nMemberID + " yet exists");

				Hashtable oData = AML.Database.CreateMemberWaybill (nRealListID, nMessageID, nMemberID, eSubscriptionMethod);
				Init (oData);
				// Only direct subscribers get a grouping here, and only when the caller asks for
				// one; digests and adaptives are grouped by MemberWaybillThread on their schedule.
				if (bCreateGrouping && (eSubscriptionMethod == SubscribeMethod.Direct))
				{
					Grouping oGrouping = new Grouping();
					SetGrouping (oGrouping.ID);
					oGrouping.SetState (Grouping.State.PreparedToProcess);
					oGrouping.SetRecipient (nMemberID);
					oGrouping.SetSubscibeMode (eSubscriptionMethod);
				}
			}
			// The key's entry is removed under the table lock once creation is done.
			lock (m_oWaybillCreationLock)
				m_oWaybillCreationLock.Remove(strKey);
		}

		/// <summary>
		/// Adds the instance to the cache only after the fields are set, because the cache key is
		/// built from them.
		/// </summary>
		private void Init (Hashtable oData)
		{
			m_nMessageID = (int) oData["MESSAGE"];
			m_nListID = (int) oData["LIST"];
			m_nFirstListID = (int) oData ["FIRSTLIST"];
			m_nMemberID = (int) oData["MEMBER"];
			m_bQueued = (bool) oData ["QUEUED"];
			m_nGroupingID = (int) oData["GROUPING"];
			AddToCache();
		}

		internal static MemberWaybill GetWaybill (Hashtable oTable)
		{
			MemberWaybill oResult = (MemberWaybill)
				FindInCache("MemberWaybill", oTable["MEMBER"].ToString().PadLeft(10, ' ')+
					oTable["LIST"].ToString().PadLeft(10, ' ')+
					oTable["MESSAGE"].ToString().PadLeft(10, ' '));
			if (oResult == null)
			{
				oResult = new MemberWaybill ();
				oResult.Init(oTable);
			}
			return oResult;
		}

		/// <summary>
		/// Expects the row to exist: Init indexes the returned table directly.
		/// </summary>
		internal static MemberWaybill GetWaybill (int nMemberID, int nListID, int nMessageID)
		{
			MemberWaybill oResult = (MemberWaybill)
				FindInCache("MemberWaybill", nMemberID.ToString().PadLeft(10, ' ')+
					nListID.ToString().PadLeft(10, ' ')+
					nMessageID.ToString().PadLeft(10, ' '));
			if (oResult == null)
			{
				oResult = new MemberWaybill ();
				oResult.Init(AML.Database.GetMemberWaybillInfo (nMessageID, nListID, nMemberID));
			}
			return oResult;
		}

		/// <summary>
		/// Deletes the row first, then evicts the instance so later lookups don't return it.
		/// </summary>
		internal void Delete()
		{
			AML.Database.DeleteMemberWaybill (m_nMessageID, m_nListID, m_nMemberID);
			this.RemoveFromCache();
		}

		/// <summary>
		/// Marks the list waybill and the message waybill as posted, then creates a waybill for
		/// every list member whose method isn't NoMails. Each member entry holds the ID at index 0
		/// and the method at index 1.
		/// </summary>
		internal static void AttachToQueue (ListWaybill oLW)
		{
			oLW.SuccessfulyPosted();
			MessageWaybill.GetWaybill(oLW.Message.ID).SuccessfulyPosted();
			int nListID = oLW.List.ID;
			int nMessageID = oLW.Message.ID;
			ArrayList aMembersInfo = AML.Database.FindMembersIDForListWithSendingStyle (nListID);
			// A UniqueException for an existing waybill is only logged at Debug level, so one
			// duplicate does not stop the remaining members.
			foreach (object[] aMemberInfo in aMembersInfo)
			{
				try
				{
					if ((SubscribeMethod) aMemberInfo[1] != SubscribeMethod.NoMails)
						new MemberWaybill (nListID, nMessageID, (int) aMemberInfo[0], (SubscribeMethod) aMemberInfo[1], true);
				}
				catch (UniqueException e)
				{
					Logger.Logger.LogMessage (LogLevel.Debug, "AMLEngine: " + e.Message);
				}
			}
		}

		internal void SetGrouping (int nGroupingID)
		{
			AML.Database.ChangeMember (Tables.MemberWaybill, ID, "Grouping", nGroupingID);
			m_nGroupingID = nGroupingID;
		}

		public Message Message
		{
			get
			{
				return Message.GetMessage (m_nMessageID);
			}
		}

		public List List
		{
			get
			{ return List.GetList(m_nListID); }
		}

		public List FirstList
		{
			get
			{ return List.GetList(m_nFirstListID); }
		}

		public Member Member
		{
			get
			{return Member.GetMember(m_nMemberID); }
		}

		public bool Queued
		{
			get { return m_bQueued; }
		}

		/// <summary>
		/// Member, list, then message, each padded to 10 characters, in the same order as the keys
		/// built in the constructor and GetWaybill.
		/// </summary>
		public string ID
		{
			get
			{ return m_nMemberID.ToString().PadLeft(10, ' ') +
				m_nListID.ToString().PadLeft(10, ' ') +
				m_nMessageID.ToString().PadLeft(10, ' '); }
		}

		public Grouping Grouping
		{
			get 
			{return Grouping.GetGrouping (m_nGroupingID); }
		}

		protected override string ItemID
		{
			get
			{ return ID; }
		}

		protected override string TableID
		{
			get
			{ return "MemberWaybill"; }
		}

		// Fields
		private int m_nFirstListID = -1;
		private int m_nListID = -1;
		private int m_nMessageID = -1;
		private int m_nMemberID = -1;
		private bool m_bQueued = false;
		private int m_nGroupingID = -1;
	}
	#endregion
}

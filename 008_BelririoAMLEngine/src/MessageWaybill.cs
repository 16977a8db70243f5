/*
 * Tracks a message through posting, with one waybill per message cached under the message ID,
 * holding its approval state and whether the sender's post count was raised. BuildListWaybill
 * creates list waybills for a list and its nested lists. Validate checks the sender's rights and
 * the message against those lists and reports the first kind of check that fails. AttachToQueue
 * either waits for self-moderation or hands the message on to ListWaybill.AttachToQueue; database
 * writes come before the matching field changes.
 */
using System;
using System.Collections;
using Belririo.Collections;

namespace Belririo.AML.Engine
{
	#region MessageWaybill

	public class MessageWaybill : Cached, IMessageContainer
	{
		#region enum
		/// <summary>
		/// Approved and Disapproved have fixed values, which SetState stores as numbers in the
		/// State column.
		/// </summary>
		public enum States {Created, WaitingForSelfModeration, Approved = 3, Disapproved = 4};

		#endregion

		private MessageWaybill() {}

		/// <summary>
		/// IsWaybillFor is true when no waybill exists yet, so the constructor throws only for a
		/// duplicate; the starting state follows the sender's self-moderation flag.
		/// </summary>
		internal MessageWaybill(Message oMessage)
		{
			//verify non-existence of this Waybill...
			if (!IsWaybillFor(oMessage.ID))
				throw new UniqueException ("The MessageWaybill for the message with ID=" + oMessage.ID + " yet exists");
			
			Hashtable oData = AML.Database.CreateMessageWaybill (oMessage.ID);
			Init (oData);
			if (oMessage.Sender.SelfModerationRequired)
				SetState(States.WaitingForSelfModeration);
			else 
				SetState(States.Approved);
		}

		private void Init(Hashtable oData)
		{
			m_nMessageID = (int) oData["MESSAGE"];
			m_eState = (States) oData ["STATE"];
			m_dSelfModerated = (DateTime) oData["SELFMODER"];
			m_bPostIncreased = (bool) oData["POSTINCED"];
			AddToCache();
		}

		/// <summary>
		/// A cached instance wins over the row passed in.
		/// </summary>
		internal static MessageWaybill GetWaybill(Hashtable oTable)
		{
			MessageWaybill oResult = (MessageWaybill)
				FindInCache ("MessageWaybill", oTable["MESSAGE"].ToString());
			if (oResult == null)
			{
				oResult = new MessageWaybill();
				oResult.Init (oTable);
			}
			return oResult;
		}

		internal static MessageWaybill GetWaybill (int nID)
		{
			MessageWaybill oResult = (MessageWaybill) FindInCache ("MessageWaybill", nID.ToString());
			if (oResult == null)
			{
				Hashtable oData = AML.Database.GetMessageWaybillInfoForMessage (nID);
				// No waybill for this message gives null.
				if (oData == null) return null;
				oResult = new MessageWaybill();
				oResult.Init(oData);
			}
			return oResult;
		}

		//Создаём ListWaybill-ы для нашего сообщения лист и всех вложенных для этого листа,
		//затем вызываем себя для всех найденых вложенных листов

		public ArrayList BuildListWaybill(List oList)
		{
			// Holds the list and every nested list reached whose waybill was newly created. A
			// UniqueException ends its own branch only, leaving out that list and the lists nested
			// under it.
			ArrayList aListsBlock = new ArrayList();
			// build waybill
			try
			{
				new ListWaybill(this, oList);
				aListsBlock.Add(oList);
				// build child list also
				List[] aNestedLists = oList.GetNestedLists();
				foreach (List oNestedList in aNestedLists)
				{
					aListsBlock.AddRange (BuildListWaybill (oNestedList));	
				}
			}
			catch (UniqueException)	{}
			return aListsBlock;
		}

		//выполняем проверку прав/размера/расширения для всех листов куда было приглашение
		public bool Validate(ArrayList aLists)
		{
			// Checks run in a fixed order: posting rights, size, attachment extensions,
			// encryption, then authentication. The first stage with a failing list sends one
			// report to the sender and returns false. The denied list is shared, but a later stage
			// runs only while it is empty, so each report names only its own stage's lists.
			Message message = Message;
			ArrayList denied = new ArrayList();
			foreach (List lst in aLists)
			{
				// A list is refused when the sender's positions fall below its CanPost level, or
				// when the sender's settings for it (or the list defaults if there are none) give
				// Forbidden or lower.
				if (lst.GetMemberPositions (message.Sender) < lst.CanPost)
					denied.Add (lst);
				else if (MemberListSettings.GetUsableSettings(lst.ID, Message.Sender.ID).Permission <= ListPermission.Forbidden)
					denied.Add (lst);
			}

			// send a deny message to author to notify him !!! only once
			if (denied.Count > 0)
			{
				Transmitter.NewReport(Transmitter.ReportType.CannotPost, Message.Sender.MainEmailAddress, this, denied);
				return false;
			}

			// check Max mail size in each list
			Int32 minSize = Int32.MaxValue;
			foreach (List lst in aLists)
				if (lst.MaxMailSize > 0 && message.Size > lst.MaxMailSize)
				{
					if (minSize > lst.MaxMailSize) minSize = lst.MaxMailSize;
					denied.Add (lst);
				}

			// send a deny message to author to notify him !!! only once
			if (denied.Count > 0)
			{
				Transmitter.NewReport(Transmitter.ReportType.TooBigEmail, Message.Sender.MainEmailAddress, this,
										denied, minSize);
				return false;
			}
			
			// check extensions of all attachments in each list. 
			Hashtable oBadExtensions = new Hashtable();
			foreach (List lst in aLists)
				if (!lst.CheckExtensions(message.AttachmentsExtensions, oBadExtensions))
					denied.Add (lst);

			// if requird any extensions - send question to an author
			if (denied.Count > 0)
			{
				Transmitter.NewReport(Transmitter.ReportType.ExtensionsForbidden, Message.Sender.MainEmailAddress, this,
										denied, oBadExtensions);
				return false;
			}

	        // check Encryption and Signature in each list
			if (message.EncryptionState == Belririo.SecureMail.StateOfEncryption.Encrypted)
			{
				Transmitter.NewReport(Transmitter.ReportType.MessageEncrypted, Message.Sender.MainEmailAddress, this);
				return false;
			}

			// check Authentication methods of each list
			AuthenticationMethod oMethodNeed = AuthenticationMethod.None;
			bool bForceUseCertificate = true; // if any individual list requires certify with certificate this flag will be reset to "false"
			foreach (List lst in aLists)
				if (message.AuthenticationMethods < lst.AuthorAuthentication)
				{
					denied.Add (lst);
					if (oMethodNeed < lst.AuthorAuthentication)
					{
						if (bForceUseCertificate && lst.AuthorAuthentication > AuthenticationMethod.SMIMESignature)
							bForceUseCertificate = false;
						oMethodNeed = lst.AuthorAuthentication;
					}
				}
			if (denied.Count > 0)
			{
				if (bForceUseCertificate)
					Transmitter.NewReport(Transmitter.ReportType.PostingAuthenticationNotReached, Message.Sender.MainEmailAddress, this, denied, oMethodNeed);
				else 
					Transmitter.NewReport(Transmitter.ReportType.PostingAuthenticationResendCode, Message.Sender.MainEmailAddress, this, denied, oMethodNeed);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Reads the sender's self-moderation flag again now rather than trusting the state set at
		/// creation; only an approved message goes on to ListWaybill.AttachToQueue.
		/// </summary>
		internal void AttachToQueue()
		{
			if (Message.Sender.SelfModerationRequired)
			{
				SetState(States.WaitingForSelfModeration);
				Transmitter.NewReport (Transmitter.ReportType.SelfModerationRequired, Message.Sender.MainEmailAddress, this);
			}
			else
			{
				SetState(States.Approved);
				ListWaybill.AttachToQueue(this);
			}
		}

		/// <summary>
		/// True when the message ID has no waybill in either the cache or the database.
		/// </summary>
		internal bool IsWaybillFor(int nMID)
		{
			return ((FindInCache("MessageWaybill", nMID.ToString()) == null) &&
				(AML.Database.GetMessageWaybillInfoForMessage(nMID) == null));
		}

		protected void SetState(States eState)
		{
			AML.Database.ChangeMember (Tables.MessageWaybill, ID, "State", ((int)eState).ToString());
			m_eState = eState;
		}

		internal List[] GetLists()
		{
			ArrayList aListIDs = AML.Database.FindListsForMessage(ID);
			List[] aResult = new List[aListIDs.Count];

			int n = 0;
			// Each row from FindListsForMessage carries a list ID under LIST, which is turned into
			// a List.
			foreach (Hashtable tab in aListIDs)
				aResult[n++] = List.GetList((int) tab["LIST"]);

			return aResult;
		}

		/// <summary>
		/// Raises the sender's post count at most once per message: the stored PostIncreased flag
		/// is checked and set under the instance lock, and the setter re-enters the same lock. Any
		/// exception is swallowed, so the flag stays unset if the increase throws.
		/// </summary>
		internal void SuccessfulyPosted()
		{
			MessageWaybill oWaybill = this;
			try
			{
				lock (oWaybill)
				{
					if (!PostIncreased)
					{
						Message.Sender.IncreaseSuccessfulPosts();
						PostIncreased = true;
					}
				}
			}
			catch {}
		}

		public int ID
		{
			get {return m_nMessageID;}
		}

		public Message Message
		{
			get {return Message.GetMessage(m_nMessageID);}
		}

		public States State
		{
			get {return m_eState;}
		}

		public DateTime SelfModerated
		{
			get {return m_dSelfModerated;}
		}

		private bool PostIncreased
		{
			set 
			{	
				MessageWaybill oWaybill = this;
				lock (oWaybill)
				{
	                AML.Database.ChangeMember (Tables.MessageWaybill, ID, "PostInced", value ? "1" : "0");
					m_bPostIncreased = value;
				}
			}
			get { return m_bPostIncreased;}
		}

		/// <summary>
		/// Plain decimal message ID with no padding, matching the keys used in GetWaybill and
		/// IsWaybillFor.
		/// </summary>
		protected override string ItemID
		{
			get {return ID.ToString();}
		}

		protected override string TableID
		{
			get {return "MessageWaybill";}
		}

		// Fields
		int m_nMessageID;
		DateTime m_dSelfModerated;
		bool m_bPostIncreased = false;
		States m_eState = States.Created;
	}
	#endregion
}

using System;

namespace Belririo.AML.Engine
{
	/// <summary>
	/// This structure represent tuple, which conatians the message, it's sender ant recipients.
	/// </summary>
	[Serializable]
	public class IncomingWebMessageTuple
	{
		/// <summary>
		/// Sender and recipients are held as IDs, so serialization stores plain integers and the
		/// objects are reloaded on read.
		/// </summary>
		internal int Sender;
		internal int[] Recipients;
		internal string Body;
		internal string Subject;
		/// <summary>
		/// Creates new tuple from member, list of recipients and message body.
		/// </summary>
		/// <param name="oSender">Sender</param>
		/// <param name="aRecipients">List of recipients</param>
		/// <param name="strSubject">Message subject</param>
		/// <param name="strBody">Message body</param>
		public IncomingWebMessageTuple (Member oSender, List[] aRecipients, string strSubject, string strBody)
		{
			m_oSender = oSender;
			m_aRecipients = aRecipients;
			Subject = strSubject;
			Body = strBody;
		}

		#region Properties
		internal Member m_oSender
		{
			get 
			{
					// Each read makes a fresh lookup by ID, so it reflects the member's current
					// state.
					return Member.GetMember(Sender);
			}
			set 
			{
				// A null sender throws here, since its ID is read.
				Sender=value.ID;
			}
		}
		/// <summary>
		/// aray of recipients of the message.
		/// </summary>
		internal List[] m_aRecipients
		{
			get 
			{
				// Each read rebuilds the array from the stored IDs, so changes to the returned
				// array do not persist.
				List[] lstRecipients = new List[Recipients.Length];
				for (int i=0;i<Recipients.Length;i++)
					lstRecipients[i]=List.GetList(Recipients[i]);
				return lstRecipients;
			}
			set 
			{
				// The setter replaces the whole ID array; a null array or a null entry throws.
				Recipients = new int[value.Length];
				for (int i=0;i<value.Length;i++)
					Recipients[i] = value[i].ID;
			}
		}
		#endregion Properties
	}
}

/*
 * Outputs the reply address for the context message: the sender's address, the list address, or,
 * by default, whichever the message's list allows. The list is known only when the message is a
 * MemberWaybill, and is taken from its first list.
 */
using System;
using System.Collections;
using System.Text;
using Belririo.AML.Engine;

namespace Belririo.AML.Engine.Templates.MessageElements
{
	public class MessageReplyMailTo : Element
	{
		private enum MailTo
		{
			Default,
			Author,
			List
		}
		private MailTo m_eRecipient = MailTo.Default;

		internal MessageReplyMailTo()
		{
		}
		internal override void Init()
		{
			base.Init();
			// A missing recipient attribute becomes an empty string, and matching is
			// case-insensitive; anything other than author or list selects the default.
			switch ((this["recipient"] == null ? "" : this["recipient"]).ToLower())
			{
				case "author": m_eRecipient = MailTo.Author; break;
				case "list": m_eRecipient = MailTo.List; break;
				default: m_eRecipient = MailTo.Default; break;
			}
		}


		public override void Process(Hashtable oContext, StringBuilder oOutput)
		{
			if (oContext["Message"] == null)
			{
				oOutput.Append(" Context doesnot contain the data for the element '" + Name + "' ");
				return;
			}
			List oList = null;
			if (oContext["Message"] is MemberWaybill)
			{
				oList = (oContext["Message"] as MemberWaybill).FirstList;
			}
			switch (m_eRecipient)
			{
				case MailTo.Author:
					if (oContext["Message"] == null)
					{
						oOutput.Append(" Context doesnot contain the data for the element '" + Name + "' ");
						return;
					}
					oOutput.Append(Transform((oContext["Message"] as IMessageContainer).Message.Sender.MainEmailAddress, oContext));
					break;
				case MailTo.List:
					if (oList == null)
					{
						oOutput.Append(" Context doesnot contain the data for the element '" + Name + "' ");
						return;
					}
					oOutput.Append(Transform(oList.Email, oContext));
					break;
				// The default path needs a list even when it ends up printing the sender:
				// ShowSendersEmail picks the sender's main address, otherwise the list's address
				// is used, so a non-waybill message gets the placeholder here.
				default:
					if (oList == null)
					{
						oOutput.Append(" Context doesnot contain the data for the element '" + Name + "' ");
						return;
					}
					if (oList.ShowSendersEmail)
					{
						if (oContext["Message"] == null)
						{
							oOutput.Append(" Context doesnot contain the data for the element '" + Name + "' ");
							return;
						}
						oOutput.Append(
							Transform((oContext["Message"] as IMessageContainer).Message.Sender.MainEmailAddress, oContext));
					}
					else
					{
						oOutput.Append(Transform(oList.Email, oContext));
					}
					break;
			}
		}
	}
}

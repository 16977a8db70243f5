/*
 * Builds a {Disapprove:<id>} command link, using the same approve parameter, context slots and
 * authentication rules as ApproveMailTo.
 */
using System;
using System.Text;
using System.Collections;
namespace Belririo.AML.Engine.Templates.CommandElements
{
	public class DisapproveMailTo : Element
    {
        /// <summary>
        /// True when the approve parameter reads bysender in any letter case. The link then goes to
        /// RecipientEmail and always carries an authentication code.
        /// </summary>
        bool bSender = false;
		internal DisapproveMailTo(){}

        internal override void Init()
        {
            base.Init();
            if (!Tools.IsEmpty(this["approve"]))
                bSender = "bysender".Equals(this["approve"].ToLower());
        }

		public override void Process (Hashtable oContext, StringBuilder oOutput)
		{
            // Unlike ApproveMailTo, the bysender branch is checked only for Message,
            // not for RecipientEmail.
            if ((!bSender && oContext["DynamicParameters"] == null) || (bSender && oContext["Message"] == null))
            {
                oOutput.Append(" Context does not contain the data for the element '" + this.Name + "' ");
                return;
            }

            if (!bSender)
            {
                // Slot 1 is either a ListWaybill or a list container; in the latter case the
                // message comes from slot 0.
                ListWaybill waybill = (oContext["DynamicParameters"] as object[])[1] as ListWaybill;
                if (waybill != null)
                {
                    // Example: message 42 gives {Disapprove:42}, addressed to the list, with a
                    // code only when the list's moderation requires ResentCode.
                    MailToOutput(oContext, oOutput, waybill.List.Email, "{Disapprove:" + waybill.Message.ID + "}", waybill.List.ModerationAuthenticationRequired == AuthenticationMethod.ResentCode);
                }
                else
                {
                    IListContainer list = (oContext["DynamicParameters"] as object[])[1] as IListContainer;
                    IMessageContainer msgBag = (oContext["DynamicParameters"] as object[])[0] as IMessageContainer;
                    MailToOutput(oContext, oOutput, list.List.Email, "{Disapprove:" + msgBag.Message.ID + "}", list.List.ModerationAuthenticationRequired == AuthenticationMethod.ResentCode);
                }
            }
            else
            {
                Message msg = (oContext["Message"] as IMessageContainer).Message;
                MailToOutput(
                    oContext, oOutput,
                    oContext["RecipientEmail"] as string,
                    "{Disapprove:" + msg.ID + "}",
                    true
                    );
            }
		}
	}
}

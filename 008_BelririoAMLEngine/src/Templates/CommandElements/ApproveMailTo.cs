/*
 * Renders a mailto link or text whose body is an approval command for a message. In the default
 * mode the target is the message's list, and an authentication code is added only when the list
 * requires ResentCode for moderation. With approve="bysender", the target is the recipient's own
 * address and the code is always added.
 */
using System;
using System.Text;
using System.Collections;
namespace Belririo.AML.Engine.Templates.CommandElements
{
	public class ApproveMailTo : Element
    {
        /// <summary>
        /// Set from the approve parameter in Init, which BuildElement calls after the parameters
        /// are stored.
        /// </summary>
        bool bSender = false;
		internal ApproveMailTo(){}

        internal override void Init()
        {
            base.Init();
            if (!Tools.IsEmpty(this["approve"]))
                bSender = "bysender".Equals(this["approve"].ToLower());
        }
		

		public override void Process (Hashtable oContext, StringBuilder oOutput)
		{
            if (bSender && (oContext["Message"] == null || oContext["RecipientEmail"] == null) || !bSender && oContext["DynamicParameters"] == null)
			{
				oOutput.Append(" Context doesnot contain the data for the element '" + this.Name + "' ");
				return;
			}

            if (!bSender)
            {
                // Slot 1 holds either a ListWaybill carrying both list and message, or a list
                // container, in which case the message container is in slot 0.
                ListWaybill waybill = (oContext["DynamicParameters"] as object[])[1] as ListWaybill;
                if (waybill != null)
                {
                    // Example: message 42 gives the command {Approve:42}.
                    MailToOutput(oContext, oOutput, waybill.List.Email, "{Approve:" + waybill.Message.ID + "}", waybill.List.ModerationAuthenticationRequired == AuthenticationMethod.ResentCode);
                }
                else
                {
                    IListContainer list = (oContext["DynamicParameters"] as object[])[1] as IListContainer;
                    IMessageContainer msgBag = (oContext["DynamicParameters"] as object[])[0] as IMessageContainer;
                    MailToOutput(oContext, oOutput, list.List.Email, "{Approve:" + msgBag.Message.ID + "}", list.List.ModerationAuthenticationRequired == AuthenticationMethod.ResentCode);
                }
            }
            else
            {
                Message msg = (oContext["Message"] as IMessageContainer).Message;
                MailToOutput(
                    oContext, oOutput, 
                    oContext["RecipientEmail"] as string, 
                    "{Approve:" + msg.ID + "}",
                    true 
                    );
            }
		}
	}
}

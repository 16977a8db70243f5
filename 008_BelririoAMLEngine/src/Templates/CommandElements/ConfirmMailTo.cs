/*
 * Renders a mailto link to a list whose body confirms a command on behalf of a member. An
 * authentication code is added when the list's moderation requires ResentCode.
 */
using System.Text;
using System.Collections;
namespace Belririo.AML.Engine.Templates.CommandElements
{
	public class ConfirmMailTo : Element
    {
		internal ConfirmMailTo(){}

		public override void Process (Hashtable oContext, StringBuilder oOutput)
		{
			if (oContext["DynamicParameters"] == null)
			{
				oOutput.Append(" Context doesnot contain the data for the element '" + this.Name + "' ");
				return;
			}

            List list = (oContext["DynamicParameters"] as object[])[1] as List;
            string strMessage;
            int nMemberID;
            // A string in slot 0 is the command text, with the member in slot 2; otherwise both
            // come from the context's Command. Example: member 7 with text {Unsubscribe:} gives
            // {Confirm:7}{Unsubscribe:}.
            if ((oContext["DynamicParameters"] as object[])[0] is string)
            {
                nMemberID = ((oContext["DynamicParameters"] as object[])[2] as Member).ID;
                strMessage = (oContext["DynamicParameters"] as object[])[0] as string;
            }
            else
            {
                Commands.Command cmd = (oContext["Command"] as Commands.Command);
                nMemberID = cmd.Sender.ID;
                strMessage = cmd.ToString(); 
            }
            MailToOutput(
                oContext, oOutput, 
                list.Email,
                "{Confirm:" + nMemberID + "}" + strMessage,
                list.ModerationAuthenticationRequired == AuthenticationMethod.ResentCode
                );
		}
	}
}

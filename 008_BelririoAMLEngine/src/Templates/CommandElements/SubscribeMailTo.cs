/*
 * Renders a mailto link to the list in slot 1 of DynamicParameters whose body is the {Subscribe:}
 * command. An authentication code follows only when the list's moderation requires ResentCode.
 */
using System.Text;
using System.Collections;
namespace Belririo.AML.Engine.Templates.CommandElements
{
	public class SubscribeMailTo : Element
    {
        internal SubscribeMailTo(){}


        public override void Process(Hashtable oContext, StringBuilder oOutput)
        {
            if (oContext["DynamicParameters"] == null)
            {
                oOutput.Append(" Context doesnot contain the data for the element '" + this.Name + "' ");
                return;
            }
            List list = (oContext["DynamicParameters"] as object[])[1] as List;
            MailToOutput(
                oContext, oOutput,
                list.Email,
                "{Subscribe:}",
                list.ModerationAuthenticationRequired == AuthenticationMethod.ResentCode
                );
        }
	}
}

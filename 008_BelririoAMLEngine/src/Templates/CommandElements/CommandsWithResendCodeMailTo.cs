/*
 * Renders a mailto link to the ReturnRecipients address whose body is the CommandToCheck text,
 * always followed by an authentication code for the recipient. Both context entries are turned
 * into text with ToString.
 */
using System.Text;
using System.Collections;
namespace Belririo.AML.Engine.Templates.CommandElements
{
	public class CommandsWithResendCodeMailTo : Element
    {
		internal CommandsWithResendCodeMailTo(){}

		public override void Process (Hashtable oContext, StringBuilder oOutput)
		{
			if (oContext["CommandToCheck"] == null || oContext["ReturnRecipients"] == null)
			{
				oOutput.Append(" Context doesnot contain the data for the element '" + this.Name + "' ");
				return;
			}
			MailToOutput(oContext, oOutput, oContext["ReturnRecipients"].ToString(), oContext["CommandToCheck"].ToString(), true);
		}
	}
}

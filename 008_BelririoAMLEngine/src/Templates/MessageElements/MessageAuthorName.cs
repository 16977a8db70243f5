/*
 * Outputs the full name of the current message's sender, or of the member under "MessageAuthor"
 * when no message is set.
 */
using System.Collections;
using System.Text;
using Belririo.AML.Engine;

namespace Belririo.AML.Engine.Templates.MessageElements
{
	public class MessageAuthorName : Element
	{
		internal MessageAuthorName()
		{
		}
		public override void Process(Hashtable oContext, StringBuilder oOutput)
		{
			if (oContext["Message"] == null && oContext["MessageAuthor"] == null)
			{
				oOutput.Append(" Context doesnot contain the data for the element '" + Name + "' ");
				return;
			}
			// A message in the context takes precedence over MessageAuthor.
			if (oContext["Message"] != null)
			{
				oOutput.Append(Transform((oContext["Message"] as IMessageContainer).Message.Sender.FullName, oContext));
			}
			else
			{
				oOutput.Append(Transform((oContext["MessageAuthor"] as Member).FullName, oContext));
			}
		}
	}
}

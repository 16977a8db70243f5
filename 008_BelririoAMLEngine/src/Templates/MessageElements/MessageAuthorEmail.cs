using System;
using System.Collections;
using System.Text;
using Belririo.AML.Engine;

namespace Belririo.AML.Engine.Templates.MessageElements
{
	/// <summary>
	/// Outputs the email address of the author of the current message, or of the message author given in the context.
	/// </summary>
	public class MessageAuthorEmail : Element
	{
		internal MessageAuthorEmail()
		{
		}
		/// <summary>
		/// Outputs the email address of the author of the current message, or of the message author given in the context.
		/// </summary>
		/// <param name="oContext">Template context.</param>
		/// <param name="oOutput">String builder for output.</param>
		public override void Process(Hashtable oContext, StringBuilder oOutput)
		{
			if (oContext["Message"] == null && oContext["MessageAuthor"] == null)
			{
				oOutput.Append(" Context doesnot contain the data for the element '" + Name + "' ");
				return;
			}
			if (oContext["Message"] != null)
			{
				// The current message wins over a message author given in the context.
				oOutput.Append(Transform((oContext["Message"] as IMessageContainer).Message.Sender.MainEmailAddress, oContext));
			}
			else
			{
				oOutput.Append(Transform((oContext["MessageAuthor"] as Member).MainEmailAddress, oContext));
			}
		}
	}
}

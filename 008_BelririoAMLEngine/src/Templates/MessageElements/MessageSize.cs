/*
 * Outputs the size of the context message as its string form passed through Transform, or a
 * placeholder when no message is set.
 */
using System.Collections;
using System.Text;
using Belririo.AML.Engine;

namespace Belririo.AML.Engine.Templates.MessageElements
{
	public class MessageSize : Element
	{
		internal MessageSize()
		{
		}
		public override void Process(Hashtable oContext, StringBuilder oOutput)
		{
			if (oContext["Message"] == null)
			{
				oOutput.Append(" Context doesnot contain the data for the element '" + Name + "' ");
				return;
			}
			oOutput.Append(Transform((oContext["Message"] as IMessageContainer).Message.Size.ToString(), oContext));
		}
	}
}

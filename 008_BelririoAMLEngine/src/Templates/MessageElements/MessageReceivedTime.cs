/*
 * Outputs the creation time of the context message, appended through the object's own string form
 * without passing through Transform, unlike the size and subject elements.
 */
using System.Collections;
using System.Text;
using Belririo.AML.Engine;

namespace Belririo.AML.Engine.Templates.MessageElements
{
	public class MessageReceivedTime : Element
	{
		internal MessageReceivedTime()
		{
		}
		public override void Process(Hashtable oContext, StringBuilder oOutput)
		{
			if (oContext["Message"] == null)
			{
				oOutput.Append(" Context doesnot contain the data for the element '" + Name + "' ");
				return;
			}
			oOutput.Append((oContext["Message"] as IMessageContainer).Message.Created);
		}
	}
}

/*
 * Repeats its sub-elements once per message in the "Messages" context array, exposing each as
 * "Message" and, for waybills, its first list as "List".
 */
using System.Collections;
using System.Text;
using Belririo.AML.Engine;

namespace Belririo.AML.Engine.Templates.MessageElements
{
	public class ForMessages : Element
	{
		internal ForMessages()
		{
		}
		public override void Process(Hashtable oContext, StringBuilder oOutput)
		{
			if (oContext["Messages"] ==  null)
			{
				oOutput.Append(" Context doesnot contain the data for the element '" + Name + "' ");
				return;
			}

			object oOldItem = oContext["Message"];
			object oList = oContext["List"];
			IMessageContainer[] oMessages = oContext["Messages"] as IMessageContainer[];
			foreach (IMessageContainer oContainer in oMessages)
			{
				oContext["Message"] = oContainer;
				// A non-waybill message keeps whatever "List" the previous iteration left; both
				// saved keys are restored after the loop.
				if (oContainer is MemberWaybill)
				{
					oContext["List"] = (oContainer as MemberWaybill).FirstList;
				}
				this.SubElements.ProcessElements(oContext, oOutput);
			}
			oContext["Message"] = oOldItem;
			oContext["List"] = oList;
		}
	}
}

/*
 * Emits a mail-to for the list address with the {Subscribe:} command, taking the list from the
 * second DynamicParameters item when that key is set and from "List" otherwise.
 */
using System.Collections;
using System.Text;

using Belririo.AML.Engine;

namespace Belririo.AML.Engine.Templates.ListElements
{
	public class ListSubscribeMailTo : Element
	{
		internal ListSubscribeMailTo()
		{
		}
		public override void Process(Hashtable oContext, StringBuilder oOutput)
		{
			if (oContext["DynamicParameters"] == null && oContext["List"] == null)
			{
				oOutput.Append(" Context doesnot contain the data for the element '" + Name + "' ");
				return;
			}
			IListContainer oContainer = null;
			if (oContext["DynamicParameters"] == null)
			{
				oContainer = oContext["List"] as IListContainer;
			}
			else
			{
				object[] aContextParams = oContext["DynamicParameters"] as object[];
				oContainer = aContextParams[1] as IListContainer;
			}

			// The flag passed is true only when subscription authorization is ResentCode.
			MailToOutput(oContext, oOutput, oContainer.List.Email, "{Subscribe:}", oContainer.List.SubscriptionAuthorizationRequired == AuthenticationMethod.ResentCode);
		}
	}
}

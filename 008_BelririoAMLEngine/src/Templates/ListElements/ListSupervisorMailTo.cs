/*
 * Outputs the main address of the context list's supervisor, as a mailto link when HTML encoding
 * applies and as plain text otherwise.
 */
using System;
using System.Collections;
using System.Text;
using Belririo.AML.Engine;
using Belririo.SecureMail;
using System.Web;

namespace Belririo.AML.Engine.Templates.ListElements
{
	public class ListSupervisorMailTo : Element
	{
		internal ListSupervisorMailTo()
		{
		}
		public override void Process(Hashtable oContext, StringBuilder oOutput)
		{
			List oList;
			if (oContext["List"] == null || (oList = (oContext["List"] as IListContainer).List).Supervisor == null)
			{
				oOutput.Append(" Context doesnot contain the data for the element '" + Name + "' ");
				return;
			}
			if (base.HTMLEncoder(oContext))
			{
				oOutput.Append("<a href=\"mailto:");
				// Double quotes are replaced with %22 inside href so the attribute's own quotes
				// stay paired; the visible text keeps the address as is.
				oOutput.Append(oList.Supervisor.MainEmailAddress.Replace("\"", "%22"));
				oOutput.Append("\">");
				oOutput.Append(oList.Supervisor.MainEmailAddress);
				oOutput.Append("</a>");
			}
			else
			{
				oOutput.Append(oList.Supervisor.MainEmailAddress);
			}
		}
	}
}

/*
 * Outputs a mail-to for the server's sending address with subject Command and a {ResendEmail:ID}
 * body carrying the context grouping's ID, as a link in HTML mode.
 */
using System;
using System.Collections;
using System.Text;

namespace Belririo.AML.Engine.Templates
{
	public class ResendEmailMailTo : Element
	{
		internal ResendEmailMailTo()
		{
		}
		public override void Process(Hashtable oContext, StringBuilder oOutput)
		{
			if (oContext["Grouping"] == null)
			{
				oOutput.Append(" Context doesnot contain the data for the element '" + Name + "' ");
				return;
			}
			Grouping oGrouping = oContext["Grouping"] as Grouping;
			if (HTMLEncoder(oContext))
			{
				oOutput.Append("<a href=\"mailto:");
				// Quotes become %22 only inside href; the plain branch appends the query text
				// directly, e.g. ID 12 gives body {ResendEmail:12}.
				oOutput.Append(AML.Instance.MailFromAddress.Replace("\"", "%22"));
				oOutput.Append("?subject=Command&body={ResendEmail:");
				oOutput.Append(oGrouping.ID);
				oOutput.Append("}\">");
				oOutput.Append(AML.Instance.MailFromAddress);
				oOutput.Append("</a>");
			}
			else
			{
				oOutput.Append(AML.Instance.MailFromAddress);
				oOutput.Append("?subject=Command&body={ResendEmail:");
				oOutput.Append(oGrouping.ID);
				oOutput.Append("}");
			}
		}
	}
}

/*
 * Outputs a mail-to for the server's sending address with subject Command and body {NoOp:}, as a
 * link in HTML mode and as the raw address plus query otherwise.
 */
using System;
using System.Collections;
using System.Text;

namespace Belririo.AML.Engine.Templates
{
	public class NoOpMailTo : Element
	{
		internal NoOpMailTo()
		{
		}
		public override void Process(Hashtable oContext, StringBuilder oOutput)
		{
			if (HTMLEncoder(oContext))
			{
				oOutput.Append("<a href=\"mailto:");
				oOutput.Append(AML.Instance.MailFromAddress.Replace("\"", "%22"));
				oOutput.Append("?subject=Command&body={NoOp:}\">");
				oOutput.Append(AML.Instance.MailFromAddress);
				oOutput.Append("</a>");
			}
			else
			{
				oOutput.Append(AML.Instance.MailFromAddress);
				oOutput.Append("?subject=Command&body={NoOp:}");
			}
		}
	}
}

using System;
using System.Collections;
using System.Text;

namespace Belririo.AML.Engine.Templates
{
	/// <summary>
	/// Outputs the URL of the member's settings page. If the process-message template has "html encode" destination set, outputs the URL as an A href.
	/// </summary>
	public class MemberSettings : Element
	{
		internal MemberSettings()
		{
		}
		/// <summary>
		/// Outputs the URL of the member's settings page. If the process-message template has "html encode" destination set, outputs the URL as an A href.
		/// </summary>
		/// <param name="oContext">Template context.</param>
		/// <param name="oOutput">String builder for output.</param>
		public override void  Process(Hashtable oContext, StringBuilder oOutput)
		{
			// The href holds the full settings page address, but the link text shows only the
			// server address.
			if (HTMLEncoder(oContext))
			{
				oOutput.Append("<a href=\"");
				oOutput.Append(AML.Instance.WebServerURL + "/MemberSettings.aspx");
				oOutput.Append("\">");
				oOutput.Append(AML.Instance.WebServerURL);
				oOutput.Append("</a>");
			}
			else
			{
				oOutput.Append(AML.Instance.WebServerURL);
				oOutput.Append("/MemberSettings.aspx");
			}
		}
	}
}

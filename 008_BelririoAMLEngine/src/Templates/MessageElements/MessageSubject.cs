/*
 * Outputs the context message's subject, in HTML mode wrapped in a link to the in-page anchor that
 * MessageText writes for the same message ID.
 */
using System;
using System.Collections;
using System.Text;
using Belririo.AML.Engine;
using System.Web;

namespace Belririo.AML.Engine.Templates.MessageElements
{
	public class MessageSubject : Element
	{
		/// <summary>
		/// Optional attribute for setting, whether shows an anchor: value 'none' suppresses anchor
		/// </summary>
		private bool m_bAnchor = true;
		internal MessageSubject()
		{
		}
		internal override void Init()
		{
			base.Init();
			// Only a case-insensitive "none" suppresses the link; a missing or other value keeps
			// it.
			if (this["anchor"] !=  null && this["anchor"].ToLower().Equals("none"))
			{
				m_bAnchor = false;
			}
			else
			{
				m_bAnchor = true;
			}
		}
		public override void Process(Hashtable oContext, StringBuilder oOutput)
		{
			if (oContext["Message"] ==  null)
			{
				oOutput.Append(" Context doesnot contain the data for the element '" + Name + "' ");
				return;
			}
			// The opening and closing tags test the same condition, so a link that is opened is
			// also closed, e.g. ID 7 links to "#MessageAnchor7".
			if (base.HTMLEncoder(oContext) && m_bAnchor)
			{
				oOutput.Append("<a href=\"#MessageAnchor");
				oOutput.Append((oContext["Message"] as IMessageContainer).Message.ID);
				oOutput.Append("\">");
			}
			oOutput.Append(Transform((oContext["Message"] as IMessageContainer).Message.Subject, oContext));
			if (base.HTMLEncoder(oContext) && m_bAnchor)
			{
				oOutput.Append("</a>");
			}
		}
	}
}

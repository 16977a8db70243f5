using System;
using System.Collections;
using System.Text;
using Belririo.AML.Engine;
using System.Web;

namespace Belririo.AML.Engine.Templates.MessageElements
{
	/// <summary>
	/// Writes the text of the current message, preceded in HTML output by a named anchor that
	/// MessageSubject links to.
	/// </summary>
	public class MessageText : Element
	{
		/// <summary>
		/// Optional attribute for setting, whether shows an anchor: value 'none' suppresses anchor
		/// </summary>
		private bool m_bAnchor = true;
		internal MessageText()
		{
		}
		
		internal override void Init()
		{
			base.Init();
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
			Message oMessage = (oContext["Message"] as IMessageContainer).Message;
			
			if (base.HTMLEncoder(oContext))
			{
				if (m_bAnchor)
				{
					oOutput.Append("<a name=\"MessageAnchor");
					oOutput.Append(oMessage.ID);
					oOutput.Append("\"></a>");
				}
				// The text is requested as HTML here and as plain text otherwise; the anchor also
				// depends on HTML output.
				oMessage.GetText(true, oOutput);
			}
			else
			{
				oMessage.GetText(false, oOutput);
			}
		}
	}
}

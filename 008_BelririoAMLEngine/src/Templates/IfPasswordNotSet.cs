/*
 * Renders its sub-elements only for a recipient whose member record has an empty password, and
 * with set="true" first gives that member a newly generated password.
 */
using System;
using System.Collections;
using System.Text;
using Belririo.AML.Engine;
using Belririo.SecureMail;

namespace Belririo.AML.Engine.Templates
{
	public class IfPasswordNotSet : Element
	{
		private bool m_bSet = false;
		internal IfPasswordNotSet()
		{
		}
		internal override void Init()
		{
			base.Init();
			if (this["set"] == null)
			{
				m_bSet = false;
			}
			else
			{
				m_bSet = this["set"].ToLower().Equals("true");
			}
		}
		public override void Process(Hashtable oContext, StringBuilder oOutput)
		{
			if (oContext["RecipientEmail"] == null)
			{
				oOutput.Append(" Context doesnot contain the data for the element '" + Name + "' ");
				return;
			}
			Member oMember = Member.FindOrCreateByEmail(EmailAddressTuple.Parse(oContext["RecipientEmail"] as string));
			if (oMember.HasEmptyPassword)
			{
				// The generated password is visible to sub-elements under "Password" only while
				// they run; the previous value is put back afterwards, even when none was
				// generated.
				object oOldPassword = oContext["Password"];
				if (m_bSet)
				{
					string strPassword = Member.GeneratePassword();
					oMember.SetPassword(strPassword);
					oContext["Password"] = strPassword;
				}
				this.SubElements.ProcessElements(oContext, oOutput);
				oContext["Password"] = oOldPassword;
			}
		}
	}
}

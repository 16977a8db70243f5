/*
 * Represents a message posted through the web rather than received by mail. Its constructor fixes
 * it as unencrypted, unsigned and authenticated by resent code, and stores the text in a
 * WebMessageSource. That source is later looked up again to render the body as plain text or HTML.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Security.Cryptography;
using System.Text;

using Belririo;

using Belririo.SecureMail;
using Belririo.SecureMail.Tree;

namespace Belririo.AML.Engine
{
	/// <summary>
	/// Summary description for WebMessage.
	/// </summary>
	public class WebMessage : Message
	{
		//*********************************************************************
		internal WebMessage(Hashtable oTable) : base(oTable){}
		//*********************************************************************
		internal WebMessage(Member oSender, string strSubject, string strBody)
		{
			// The source object is not kept; its constructor saves the subject and body under this
			// message's ID, and GetText later fetches it by that ID.
			new WebMessageSource(this, strSubject, strBody);

			this.SetAuthenticationMethod(AuthenticationMethod.ResentCode);
			this.SetEncryptionState(StateOfEncryption.NotEncrypted);
			this.SetSMIMESignatureState(StateOfSignature.None);
			// Size counts characters, not bytes: subject "Hi" with body "Hello" gives 7.
			this.SetSize(strBody.Length + strSubject.Length);
			this.SetSubject(strSubject);
			this.SetType(MessageType.Web);
			this.SetSender(oSender);
		}
		//*********************************************************************
		public override void GetText(bool bInHTML, StringBuilder oOutput)
		{
			// Only the body is rendered; the HTML branch runs it through Txt2Html, the other
			// appends it unchanged.
			if(bInHTML)
				oOutput.Append(Belririo.Convert.Txt2Html(
					(MessageSource.GetSourceFor(this) as WebMessageSource).Body));
			else
				oOutput.Append((MessageSource.GetSourceFor(this) as WebMessageSource).Body);
		}
		//*********************************************************************
		public override StringCollection AttachmentsExtensions
		{
			// Web messages carry no attachments, so a fresh empty collection is returned on each
			// call.
			get{return new StringCollection();}
		}
		//*********************************************************************
		public override StringCollection AttachmentsNames
		{
			get{return new StringCollection();}
		}
        //*********************************************************************
		
	} //Class
}//Namespace

/*
 * Holds the subject and body of a web message, keyed by the message's ID. It persists them as a
 * Unicode CSV pair through Serialize and Deserialize. It also builds a separate sending version
 * from the body alone. GetWebSourceFor recovers it from a message.
 */
using System;
using System.Text;
using Belririo.IO;

using Belririo.SecureMail;
using Belririo.SecureMail.Tree;

namespace Belririo.AML.Engine
{
	/// <summary>
	/// Summary description for WebMessageSource.
	/// </summary>
	public class WebMessageSource : MessageSource
	{
		//***********************************************************************
		private string m_strSubject;
		private string m_strBody;
		//***********************************************************************
		public WebMessageSource(Message oMessage, string strSubject, string strBody)
			:	base(oMessage.ID)
		{
			// The fields are set before Save, since Serialize reads them.
			this.m_strSubject = strSubject;
			this.m_strBody = strBody;

			this.Save();
			
			//Sending version
			Attachment oSendingAttachment = new Attachment(
				"text/plain", TransferEncodings.Bit8, Encoding.UTF8, strBody);

			// The sending version is a single text/plain UTF-8 part with 8-bit transfer encoding,
			// built from the body only; the subject is not part of it.
			byte[] aNarrowSource = oSendingAttachment.BuildSource(new BuildStruct()).Join();
			
			this.SetSourceForSending(aNarrowSource);
		}
		//***********************************************************************
		internal WebMessageSource(int nID) : base(nID, true){}
		//***********************************************************************
		public static WebMessageSource GetWebSourceFor(Message oMessage)
		{
			// The cast throws InvalidCastException if the message's source is some other
			// MessageSource type.
			return (WebMessageSource)WebMessageSource.GetSourceFor(oMessage);
		}
		//***********************************************************************
		protected override void Deserialize(byte[] aSource)
		{
			// Mirrors Serialize: decode UTF-16, split the CSV, and take index 0 as the subject and
			// index 1 as the body.
			string[] aStrings = Convert.StringsFromCSV(Encoding.Unicode.GetString(aSource));
			this.m_strSubject = aStrings[0];
			this.m_strBody = aStrings[1];
		}
		//***********************************************************************
		protected override byte[] Serialize()
		{
			return Encoding.Unicode.GetBytes(Convert.ToCSV(new string[]{this.m_strSubject, this.m_strBody}));
		}
		//***********************************************************************
		public string Subject
		{
			get{return this.m_strSubject;}
		}
		//***********************************************************************
		public string Body
		{
			get{return this.m_strBody;}
		}
		//***********************************************************************
	}//Class
}//Namespace

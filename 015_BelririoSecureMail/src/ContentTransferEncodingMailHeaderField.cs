/*
 * Maps the Content-Transfer-Encoding body text to and from the TransferEncodings enum, and keeps
 * only the text in Body.
 */
using System;



namespace Belririo.SecureMail
{
	public class ContentTransferEncodingMailHeaderField : MailHeaderField
	{

		public ContentTransferEncodingMailHeaderField() 
		{
			Name = "Content-Transfer-Encoding";
			// Goes through the enum setter, so the body starts as quoted-printable.
			MailPartTransferEncoding = TransferEncodings.QuotedPrintable;
		}
		public ContentTransferEncodingMailHeaderField(string Body) 
		{
			Name = "Content-Transfer-Encoding";
			this.Body = Body;
		}
		public ContentTransferEncodingMailHeaderField(MailHeaderField Field) 
		{
			Name = Field.Name;
			// Copies the body text as it is; a later read maps it through
			// MailPartTransferEncoding.
			Body = Field.Body;
			Encoding = Field.Encoding;
		}

		public virtual TransferEncodings MailPartTransferEncoding
		{
			get
			{
				// Matching ignores case, and any unknown or empty body reads as Binary.
				string strKey = Body.ToLower();
				if (strKey.Equals("base64"))
					return TransferEncodings.Base64;
				else if (strKey.Equals("quoted-printable"))
					return TransferEncodings.QuotedPrintable;
				else if (strKey.Equals("7bit"))
					return TransferEncodings.Bit7;
				else if (strKey.Equals("8bit"))
					return TransferEncodings.Bit8;
				else if (strKey.Equals("binary"))
					return TransferEncodings.Binary;
				else
					return TransferEncodings.Binary;
			}
			set
			{
				// An enum value without a case leaves Body unchanged.
				switch (value)
				{
					case TransferEncodings.Base64:
						Body = "base64";
						break;
					case TransferEncodings.Bit7:
						Body = "7bit";
						break;
					case TransferEncodings.Bit8:
						Body = "8bit";
						break;
					case TransferEncodings.Binary:
						Body = "binary";
						break;
					case TransferEncodings.QuotedPrintable:
						Body = "quoted-printable";
						break;
				}
			}
		}
	}
}

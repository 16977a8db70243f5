using System;
using System.Security.Cryptography;

using Belririo;
using Belririo.Collections;
using Belririo.SecureMail;

namespace Belririo.SecureMail.Tree
{
	public class EncryptedAttachmentsParser : MailPartParser
	{
		static EncryptedAttachmentsParser()
		{
			AttachmentsTreeNode.RegisterParser(new EncryptedAttachmentsParser());
		}

		public EncryptedAttachmentsParser() { }

		public override AttachmentsTreeNode.CanParseResult 
			CanIParsePartOfMessage(MailHeaderFieldCollection HeaderFields, MailPart PartForParsing, ParseStruct ParsingParameters)
		{
			if (HeaderFields.Find("content-type") == null) return AttachmentsTreeNode.CanParseResult.ICannotParseIt;
			ContentTypeMailHeaderField ct = new ContentTypeMailHeaderField(HeaderFields.Find("content-type"));

			// A pkcs7-mime part that is not signed-data (see its smime-type) is encrypted. It has to
			// be IParseIt, because the plain attachment parser claims every part with ICanParseIt.
			if (ct.MailPartContentType.ToLower().Equals("application/x-pkcs7-mime") || 
				ct.MailPartContentType.ToLower().Equals("application/pkcs7-mime"))
			{
				if (ct.Body.ToLower().IndexOf("signed-data") == -1)
					return AttachmentsTreeNode.CanParseResult.IParseIt;

			}

			return AttachmentsTreeNode.CanParseResult.ICannotParseIt;
		}

		public override AttachmentsTreeNode 
			Parse(MailPart PartForParsing, ParseStruct ParsingParameters)
		{
			return new EncryptedAttachmentsContainer(ParsingParameters, PartForParsing);
		}

	}
}

/*
 * Chooses parts for SignedAttachmentsContainer: multipart/signed always, and pkcs7-mime with or
 * without the x- prefix when S/MIME verification runs without throwing. The static constructor
 * registers an instance with AttachmentsTreeNode.
 */
using System;
using Belririo.Security.Cryptography;

namespace Belririo.SecureMail.Tree
{
	public class SignedAttachmentsParser : MailPartParser
	{
		static SignedAttachmentsParser()
		{
			AttachmentsTreeNode.RegisterParser(new SignedAttachmentsParser());
		}

		public SignedAttachmentsParser() { }

		public override AttachmentsTreeNode.CanParseResult CanIParsePartOfMessage(MailHeaderFieldCollection HeaderFields, MailPart PartForParsing, ParseStruct ParsingParameters)
		{
			if (HeaderFields.Find("content-type") == null)
				return AttachmentsTreeNode.CanParseResult.ICannotParseIt;
			ContentTypeMailHeaderField ct = new ContentTypeMailHeaderField(HeaderFields.Find("content-type"));

			if (ct.MailPartContentType.ToLower().Equals("multipart/signed"))
				return AttachmentsTreeNode.CanParseResult.IParseIt;

			if (ct.MailPartContentType.ToLower().Equals("application/x-pkcs7-mime") ||
				ct.MailPartContentType.ToLower().Equals("application/pkcs7-mime"))
			{
				// The verification status is ignored and only a thrown exception decides, so a
				// pkcs7-mime part that does not verify as signed data is declined and left to
				// other parsers. The container verifies the same bytes again.
				try
				{
					byte[] Result = null;
					(new SMIME()).VerifyMessage(PartForParsing.GetBytes(), ref Result);
					return AttachmentsTreeNode.CanParseResult.IParseIt;
				}
				catch
				{ }
			}
			return AttachmentsTreeNode.CanParseResult.ICannotParseIt;
		}

		public override AttachmentsTreeNode Parse(MailPart PartForParsing, ParseStruct ParsingParameters)
		{
			return new SignedAttachmentsContainer(ParsingParameters, PartForParsing);
		}
	}
}

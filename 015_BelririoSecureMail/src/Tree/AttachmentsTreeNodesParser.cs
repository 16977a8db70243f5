/*
 * Parser for multipart parts that builds an AttachmentsTreeNodesContainer from them; the static
 * constructor registers one instance with AttachmentsTreeNode when the class is first used.
 */
using System;
using System.Security.Cryptography;

using Belririo;
using Belririo.SecureMail;

namespace Belririo.SecureMail.Tree
{
	public class AttachmentsTreeNodesParser : MailPartParser
	{
		static AttachmentsTreeNodesParser()
		{
			AttachmentsTreeNode.RegisterParser(new AttachmentsTreeNodesParser());
		}

		public AttachmentsTreeNodesParser() { }

		/// <summary>
		/// Matches case-insensitively by the "multipart/" prefix and declines a part without
		/// Content-Type. It answers the weaker ICanParseIt, so multipart/signed, which also matches
		/// here, can go to SignedAttachmentsParser, which answers IParseIt.
		/// </summary>
		public override AttachmentsTreeNode.CanParseResult
			CanIParsePartOfMessage(MailHeaderFieldCollection HeaderFields, MailPart PartForParsing, ParseStruct ParsingParameters)
		{
			if (HeaderFields.Find("content-type") == null) return AttachmentsTreeNode.CanParseResult.ICannotParseIt;
			ContentTypeMailHeaderField ct = new ContentTypeMailHeaderField(HeaderFields.Find("content-type"));

			if (!ct.MailPartContentType.ToLower().StartsWith("multipart/"))
				return AttachmentsTreeNode.CanParseResult.ICannotParseIt;

			return AttachmentsTreeNode.CanParseResult.ICanParseIt;
		}

		public override AttachmentsTreeNode 
			Parse(MailPart PartForParsing, ParseStruct ParsingParameters)
		{
			return new AttachmentsTreeNodesContainer(ParsingParameters, PartForParsing);
		}
	}
}

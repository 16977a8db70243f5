/*
 * Claims parts whose Content-Type is multipart/alternative and turns them into
 * AlternativeAttachmentsContainer nodes. The static constructor registers one instance with
 * AttachmentsTreeNode, which ignores a second parser of the same type.
 */
namespace Belririo.SecureMail.Tree
{
	using System;

	public class AlternativeAttachmentsParser : MailPartParser
	{
		static AlternativeAttachmentsParser()
		{
			AttachmentsTreeNode.RegisterParser(new AlternativeAttachmentsParser());
		}

		///<summary>Constructor</summary>
		public AlternativeAttachmentsParser() : base() { }

		/// <summary>
		/// IParseIt makes Distribute use this parser at once, ahead of any fallback candidate. A
		/// part with no Content-Type header is declined.
		/// </summary>
		public override AttachmentsTreeNode.CanParseResult CanIParsePartOfMessage(MailHeaderFieldCollection HeaderFields, MailPart PartForParsing, ParseStruct ParsingParameters)
		{
			if(HeaderFields.Find("content-type") == null) return AttachmentsTreeNode.CanParseResult.ICannotParseIt;
			
			ContentTypeMailHeaderField CheckedHeader = new ContentTypeMailHeaderField(HeaderFields.Find("content-type"));
			if(CheckedHeader.MailPartContentType.ToLower().Equals("multipart/alternative"))
				return AttachmentsTreeNode.CanParseResult.IParseIt;

			return AttachmentsTreeNode.CanParseResult.ICannotParseIt;
		}

		public override AttachmentsTreeNode Parse(MailPart PartForParsing, ParseStruct ParsingParameters)
		{
			return new AlternativeAttachmentsContainer(ParsingParameters, PartForParsing);
		}
	}
}

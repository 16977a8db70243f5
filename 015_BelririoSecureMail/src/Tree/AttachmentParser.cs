/*
 * Fallback parser that makes an Attachment from any part with no Content-Type or with a
 * non-multipart type. The static constructor registers it with AttachmentsTreeNode.
 */
namespace Belririo.SecureMail.Tree
{
	using System;

	public class AttachmentParser : MailPartParser
	{
		///<summary>Static constructor</summary>
		static AttachmentParser()
		{
			AttachmentsTreeNode.RegisterParser(new AttachmentParser());
		}

		///<summary>Constructor</summary>
		public AttachmentParser() : base() { }

		#region [ Provides the classes functionality ]
		/// <summary>
		/// Answers ICanParseIt, never IParseIt, so Distribute uses it only when no registered
		/// parser claims the part outright.
		/// </summary>
		public override Tree.AttachmentsTreeNode.CanParseResult CanIParsePartOfMessage(MailHeaderFieldCollection HeaderFields, MailPart PartForParsing, ParseStruct ParsingParameters)
		{
			if(HeaderFields.Find("content-type") == null)
				return AttachmentsTreeNode.CanParseResult.ICanParseIt;
			
			ContentTypeMailHeaderField CheckedHeader = new ContentTypeMailHeaderField(HeaderFields.Find("content-type"));
			
			if(!CheckedHeader.MailPartContentType.ToLower().StartsWith("multipart/"))
				return AttachmentsTreeNode.CanParseResult.ICanParseIt;

			return AttachmentsTreeNode.CanParseResult.ICannotParseIt;
		}

		public override Tree.AttachmentsTreeNode Parse(MailPart PartForParsing, ParseStruct ParsingParameters)
		{
			return new Attachment(ParsingParameters, PartForParsing);
		}
		#endregion
	}
}

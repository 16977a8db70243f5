/*
 * Contract for parsers that Distribute consults: first report whether a part fits, then build its
 * tree node.
 */
namespace Belririo.SecureMail.Tree
{
	public abstract class MailPartParser
	{
		public abstract AttachmentsTreeNode.CanParseResult CanIParsePartOfMessage(MailHeaderFieldCollection HeaderFields, MailPart PartForParsing, ParseStruct ParsingParameters);
		public abstract AttachmentsTreeNode Parse(MailPart PartForParsing, ParseStruct ParsingParameters);
	}
}

/*
 * Base of the attachments tree: every node has a Father link, and subclasses supply children,
 * building, cloning and content-type matching. The recursive queries here walk GetSons
 * depth-first, parent before children, gathering matches into one collection. The static side
 * keeps the parser registry that Distribute consults to turn a mail part into the right node type.
 * GenerateBoundary makes multipart delimiters.
 */
namespace Belririo.SecureMail.Tree
{
	using System;
	using System.Collections.Specialized;
	using Belririo.Collections;

	public abstract class AttachmentsTreeNode
	{
		#region [ Public enumerations ]
		/// <summary>
		/// IParseIt claims a part at once; ICanParseIt offers to take it only if no parser claims
		/// it; ICannotParseIt declines it.
		/// </summary>
		public enum CanParseResult
		{
			IParseIt = 0,
			ICanParseIt = 1,
			ICannotParseIt = 2
		}
		#endregion
		#region [ Class members ]
		private AttachmentsTreeNode m_oFather = null;
		#endregion
		#region [ Public properties ]
		public virtual AttachmentsTreeNode Father
		{
			set { m_oFather = value; }
			get { return m_oFather; }
		}
		#endregion
		#region [ Abstract methods ]
		public abstract AttachmentsTreeNodeCollection GetSons();
		public abstract bool DisconnectSon(AttachmentsTreeNode Son);
		public abstract void DestroySubtree();
		public abstract void SetSons(params AttachmentsTreeNode[] Sons);

		public abstract AttachmentsTreeNode Clone();
		public abstract ByteArrayCollection BuildSource(BuildStruct BuildingParameters);
		#endregion
		#region [ Manipulations methods ]
		protected abstract bool HasContentType(String ContentType);
			
		/// <summary>
		/// A node without a father counts as already disconnected and returns true.
		/// </summary>
		public virtual bool Disconnect()
		{
			if(Father == null) return true;

			return Father.DisconnectSon(this);
		}

		/// <summary>
		/// A null collection clears all children by passing an empty array to the subclass's
		/// SetSons.
		/// </summary>
		public void SetSons(AttachmentsTreeNodeCollection Sons)
		{
			if(Sons == null) 
			{
				SetSons(new AttachmentsTreeNode[0]);
			}
			else
			{
				AttachmentsTreeNode[] asons = new AttachmentsTreeNode[Sons.Count];
				int counter = 0;
				foreach(AttachmentsTreeNode node in Sons)
					asons[counter++] = node;
				SetSons(asons);
			}
		}
		#endregion
		#region [ Construction manipulations methods ]
		protected virtual bool HasContentTypes(StringCollection ContentTypes)
		{
			if(ContentTypes == null) return false;

			foreach(string ContentType in ContentTypes)
				if(HasContentType(ContentType)) return true;

			return false;
		}

		public virtual AttachmentsTreeNodeCollection GetDescendantsOfContentType(string ContentType)
		{
			AttachmentsTreeNodeCollection result = new AttachmentsTreeNodeCollection();

			if(HasContentType(ContentType))
				result.Add(this);

			foreach(AttachmentsTreeNode node in GetSons())
				result.Add(node.GetDescendantsOfContentType(ContentType));

			return result;
		}

		public virtual AttachmentsTreeNodeCollection GetDescendantsOfContentTypes(StringCollection ContentTypes)
		{
			AttachmentsTreeNodeCollection result = new AttachmentsTreeNodeCollection();

			if(HasContentTypes(ContentTypes))
				result.Add(this);

			foreach(AttachmentsTreeNode node in GetSons())
				result.Add(node.GetDescendantsOfContentTypes(ContentTypes));

			return result;
		}

		/// <summary>
		/// Matches the exact runtime type only; subclasses of ObjectType are not included.
		/// </summary>
		public virtual AttachmentsTreeNodeCollection GetDescendantsOfType(Type ObjectType)
		{
			AttachmentsTreeNodeCollection result = new AttachmentsTreeNodeCollection();

			if(GetType().Equals(ObjectType))
				result.Add(this);
			
			foreach(AttachmentsTreeNode node in GetSons())
				result.Add(node.GetDescendantsOfType(ObjectType));

			return result;
		}

		/// <summary>
		/// Unlike GetDescendantsOfType, this includes subclasses of Attachment.
		/// </summary>
		public virtual AttachmentCollection GetDescendantAttachments()
		{
			AttachmentCollection Result = new AttachmentCollection();

			if(GetType().IsSubclassOf(typeof(Attachment)) || GetType().Equals(typeof(Attachment)))
				Result.Add(this);

			foreach(AttachmentsTreeNode node in GetSons())
				Result.Add(node.GetDescendantAttachments());

			return Result;
		}

		/// <summary>
		/// The match is on the exact type, starting at the father, so the node itself is never
		/// returned.
		/// </summary>
		public virtual AttachmentsTreeNode FindNearestAncestor(Type NodeType)
		{
			if(Father == null) return null;
			
			if(Father.GetType().Equals(NodeType)) return Father;
			
			return Father.FindNearestAncestor(NodeType);
		}
		#endregion
		#region [ Parser functions ]
		/// <summary>
		/// The array must exist before the parsers are created, since each parser's static
		/// constructor shown here calls RegisterParser. Creation order sets the array order that
		/// Distribute scans.
		/// </summary>
		static AttachmentsTreeNode()
		{
			m_oMailParsers = new MailPartParser[0];
			new AttachmentsTreeNodesParser();
			new AlternativeAttachmentsParser();
			new AttachmentParser();
			new SignedAttachmentsParser();
			new EncryptedAttachmentsParser();
		}

		/// <summary>
		/// For example, a text/plain part makes AttachmentParser answer ICanParseIt, so it becomes
		/// the candidate and parses the part if no later parser answers IParseIt. A
		/// multipart/alternative part is claimed at once by AlternativeAttachmentsParser.
		/// </summary>
		public static AttachmentsTreeNode Distribute(ParseStruct ParseParameters, MailPart PartOfMail)
		{
			MailPartParser CandParser = null;
			MailHeaderFieldCollection MailHeaders = MailHeaderFieldCollection.ParseHeader(PartOfMail);

			for(int i = 0; i < m_oMailParsers.Length; i++) 
				switch(m_oMailParsers[i].CanIParsePartOfMessage(MailHeaders, PartOfMail, ParseParameters))
				{
					case CanParseResult.ICanParseIt:
						if(CandParser == null)
							CandParser = m_oMailParsers[i];
						break;
				
					case CanParseResult.IParseIt:
						return m_oMailParsers[i].Parse(PartOfMail, ParseParameters);
				}

			if(CandParser != null)
				return CandParser.Parse(PartOfMail, ParseParameters);

			// With no parser willing, an exception is thrown that names the part's Content-Type
			// when it has one.
			if(MailHeaders.Find("Content-type") != null)
				throw new CannotFindMailPartParserException("I cannot find a parser for a part of the mail with content type: " + MailHeaders.Find("Content-type").Body);
			else
				throw new CannotFindMailPartParserException("I cannot find a parser for a part of the mail.");
		}

		/// <summary>
		/// A parser whose type is already registered is ignored. Otherwise a larger array replaces
		/// the old one, so the array is never changed in place.
		/// </summary>
		public static void RegisterParser(MailPartParser Parser)
		{
			int i;
			for(i = 0; i < m_oMailParsers.Length; i++) if(Parser.GetType().Equals(m_oMailParsers[i].GetType())) return;

			MailPartParser[] newparsers = new MailPartParser[m_oMailParsers.Length + 1];
			m_oMailParsers.CopyTo(newparsers, 0);
			newparsers[m_oMailParsers.Length] = Parser;
			m_oMailParsers = newparsers;
		}

		/// <summary>
		/// Removes every parser of the same type as Parser. The first pass counts them to size the
		/// new array, and the second pass copies the rest in order.
		/// </summary>
		public static void UnregisterParser(MailPartParser Parser)
		{
			int removed = 0, i;

			for(i = 0; i < m_oMailParsers.Length; i++) if(Parser.GetType().Equals(m_oMailParsers[i].GetType())) removed++;
			if(removed == 0) return;

			MailPartParser[] newparsers = new MailPartParser[m_oMailParsers.Length - removed];
			for(i = 0, removed = 0; i < m_oMailParsers.Length; i++)
			{
				if(Parser.GetType().Equals(m_oMailParsers[i].GetType())) removed++;
				else newparsers[i - removed] = m_oMailParsers[i];
			}

			m_oMailParsers = newparsers;
		}

		private static MailPartParser[] m_oMailParsers;
		#endregion

		/// <summary>
		/// The hash code and the clock ticks are written in hexadecimal after a fixed prefix.
		/// </summary>
		public static string GenerateBoundary(object ReferenceObject)
		{
			return "--=_BELRIRIO.SECUREMAIL-" + ReferenceObject.GetHashCode().ToString("X") + DateTime.Now.Ticks.ToString("X");
		}
	}
}

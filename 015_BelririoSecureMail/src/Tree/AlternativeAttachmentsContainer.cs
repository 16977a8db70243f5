/*
 * Holds a multipart/alternative group as a case-insensitive map from content type to Attachment.
 * It can be built from a boundary-delimited mail part and written back to one. The parsing
 * constructor reads the part's header and takes the boundary from Content-Type. It hands each
 * slice between boundaries to AttachmentsTreeNode.Distribute and keeps only results that are
 * Attachment objects. The indexer is the one path that adds or removes alternatives: it keeps the
 * two hashtables in step and sets or clears each child's Father. BuildSource writes a Content-Type
 * header with a new boundary, then each alternative after a start mark, then the closing mark.
 */
namespace Belririo.SecureMail.Tree
{
	using System;
	using System.Collections;
	using System.Collections.Specialized;
	using System.Text;
	using Belririo.Collections;

	public class AlternativeAttachmentsContainer : AttachmentsTreeNode
	{
		/// <summary>
		/// Each alternative is keyed by its own ContentType, so a later one with the same type,
		/// compared case-insensitively, replaces an earlier one. An alternative already tied to
		/// another node makes the indexer throw.
		/// </summary>
		public AlternativeAttachmentsContainer(params Attachment[] Alternatives)
		{
			foreach(Attachment alternative in Alternatives)
				this[alternative.ContentType] = alternative;
		}

		public AlternativeAttachmentsContainer(ParseStruct ParsingParameters, MailPart Source)
		{
			int Offset = 0;
			Encoding.ASCII.GetString(Source.GetBytes());
			MailHeaderFieldCollection MailHeaders = MailHeaderFieldCollection.ParseHeader(Source, ref Offset);
			ContentTypeMailHeaderField ctheader = new ContentTypeMailHeaderField(MailHeaders.Find("Content-Type")); 

			// The closing delimiter is the boundary followed by two dashes. Finding it bounds the
			// search for start marks, so text after it is never parsed as an alternative.
			byte[] endmark = Encoding.ASCII.GetBytes("\r\n--" + ctheader["boundary"] + "--");
			int offsetofendmark = Source.IndexOf(endmark, Offset);
			// With no closing delimiter, the last alternative runs to the end of the source.
			if(offsetofendmark == -1) offsetofendmark = Source.Length;

			byte[] startmark = Encoding.ASCII.GetBytes("\r\n--" + ctheader["boundary"] + "\r\n");

			// The CRLF that ends the header also opens a first boundary written with no preamble.
			int startmarkoffset = Source.IndexOf(startmark, Offset - 2);

			// Without an opening delimiter no alternative is recognised and the container stays
			// empty.
			if(startmarkoffset == -1) return;

			int subpartoffset = startmarkoffset + startmark.Length;

			int newoffset;
			// Each start mark found before the closing delimiter ends the current alternative. The
			// slice runs from just after one start mark up to just before the next.
			while(((newoffset = Source.IndexOf(startmark, subpartoffset)) > -1) && (offsetofendmark > newoffset))
			{
				AttachmentsTreeNode attachment =
					AttachmentsTreeNode.Distribute(
						ParsingParameters,
						Source.Subpart(subpartoffset, newoffset - 1)
					);

				// A node that is not an Attachment, such as a nested container, is dropped,
				// because the map only holds Attachment values.
				if(attachment is Attachment)
					this[(attachment as Attachment).ContentType] = (attachment as Attachment);

				subpartoffset = newoffset + startmark.Length;
			}

			// The text after the last start mark ends at the closing delimiter, or at the source
			// end when that was missing.
			AttachmentsTreeNode lastattachment =
				AttachmentsTreeNode.Distribute(
					ParsingParameters,
					Source.Subpart(subpartoffset, offsetofendmark - 1)
				);

			if(lastattachment is Attachment)
				this[(lastattachment as Attachment).ContentType] = (lastattachment as Attachment);
		}

		/// <summary>
		/// Both tables use the lowercased content type as key. This one maps it to the Attachment;
		/// the next maps it to the spelling last used in the indexer, which ContentTypes reports.
		/// </summary>
		private Hashtable m_oAlternatives = new Hashtable();
		private Hashtable m_oAlternativeNames = new Hashtable();

		public override ByteArrayCollection BuildSource(BuildStruct BuildingParameters)
		{
			ContentTypeMailHeaderField ctheader = new ContentTypeMailHeaderField();
			ctheader.MailPartContentType = "multipart/alternative";
			// The boundary is generated anew on every build from this object's hash code and the
			// current clock ticks.
			ctheader["boundary"] = GenerateBoundary(this);

			byte[] startmark = Encoding.ASCII.GetBytes("\r\n--" + ctheader["boundary"] + "\r\n");
			byte[] endmark = Encoding.ASCII.GetBytes("\r\n--" + ctheader["boundary"] + "--\r\n");

			ByteArrayCollection BuiltMail = new ByteArrayCollection();

			BuiltMail.Add(ctheader.Build());
			BuiltMail.Add(new byte[]{13, 10});

			// Output order follows the hashtable's enumeration, not the order in which
			// alternatives were added.
			foreach(string type in ContentTypes)
			{
				BuiltMail.Add(startmark);
				BuiltMail.Add(this[type].BuildSource(BuildingParameters));
			}

			BuiltMail.Add(endmark);

			return BuiltMail;
		}
		#region [ Manipulation functions with the alternatives in the container ]
		public Attachment this[string ContentType]
		{
			set 
			{
				// A null content type is stored under the empty key.
				if(ContentType == null) ContentType = "";

				// Assigning null removes the alternative from both tables and releases it by
				// clearing its Father.
				if(value == null)
				{
					if(this[ContentType] != null) this[ContentType].Father = null;
					m_oAlternatives.Remove(ContentType.ToLower());
					m_oAlternativeNames.Remove(ContentType.ToLower());
					return;
				}

				// A node may have only one father; re-adding an attachment to this same container
				// passes the check.
				if(value.Father != null && value.Father != this) 
					throw new InvalidOperationException("The attachment is tied to another node.");

				// The alternative being replaced is released before the new one takes its key.
				if(this[ContentType] != null) 
					this[ContentType].Father = null;
				
				m_oAlternativeNames[ContentType.ToLower()] = ContentType;
				m_oAlternatives[ContentType.ToLower()] = value;
				value.Father = this;
			}
			get
			{
				return m_oAlternatives[ContentType.ToLower()] as Attachment;			
			}
		}

		/// <summary>
		/// Returns a fresh copy of the names, so DisconnectSon, DestroySubtree and SetSons can loop
		/// over it while the indexer changes the tables.
		/// </summary>
		public StringCollection ContentTypes
		{
			get
			{
				StringCollection result = new StringCollection();
				foreach(String type in m_oAlternativeNames.Values)
					result.Add(type);
				return result;
			}
		}
		#endregion
		#region [ Overrides ]
		public override AttachmentsTreeNodeCollection GetSons()
		{
			AttachmentsTreeNodeCollection Result = new AttachmentsTreeNodeCollection();
			foreach(Attachment node in m_oAlternatives.Values)
				Result.Add(node);
			return Result;
		}

		/// <summary>
		/// Removes every key whose alternative is Son and returns true if at least one matched; a
		/// null Son returns false.
		/// </summary>
		public override bool DisconnectSon(AttachmentsTreeNode Son)
		{
			if(Son == null) return false;

			bool result = false;
			foreach(string type in ContentTypes)
			{
				if(Son.Equals(this[type]))
				{
					this[type].Father = null;
					this[type] = null;
					result = true;
				}
			}

			return result;
		}

		/// <summary>
		/// Each alternative first destroys its own subtree, then is removed and released through
		/// the indexer.
		/// </summary>
		public override void DestroySubtree()
		{
			foreach(string type in ContentTypes)
			{
				this[type].DestroySubtree();
				this[type] = null;
			}
		}

		/// <summary>
		/// Matches only multipart/alternative, so content-type searches find this container by its
		/// own type, not by its children's types.
		/// </summary>
		protected override bool HasContentType(String ContentType)
		{
			if(ContentType == null) return false;

			return ContentType.ToLower().Equals("multipart/alternative");
		}

		/// <summary>
		/// All nodes are checked before any existing alternative is dropped, so a rejected argument
		/// leaves the container unchanged.
		/// </summary>
		public override void SetSons(params AttachmentsTreeNode[] Sons)
		{
			if(Sons != null) foreach(AttachmentsTreeNode Node in Sons)
				if(!Node.GetType().Equals(typeof(Attachment)) && !Node.GetType().IsSubclassOf(typeof(Attachment)))
					throw new ArgumentException("All attaching sons to a node typed as AlternativeAttachmentsContainermust be instances of the Attachment or it's descendants ");

			foreach(string type in ContentTypes)
			{
				this[type].Father = null;
				this[type] = null;
			}

			if(Sons != null) foreach(AttachmentsTreeNode Node in Sons)
			{
				Attachment Alternative = (Attachment)Node;
				this[Alternative.ContentType] = Alternative;
			}
		}
		#endregion

		/// <summary>
		/// Each alternative is cloned deeply, and the names table is copied. The clones are stored
		/// directly in the table rather than through the indexer, so the indexer's Father
		/// bookkeeping is not applied to them.
		/// </summary>
		public override AttachmentsTreeNode Clone()
		{
			AlternativeAttachmentsContainer Copy = new AlternativeAttachmentsContainer();

			if(m_oAlternativeNames != null)
				Copy.m_oAlternativeNames = m_oAlternativeNames.Clone() as System.Collections.Hashtable;
			
			if(m_oAlternatives != null)
			{
				Copy.m_oAlternatives = new Hashtable();
				foreach(object key in m_oAlternatives.Keys)
					Copy.m_oAlternatives[key] = (m_oAlternatives[key] as AttachmentsTreeNode).Clone();
			}

			return Copy;
		}
	}
}

/*
 * Models a multipart node whose children are other tree nodes, read from and written to raw MIME
 * bytes. Parsing reads the part header, takes the boundary parameter from Content-Type, cuts the
 * body at each boundary line and hands every slice to AttachmentsTreeNode.Distribute, which
 * returns the child node. Building writes a Content-Type header with a newly generated boundary,
 * then each child's own source between delimiter lines. Every attached child has its Father set to
 * this container, and a child whose Father is another node is refused, so a node lives under at
 * most one parent.
 */
using System;
using System.Text;

using Belririo;
using Belririo.Collections;

namespace Belririo.SecureMail.Tree
{
	public class AttachmentsTreeNodesContainer : AttachmentsTreeNode
	{
		AttachmentsTreeNodeCollection m_oSubnodes = new AttachmentsTreeNodeCollection();
		string m_strContentType = "multipart/mixed";

		public AttachmentsTreeNodesContainer() : base() { }
		public AttachmentsTreeNodesContainer(AttachmentsTreeNodeCollection Sons) 
			: this() 
		{ 
			AddSubnodes(Sons);
		}
		public AttachmentsTreeNodesContainer(params AttachmentsTreeNode[] Sons)
		{
			AddSubnodes(Sons);
		}
		public AttachmentsTreeNodesContainer(ParseStruct ParsingParameters, MailPart Source)
		{
			int EndOfPartHeader = 0;
			MailHeaderFieldCollection Fields = MailHeaderFieldCollection.ParseHeader(Source, ref EndOfPartHeader);
			ContentTypeMailHeaderField ContentType = new ContentTypeMailHeaderField(Fields.Find("Content-Type"));

			this.ContentType = ContentType.MailPartContentType;

			// Both markers start with CRLF, so the boundary text is only matched at the start of a
			// line; the closing one ends in "--" without CRLF, so it is found even at the very end
			// of the part.
			byte [] Begin = Encoding.ASCII.GetBytes("\r\n--" + ContentType["boundary"] + "\r\n");
            byte [] End = Encoding.ASCII.GetBytes("\r\n--" + ContentType["boundary"] + "--");

			// Without a closing delimiter the last child runs to the end of the part.
			int BodyEnd = Source.IndexOf(End, EndOfPartHeader);
			if (BodyEnd == -1) BodyEnd = Source.Length;

			// The CRLF that ends the header also opens a first boundary written with no preamble.
			int FirstBegin = Source.IndexOf(Begin, EndOfPartHeader - 2);

			// With no opening boundary the container is left with no children rather than failing.
			if (FirstBegin < 0) return;

			int S = FirstBegin + Begin.Length;

			int E;
			while (true)
			{
				E = Source.IndexOf(Begin, S);
				// A boundary at or past the closing delimiter does not count, so the final child
				// ends where the closing delimiter begins.
				if (E > -1 && BodyEnd > E)
				{
					// Subpart ends are inclusive, so E-1 stops just before the CRLF that starts
					// the next boundary. For boundary "b", Begin is 7 bytes; with FirstBegin 10, S
					// is 17, and a next Begin at 40 yields a child at bytes 17 to 39.
					AddSubnodes(AttachmentsTreeNode.Distribute(ParsingParameters, Source.Subpart(S, E-1)));
					S = E + Begin.Length;
				}
				else
				{
					AddSubnodes(AttachmentsTreeNode.Distribute(ParsingParameters, Source.Subpart(S, BodyEnd-1)));
					break;
				}
			}
		}
        /// <summary>
        /// A fresh boundary is made on each call; each child is preceded by the opening delimiter
        /// and the whole ends with the closing delimiter plus CRLF, the same markers the parsing
        /// constructor looks for.
        /// </summary>
        public override ByteArrayCollection BuildSource(BuildStruct BuildingParameters)
        {
            ContentTypeMailHeaderField Field = new ContentTypeMailHeaderField(m_strContentType);
            Field["boundary"] = GenerateBoundary(this);

			byte[] Begin = Encoding.ASCII.GetBytes("\r\n--" + Field["boundary"] + "\r\n");
			byte[] End = Encoding.ASCII.GetBytes("\r\n--" + Field["boundary"] + "--\r\n");

			ByteArrayCollection All = new ByteArrayCollection();

            All.Add(Field.Build());
            All.Add(new byte[] {(byte) '\r', (byte) '\n'});

			foreach (AttachmentsTreeNode Curr in m_oSubnodes)
			{
				All.Add(Begin);
				All.Add(Curr.BuildSource(BuildingParameters));
			}
			
			All.Add(End);

			return All;
		}


		/// <summary>
		/// Every son is checked before any is attached, so one son owned elsewhere makes the call
		/// throw with nothing added. Sons already under this container are skipped, which also
		/// drops a node repeated within the same call. A null array is ignored.
		/// </summary>
		public void AddSubnodes(params AttachmentsTreeNode [] Sons)
		{
			if (Sons == null) return;

			foreach (AttachmentsTreeNode Curr in Sons)
				if ((Curr.Father != null) && (Curr.Father != this))
					throw new InvalidOperationException("The attachment is tied to another node.");

			foreach (AttachmentsTreeNode Curr in Sons)
				if (Curr.Father != this)
				{
					Curr.Father = this;
					m_oSubnodes.Add(Curr);
				}
		}
		public void AddSubnodes(AttachmentsTreeNodeCollection Sons)
		{
			foreach (AttachmentsTreeNode Curr in Sons)
				if ((Curr.Father != null) && (Curr.Father != this))
					throw new InvalidOperationException("The attachment is tied to another node.");

			foreach (AttachmentsTreeNode Curr in Sons)
				if (Curr.Father != this)
				{
					Curr.Father = this;
					m_oSubnodes.Add(Curr);
				}
		}

		/// <summary>
		/// Father is cleared so the removed node can be attached elsewhere; later children shift
		/// down one index.
		/// </summary>
		public void DisconnectAt(int Index) { m_oSubnodes[Index].Father = null; m_oSubnodes.RemoveAt(Index); }
		public int CountNodes() { return m_oSubnodes.Count; }

		public AttachmentsTreeNode this[int Index]
		{
			get { return m_oSubnodes[Index]; }
			set
			{
				// Assigning null removes the slot, so the following indexes move down instead of
				// holding a null.
				if (value == null) { DisconnectAt(Index); return; }
				// A node already under this container, at this or any other index, leaves the list
				// unchanged; otherwise the replaced child is detached before the new one takes its
				// place.
				if (value.Father != this)
				{
					if (value.Father != null) 
						throw new InvalidOperationException("The attachment is tied to another node.");
					if (m_oSubnodes[Index] != null)
						m_oSubnodes[Index].Father = null;
					value.Father = this;
					m_oSubnodes[Index] = value;
				}
			}
		}

		public string ContentType
		{
			get { return m_strContentType; }
			set 
			{
				// The check is case-insensitive; "text/plain" or an empty string becomes
				// "multipart/mixed", while "Multipart/Alternative" is kept as given.
				if (Tools.IsEmpty(value) || !(value.ToLower().StartsWith("multipart/")))
					value = "multipart/mixed";
				m_strContentType = value;
			}
		}


		/// <summary>
		/// A new collection is returned, so changing it does not change this container's children.
		/// </summary>
		public override AttachmentsTreeNodeCollection GetSons()
		{
			AttachmentsTreeNodeCollection ret = new AttachmentsTreeNodeCollection();

			foreach (AttachmentsTreeNode node in m_oSubnodes)
				ret.Add(node);

			return ret;
		}

		public override bool DisconnectSon(AttachmentsTreeNode Son)
		{
			if (Son == null) return false;

			bool ret = false;

			for (int i = 0; i < CountNodes(); i++)
				if (Son.Equals(this[i]))
				{
					DisconnectAt(i); ret = true;
				}

			return ret;
		}

		public override void DestroySubtree()
		{
			// Walks from the last child down so removals do not shift indexes still to be visited;
			// each child destroys its own subtree before it is detached.
			for (int i = CountNodes() - 1; i >= 0; i--)
			{
				this[i].DestroySubtree();
				DisconnectAt(i);
			}
		}

		protected override bool HasContentType(string ContentType)
		{
			if (ContentType == null) return false;
			return this.ContentType.ToLower().Equals(ContentType.ToLower()); 
		}

        public override void SetSons(params AttachmentsTreeNode[] Sons)
        {
			for (int i = CountNodes() - 1; i >= 0; i--)
				DisconnectAt(i);

			if (Sons != null) AddSubnodes(Sons);
        }

		/// <summary>
		/// Children are cloned recursively; each clone has no Father yet, which lets AddSubnodes
		/// accept it.
		/// </summary>
		public override AttachmentsTreeNode Clone()
		{
			AttachmentsTreeNodesContainer ret = new AttachmentsTreeNodesContainer();

			if (this.m_oSubnodes != null)
				foreach (AttachmentsTreeNode node in this.m_oSubnodes)
					ret.AddSubnodes(node.Clone());

			ret.ContentType = this.ContentType;
			return ret;
		}
	}
}

/*
 * An ArrayList of Attachment objects with typed Add and indexer. The object Add casts its
 * argument, so a non-Attachment throws, and it returns 1 instead of the new index.
 */
namespace Belririo.SecureMail.Tree
{
	using System;
	using System.Collections;

	public class AttachmentCollection : ArrayList
	{
		public AttachmentCollection(params Attachment[] Attachments)
		{
			foreach(Attachment attachment in Attachments) Add(attachment);
		}

		public void Add(AttachmentCollection Attachments)
		{
			foreach(Attachment attachment in Attachments) Add(attachment);
		}

		public new void Add(Attachment AttachmentToAdd)
		{
			base.Add(AttachmentToAdd);
		}

		new public int Add(object Node)
		{
			Add((Attachment)Node);
			return 1;
		}

		public new Attachment this[int Index]
		{
			set { base[Index] = value; }
			get { return base[Index] as Attachment; }
		}
	}
}

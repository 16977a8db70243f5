/*
 * An ArrayList of tree nodes whose typed Add silently skips null. This lets the recursive queries
 * pass child results straight in. The object Add casts, so a non-node throws, and it returns 1
 * rather than the index.
 */
namespace Belririo.SecureMail.Tree
{
	using System;
	using System.Collections;

	public class AttachmentsTreeNodeCollection : ArrayList
	{
		public AttachmentsTreeNodeCollection() : base()
		{
		}

		public AttachmentsTreeNodeCollection(params AttachmentsTreeNode[] TreeNodes)
		{
			foreach(AttachmentsTreeNode TreeNode in TreeNodes) Add(TreeNode);
		}

		public void Add(AttachmentsTreeNodeCollection Nodes)
		{
			foreach(AttachmentsTreeNode node in Nodes) Add(node);
		}

		public new void Add(AttachmentsTreeNode Node)
		{
			if(Node == null) return;
			base.Add(Node);
		}

		new public int Add(object Node)
		{
			Add((AttachmentsTreeNode)Node);
			return 1;
		}

		public new AttachmentsTreeNode this[int Index]
		{
			set { base[Index] = value; }
			get { return base[Index] as AttachmentsTreeNode; }
		}
	}
}

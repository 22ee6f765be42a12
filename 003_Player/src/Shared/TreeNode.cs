/*
 * Builds a tree in which each node links to its first child and to previous and next siblings. A
 * node's children form a doubly linked list that Children walks from FirstChild. Add methods
 * prepend, Insert methods place after a given sibling, and RemoveSubtree unlinks a node from its
 * siblings.
 */
using System.Collections.Generic;

namespace WelteRio.Shared
{
	public class TreeNode<T>
	{
		public T Data { get; set; }

		public TreeNode<T> FirstChild { get; set; }

		public TreeNode<T> Next { get; set; }

		public TreeNode<T> Prev { get; set; }

		public TreeNode<T> Parent { get; set; }

		public TreeNode<T> AddChild( T data )
		{
			var node = new TreeNode<T> { Next = FirstChild, Parent = this, Data = data };
			// New children go to the front: AddChild(a) then AddChild(b) makes Children yield b,
			// a.
			return AddSubtree( node );
		}

		public TreeNode<T> InsertChild( T data, TreeNode<T> prevNode )
		{
			// prevNode must be non-null and a child of this node; the links set here are
			// reassigned by InsertSubtree.
			var node = new TreeNode<T> { Next = prevNode.Next, Prev = prevNode, Parent = this, Data = data };
			return InsertSubtree( node, prevNode );
		}

		public TreeNode<T> AddSubtree( TreeNode<T> node )
		{
			// Only the subtree's own links and its new neighbours are rewritten.
			node.Next = FirstChild;
			node.Prev = null;
			node.Parent = this;
			FirstChild = node;
			if( node.Next != null )
			{
				node.Next.Prev = node;
			}
			return node;
		}

		public TreeNode<T> InsertSubtree( TreeNode<T> subtree, TreeNode<T> prevNode )
		{
			subtree.Next = prevNode.Next;
			subtree.Prev = prevNode;
			subtree.Parent = this;
			prevNode.Next = subtree;
			if( subtree.Next != null )
			{
				subtree.Next.Prev = subtree;
			}
			return subtree;
		}

		public void RemoveSubtree()
		{
			if( Prev != null )
			{
				Prev.Next = Next;
			}
			else
			{
				// A node without a previous sibling is its parent's first child, so Parent must be
				// set here.
				Parent.FirstChild = Next;
			}
			// The removed node keeps its own Parent, Prev and Next values.
			if( Next != null )
			{
				Next.Prev = Prev;
			}
		}

		public IEnumerable<TreeNode<T>> Children
		{
			get
			{
				for( var child = FirstChild; child != null; child = child.Next )
				{
					yield return child;
				}
			}
		}
	}
}

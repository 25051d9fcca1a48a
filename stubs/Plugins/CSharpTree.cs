// Stand-in for CSharpTree's TreeNode<T>: a node with a value, its parent and an ordered list of children; enumerating
// a node gives its children.
using System.Collections;
using System.Collections.Generic;

namespace CSharpTree
{
	public class TreeNode<T> : IEnumerable<TreeNode<T>>
	{
		public T value;
		public TreeNode<T> parent;
		public List<TreeNode<T>> children = new List<TreeNode<T>>();

		public TreeNode(T value) { this.value = value; }

		public TreeNode<T> Add(TreeNode<T> child)
		{
			child.parent = this;
			children.Add(child);
			return child;
		}

		// Replaces the child at index (appends when index is the count).
		public void SetChildAt(TreeNode<T> child, int index)
		{
			child.parent = this;
			if (index < children.Count) children[index] = child;
			else children.Add(child);
		}

		public void SetChildren(params TreeNode<T>[] nodes)
		{
			children = new List<TreeNode<T>>();
			foreach (TreeNode<T> n in nodes) Add(n);
		}

		public void ClearChildren() { children = new List<TreeNode<T>>(); }

		public IEnumerator<TreeNode<T>> GetEnumerator() { return children.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}
}

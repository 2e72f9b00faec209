// Stand-in for Bentley.DesignLinks.Adapter: link trees held in memory, the links the add-in meets
// (files, models, regions, virtual folders, link sets), the tree transformer with its templates, and
// the Design Links picker. File and model links read their bookmark trees from the session's design files.
using System;
using System.Collections.Generic;
using System.IO;

using Bentley.Internal.MicroStation;
using Bentley.MicroStation;

namespace Bentley.DesignLinks.Adapter
{
	public enum LinkTreeKey { Project, Bookmarks, NamedViewLoad }

	public enum DesignLinksPickType { SingleNode }

	public enum DesignLinksPickTree { PrimaryTree }

	public enum DesignLinksShowNodeType { AllNodes }

	public delegate void OnSelectTreeNode(ILinkTreeNode treeNode);

	public abstract class LinkTreeNode : ILinkTreeNode
	{
		private string m_name;
		private readonly ILinkHandler m_handler;
		internal LinkTree m_tree;
		internal LinkTreeBranch m_parent;

		protected LinkTreeNode(LinkTree tree, ILinkHandler handler, string name)
		{
			m_tree = tree;
			m_handler = handler;
			m_name = name;
		}

		public string GetName() { return m_name; }
		public void SetName(string name) { m_name = name; }
		public ILinkHandler GetHandler() { return m_handler; }
		public ILinkTree GetTree() { return null != m_parent ? m_parent.GetTree() : m_tree; }

		public string GetPathName()
		{
			return null != m_parent ? m_parent.GetPathName() + "/" + m_name : m_name;
		}
	}

	public class LinkTreeLeaf : LinkTreeNode, ILinkTreeLeaf
	{
		private readonly Link m_link;

		internal LinkTreeLeaf(LinkTree tree, Link link, ILinkHandler handler) : base(tree, handler, link.Name)
		{
			m_link = link;
			link.m_treeNode = this;
		}

		public ILink GetLink() { return m_link; }
	}

	public class LinkTreeBranch : LinkTreeNode, ILinkTreeBranch
	{
		internal readonly ILink m_linkSet;
		private readonly List<ILinkTreeNode> m_children = new List<ILinkTreeNode>();

		internal LinkTreeBranch(LinkTree tree, ILink linkSet, ILinkHandler handler) : base(tree, handler, null)
		{
			m_linkSet = linkSet;
		}

		public int GetChildCount() { return m_children.Count; }
		public ILinkTreeNode GetChild(int index) { return m_children[index]; }

		/// <summary>Adds the child at the end; a child of another branch stays listed there too.</summary>
		public void AddChild(ILinkTreeNode child, int flags)
		{
			m_children.Add(child);
			((LinkTreeNode)child).m_parent = this;
		}
	}

	public class LinkTree : ILinkTree
	{
		private readonly string m_name;
		private ILinkTreeBranch m_root;
		internal ILinkTreeNode m_bookmarkProviderNode;

		public LinkTree(LinkTreeKey key, string name, string fileName) { m_name = name; }

		public string GetName() { return m_name; }
		public ILinkTreeBranch GetRoot() { return m_root; }
		public ILinkTreeNode GetBookmarkProviderNode() { return m_bookmarkProviderNode; }

		/// <summary>Makes the branch the root; a root with no name of its own shows the tree's name.</summary>
		public void SetRoot(ILinkTreeBranch root)
		{
			m_root = root;
			if (null == root.GetName())
				root.SetName(m_name);
		}

		public ILinkTreeBranch CreateBranch(ILink linkSet, ILinkHandler handler, ILinkTreeBranch parent)
		{
			return Attach(new LinkTreeBranch(this, linkSet, handler), parent);
		}

		public ILinkTreeLeaf CreateLeaf(ILink link, ILinkHandler handler, ILinkTreeBranch parent)
		{
			return Attach(new LinkTreeLeaf(this, (Link)link, handler), parent);
		}

		private static T Attach<T>(T node, ILinkTreeBranch parent) where T : ILinkTreeNode
		{
			if (null != parent)
				parent.AddChild(node, 0);
			return node;
		}

		public ILinkTreeNode FindNode(string pathName, bool ignoreCase)
		{
			return null == m_root ? null : Find(m_root, pathName, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
		}

		private static ILinkTreeNode Find(ILinkTreeNode node, string pathName, StringComparison comparison)
		{
			if (string.Equals(node.GetPathName(), pathName, comparison))
				return node;

			ILinkTreeBranch branch = node as ILinkTreeBranch;
			for (int i = 0; null != branch && i < branch.GetChildCount(); ++i)
			{
				ILinkTreeNode found = Find(branch.GetChild(i), pathName, comparison);
				if (null != found)
					return found;
			}
			return null;
		}
	}

	/*----------------------------------------------------------------------+
	| Links
	+----------------------------------------------------------------------*/
	public abstract class Link : ILink
	{
		internal ILinkTreeNode m_treeNode;

		protected Link(string name) { Name = name; }

		/// <summary>The name a leaf holding the link shows until it is given another.</summary>
		public string Name { get; private set; }

		public ILinkTreeNode GetTreeNode() { return m_treeNode; }
		public virtual bool IsTargetValid() { return true; }
	}

	/// <summary>A link to a document: its target is valid while the session has the design file open.</summary>
	public abstract class DocumentLink : Link, IMonikerDescriptor
	{
		private readonly string m_path;

		protected DocumentLink(string path, string name) : base(name) { m_path = path; }

		public string GetPath() { return m_path; }
		public override bool IsTargetValid() { return null != Session.FindFile(m_path); }

		/// <summary>Bookmark providers' trees: one leaf a link, under a root named after this link.</summary>
		protected ILinkTree CreateBookmarkTree(IEnumerable<Link> links)
		{
			LinkTree tree = new LinkTree(LinkTreeKey.Bookmarks, Name, m_path);
			tree.m_bookmarkProviderNode = GetTreeNode();
			tree.SetRoot(tree.CreateBranch(null, GetTreeNode().GetHandler(), null));
			foreach (Link link in links)
				tree.CreateLeaf(link, GetTreeNode().GetHandler(), tree.GetRoot());
			return tree;
		}
	}

	public class FileLink : DocumentLink, IFileLink, IFileDescriptor, IBookmarkProvider
	{
		public FileLink(string path) : base(path, Path.GetFileName(path)) { }

		public MSDocumentMoniker CreateMonikerObject() { return new MSDocumentMoniker(GetPath()); }
		public bool IsBookmarkTreeVisibleFolder() { return true; }
		public string GetBookmarkTreeIdentifier() { return GetPath(); }

		/// <summary>The file's models, or null when the session does not have the file open.</summary>
		public ILinkTree LoadBookmarkTree()
		{
			DesignFile file = Session.FindFile(GetPath());
			if (null == file)
				return null;
			return CreateBookmarkTree(file.Models.ConvertAll<Link>(model => new ModelLink(GetPath(), model.Name)));
		}
	}

	public class ModelLink : DocumentLink, IModelLink, IModelDescriptor, IBookmarkProvider
	{
		private readonly string m_modelName;

		public ModelLink(string path, string modelName) : base(path, modelName) { m_modelName = modelName; }

		public string GetModelName() { return m_modelName; }
		public bool IsBookmarkTreeVisibleFolder() { return false; }
		public string GetBookmarkTreeIdentifier() { return GetPath() + "#" + m_modelName; }

		/// <summary>Region links to the model's saved views, or null when the model is not open.</summary>
		public ILinkTree LoadBookmarkTree()
		{
			DesignFile file = Session.FindFile(GetPath());
			DesignModel model = null == file ? null : file.Models.Find(m => m.Name == m_modelName);
			if (null == model)
				return null;
			return CreateBookmarkTree(model.SavedViews.ConvertAll<Link>(view => new RegionLink(GetPath(), m_modelName, RegionType.NamedView, view)));
		}
	}

	public class RegionLink : DocumentLink, IRegionLink, IModelDescriptor, IRegionDescriptor
	{
		private readonly string m_modelName;
		private readonly RegionType m_targetType;
		private readonly string m_targetName;

		public RegionLink(string path, string modelName, RegionType targetType, string targetName) : base(path, targetName)
		{
			m_modelName = modelName;
			m_targetType = targetType;
			m_targetName = targetName;
		}

		public string GetModelName() { return m_modelName; }
		public RegionType GetTargetType() { return m_targetType; }
		public string GetTargetName() { return m_targetName; }
	}

	/// <summary>A virtual folder: a bookmark tree of its own, shared by every folder with the same id.</summary>
	public class VirtualFolderLink : Link, IBookmarkProvider
	{
		private readonly string m_id;
		private readonly LinkTree m_bookmarkTree;

		public VirtualFolderLink(string name, string id, LinkTree bookmarkTree) : base(name)
		{
			m_id = id;
			m_bookmarkTree = bookmarkTree;
		}

		public bool IsBookmarkTreeVisibleFolder() { return true; }
		public string GetBookmarkTreeIdentifier() { return m_id; }

		public ILinkTree LoadBookmarkTree()
		{
			m_bookmarkTree.m_bookmarkProviderNode = GetTreeNode();
			return m_bookmarkTree;
		}
	}

	public class LinkSet : Link, IBranchLinkSet
	{
		private readonly ILinkHandler m_handler;

		public LinkSet(string linkSetType, ILinkHandler handler) : base(linkSetType) { m_handler = handler; }

		public ILink GetLinkSet() { return this; }
		public ILinkHandler GetHandler() { return m_handler; }
	}

	/*----------------------------------------------------------------------+
	| Transformer and templates
	+----------------------------------------------------------------------*/
	public interface ILinkTreeNodeMatch { bool Match(ILinkTreeNode node); }

	public interface ILinkTreeTemplate
	{
		IEnumerator<ILinkTreeNode> Apply(ILinkTreeNode node, LinkTreeTransformer transformer, ILinkTreeBranch parentProxy, ILinkTree treeProxy);
	}

	/// <summary>
	/// Walks a tree and gives each node to the first template whose match takes it; the branches
	/// that no template takes are walked into.
	/// </summary>
	public class LinkTreeTransformer
	{
		private readonly List<KeyValuePair<ILinkTreeNodeMatch, ILinkTreeTemplate>> m_templates = new List<KeyValuePair<ILinkTreeNodeMatch, ILinkTreeTemplate>>();

		public void AddTemplate(ILinkTreeNodeMatch match, ILinkTreeTemplate template)
		{
			m_templates.Add(new KeyValuePair<ILinkTreeNodeMatch, ILinkTreeTemplate>(match, template));
		}

		/// <summary>Builds a new tree from the nodes that the templates return.</summary>
		public ILinkTree Apply(ILinkTree tree)
		{
			LinkTree treeProxy = new LinkTree(LinkTreeKey.Project, tree.GetName(), null);
			ApplyAll(tree.GetRoot(), null, treeProxy);
			return treeProxy;
		}

		public void ApplyAll(ILinkTree tree) { ApplyAll(tree.GetRoot(), null, null); }

		/// <summary>Visits the node and what is under it; what the templates return goes under
		/// parentProxy, or becomes the root of treeProxy.</summary>
		public void ApplyAll(ILinkTreeNode node, ILinkTreeBranch parentProxy, ILinkTree treeProxy)
		{
			if (null == node)
				return;

			foreach (KeyValuePair<ILinkTreeNodeMatch, ILinkTreeTemplate> entry in m_templates)
			{
				if (!entry.Key.Match(node))
					continue;

				IEnumerator<ILinkTreeNode> proxies = entry.Value.Apply(node, this, parentProxy, treeProxy);
				while (null != proxies && proxies.MoveNext())
				{
					if (null != parentProxy)
						parentProxy.AddChild(proxies.Current, 0);
					else if (null != treeProxy)
						((LinkTree)treeProxy).SetRoot((ILinkTreeBranch)proxies.Current);
				}
				return;
			}

			ILinkTreeBranch branch = node as ILinkTreeBranch;
			for (int i = 0; null != branch && i < branch.GetChildCount(); ++i)
				ApplyAll(branch.GetChild(i), parentProxy, treeProxy);
		}
	}

	/// <summary>Takes the leaves whose link is of the type.</summary>
	public class LinkTypeSelector : ILinkTreeNodeMatch
	{
		private readonly Type m_linkType;

		public LinkTypeSelector(Type linkType) { m_linkType = linkType; }

		public bool Match(ILinkTreeNode node)
		{
			ILinkTreeLeaf leaf = node as ILinkTreeLeaf;
			return null != leaf && m_linkType.IsInstanceOfType(leaf.GetLink());
		}
	}

	/// <summary>Takes folders (branches) and, when asked to, virtual folders.</summary>
	public class FolderLinkMatch : ILinkTreeNodeMatch
	{
		private readonly bool m_virtualFolders;

		public FolderLinkMatch(bool virtualFolders) { m_virtualFolders = virtualFolders; }

		public bool Match(ILinkTreeNode node)
		{
			ILinkTreeLeaf leaf = node as ILinkTreeLeaf;
			return null == leaf || (m_virtualFolders && leaf.GetLink() is VirtualFolderLink);
		}
	}

	/// <summary>Copies folders, with what they hold that is kept, and virtual folders into the new tree.</summary>
	public class FolderLinkFilterTemplate : ILinkTreeTemplate
	{
		private readonly bool m_virtualFolders;

		public FolderLinkFilterTemplate(bool virtualFolders) { m_virtualFolders = virtualFolders; }

		public IEnumerator<ILinkTreeNode> Apply(ILinkTreeNode node, LinkTreeTransformer transformer, ILinkTreeBranch parentProxy, ILinkTree treeProxy)
		{
			LinkTree tree = (LinkTree)treeProxy;
			ILinkTreeNode copy;
			ILinkTreeLeaf leaf = node as ILinkTreeLeaf;
			if (null != leaf)
			{
				if (!m_virtualFolders)
					return null;
				copy = tree.CreateLeaf(leaf.GetLink(), node.GetHandler(), null);
			}
			else
			{
				ILinkTreeBranch branch = (ILinkTreeBranch)node;
				ILinkTreeBranch branchCopy = tree.CreateBranch(((LinkTreeBranch)branch).m_linkSet, node.GetHandler(), null);
				for (int i = 0; i < branch.GetChildCount(); ++i)
					transformer.ApplyAll(branch.GetChild(i), branchCopy, treeProxy);
				copy = branchCopy;
			}
			copy.SetName(node.GetName());
			return new List<ILinkTreeNode> { copy }.GetEnumerator();
		}
	}

	/// <summary>Hands the link of each leaf it is given to Collect.</summary>
	public abstract class LinkCollectorTemplate : ILinkTreeTemplate
	{
		public abstract IEnumerator<ILinkTreeNode> Collect(ILink link, LinkTreeTransformer transformer, ILinkTreeBranch proxyParent, ILinkTree treeProxy);

		public IEnumerator<ILinkTreeNode> Apply(ILinkTreeNode node, LinkTreeTransformer transformer, ILinkTreeBranch parentProxy, ILinkTree treeProxy)
		{
			return Collect(((ILinkTreeLeaf)node).GetLink(), transformer, parentProxy, treeProxy);
		}
	}

	/*----------------------------------------------------------------------+
	| Picker
	+----------------------------------------------------------------------*/
	/// <summary>
	/// The Design Links picker. The project index popup it opens is the one on screen
	/// (ProjectIndexPopup) until it is closed; PickNode is the user choosing a node in it.
	/// </summary>
	public class DesignLinksPicker
	{
		private readonly ILinkTree m_tree;

		public DesignLinksPicker(ILinkTree tree) { m_tree = tree; }

		public event OnSelectTreeNode TreeNodeSelected;

		public static DesignLinksPicker ProjectIndexPopup { get; private set; }

		public ILinkTree Tree { get { return m_tree; } }

		public int OpenProjectIndexPopup(int parentWindow, DesignLinksPickType pickType, DesignLinksPickTree pickTree, DesignLinksShowNodeType showNodeType, bool multiSelect)
		{
			if (null == m_tree || null == m_tree.GetRoot())
				return 1;
			ProjectIndexPopup = this;
			return 0;
		}

		public void CloseProjectIndexPopup()
		{
			if (this == ProjectIndexPopup)
				ProjectIndexPopup = null;
		}

		public void CloseBookmarksPopup()
		{
			// This picker opens no bookmarks popup: there is nothing on screen to take down.
		}

		/// <summary>The user picks the node at the path in the open popup.</summary>
		public void PickNode(string pathName)
		{
			ILinkTreeNode node = m_tree.FindNode(pathName, false);
			if (this == ProjectIndexPopup && null != node && null != TreeNodeSelected)
				TreeNodeSelected(node);
		}
	}
}

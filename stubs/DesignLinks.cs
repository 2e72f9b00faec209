// Stand-in for Bentley.DesignLinks, MicroStation's design links and project index: the link
// manager that holds the active project's link tree, and the interfaces the add-in reaches links through.
using System;
using System.Collections.Generic;

using Bentley.DesignLinks.Adapter;
using Bentley.Internal.MicroStation;

namespace Bentley.DesignLinks
{
	public enum RegionType { NamedView, Reference }

	public enum ProjectChangeType { ProjectChanged }

	public interface ILinkHandler { }

	public interface ILink
	{
		ILinkTreeNode GetTreeNode();
		bool IsTargetValid();
	}

	public interface IMonikerDescriptor { string GetPath(); }

	public interface IModelDescriptor { string GetModelName(); }

	public interface IRegionDescriptor
	{
		RegionType GetTargetType();
		string GetTargetName();
	}

	public interface IFileDescriptor { MSDocumentMoniker CreateMonikerObject(); }

	public interface IFileLink : ILink { }

	public interface IModelLink : ILink { }

	public interface IRegionLink : ILink { }

	public interface IBookmarkProvider
	{
		bool IsBookmarkTreeVisibleFolder();
		string GetBookmarkTreeIdentifier();
		ILinkTree LoadBookmarkTree();
	}

	public interface IBranchLinkSet
	{
		ILink GetLinkSet();
		ILinkHandler GetHandler();
	}

	public interface ILinkTreeNode
	{
		string GetName();
		void SetName(string name);
		string GetPathName();
		ILinkTree GetTree();
		ILinkHandler GetHandler();
	}

	public interface ILinkTreeLeaf : ILinkTreeNode { ILink GetLink(); }

	public interface ILinkTreeBranch : ILinkTreeNode
	{
		int GetChildCount();
		ILinkTreeNode GetChild(int index);
		void AddChild(ILinkTreeNode child, int flags);
	}

	public interface ILinkTree
	{
		string GetName();
		ILinkTreeBranch GetRoot();
		ILinkTreeNode FindNode(string pathName, bool ignoreCase);
		ILinkTreeNode GetBookmarkProviderNode();
	}

	public interface IProjectChangeEvent { ProjectChangeType GetChangeType(); }

	public interface IProjectChangeHandler { void OnProjectChange(IProjectChangeEvent @event); }

	public interface ILinkManager
	{
		int ReadActiveProjectLinkTree(ref ILinkTree linkTree, bool loadIfNeeded);
		void CopyOutDocument(ILink link);
		IBranchLinkSet CreateLinkSet(string linkSetType);
		IFileLink CreateFileLink(string path);
		void AddProjectChangeHandler(IProjectChangeHandler handler);
	}

	public static class DesignLinks
	{
		private static readonly LinkManager s_manager = new LinkManager();

		public static ILinkManager GetManager() { return s_manager; }
	}

	/// <summary>
	/// The one link manager of the session. Handles every link itself, so it is also their handler.
	/// </summary>
	public class LinkManager : ILinkManager, ILinkHandler, IProjectChangeEvent
	{
		private ILinkTree m_activeProject;
		private readonly List<IProjectChangeHandler> m_handlers = new List<IProjectChangeHandler>();

		/// <summary>The paths of the documents copied out, in order.</summary>
		public readonly List<string> CopiedOut = new List<string>();

		public int ReadActiveProjectLinkTree(ref ILinkTree linkTree, bool loadIfNeeded)
		{
			// The tree is held in memory, so there is nothing to load.
			if (null == m_activeProject)
				return 1;
			linkTree = m_activeProject;
			return 0;
		}

		/// <summary>Makes another project the active one and tells the registered handlers.</summary>
		public void SetActiveProject(ILinkTree project)
		{
			m_activeProject = project;
			foreach (IProjectChangeHandler handler in m_handlers.ToArray())
				handler.OnProjectChange(this);
		}

		public ProjectChangeType GetChangeType() { return ProjectChangeType.ProjectChanged; }

		public void AddProjectChangeHandler(IProjectChangeHandler handler) { m_handlers.Add(handler); }

		public void CopyOutDocument(ILink link)
		{
			string path = ((IMonikerDescriptor)link).GetPath();
			Console.WriteLine("DesignLinks: copying out {0}", path);
			CopiedOut.Add(path);
		}

		public IBranchLinkSet CreateLinkSet(string linkSetType) { return new LinkSet(linkSetType, this); }

		public IFileLink CreateFileLink(string path)
		{
			FileLink link = new FileLink(path);
			LinkTree holder = new LinkTree(LinkTreeKey.Project, path, path);
			holder.SetRoot(holder.CreateBranch(null, this, null));
			holder.CreateLeaf(link, this, holder.GetRoot());
			return link;
		}
	}
}

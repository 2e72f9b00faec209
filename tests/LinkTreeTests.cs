/*
 * Exercises the named view tool manager's link tree handling: building the Saved Views tree,
 * picking nodes in the Design Links picker, collecting the named views under a node into list
 * rows, and reacting to a closed picker or a changed project. Each test sets a fresh project from
 * Program.CreateProject as the link manager's active project and clears CopiedOut, so nothing
 * copied or selected before carries over. The manager is a native struct reached by pointer: its
 * source type is its first field and its picker slot sits at offset 1196.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Bentley.DesignLinks;
using Bentley.DesignLinks.Adapter;
using Xunit;

public unsafe class LinkTreeTests
{
	/// <summary>
	/// Rows read "file | model | view"; these are the saved views of Site.dgn, the session's active
	/// file.
	/// </summary>
	private static readonly string[] ActiveFileViews = { "Site.dgn | Default | North Elevation", "Site.dgn | Default | Overview", "Site.dgn | Roof | Roof Plan" };
	private readonly LinkManager m_linkManager = (LinkManager)DesignLinks.GetManager();
	private readonly LinkTree m_project = Program.CreateProject();
	private readonly NamedViewToolManager* m_manager = Module1.GetNamedViewToolManager();

	public LinkTreeTests()
	{
		// A new project clears what an earlier test selected.
		Program.OpenSession();
		m_linkManager.SetActiveProject(m_project);
		m_linkManager.CopiedOut.Clear();
	}

	/// <summary>
	/// Reinterprets the manager's first bytes as its SourceType.
	/// </summary>
	private NamedViewToolManager.SourceType Source { get { return *(NamedViewToolManager.SourceType*)m_manager; } }

	[Fact]
	public void NamedViewLinkTreeHoldsActiveFileAndBookmarkFolders()
	{
		// The root has exactly two children, one naming the active file and one naming the
		// project.
		ILinkTreeBranch root = new NamedViewLinkTreeCreator().LinkTree.GetRoot();

		Assert.Equal("Saved Views", root.GetName());
		Assert.Equal(2, root.GetChildCount());
		Assert.Equal("Active File (Site.dgn)", root.GetChild(0).GetName());
		ILinkTreeBranch bookmarks = (ILinkTreeBranch)root.GetChild(1);
		Assert.Equal("Project Bookmarks (Harbour Project)", bookmarks.GetName());
		Assert.Equal("Saved Views/Project Bookmarks (Harbour Project)/Drawings/Shared Views", ((ILinkTreeBranch)bookmarks.GetChild(0)).GetChild(0).GetPathName());
	}

	[Fact]
	public void PickingTheActiveFileListsItsSavedViews()
	{
		Module1.ShowDesignLinksPicker(m_manager);
		// Picking the active file node switches the source to LINK_TREE and lists that file's
		// views.
		DesignLinksPicker.ProjectIndexPopup.PickNode("Saved Views/Active File (Site.dgn)");

		Assert.Equal(NamedViewToolManager.SourceType.LINK_TREE, Source);
		Assert.Equal(ActiveFileViews, Program.ListRows(m_manager));
	}

	/// <summary>A model link that provides no bookmarks.</summary>
	private class PlainModelLink : Link, IModelLink
	{
		/// <summary>
		/// A model link with no bookmarks, placed under Drawings to check that it adds no rows.
		/// </summary>
		public PlainModelLink() : base("Plain") { }
	}

	[Fact]
	public void SelectingAFolderCollectsItsNamedViewsOnce()
	{
		m_project.CreateLeaf(new PlainModelLink(), m_linkManager, (ILinkTreeBranch)m_project.FindNode("Harbour Project/Drawings", false));
		Program.SelectLinkNodeByPath(m_manager, "Harbour Project/Drawings");

		// Each view under Drawings appears once, and only Archive.dgn is recorded as copied out.
		Assert.Equal(new[] { "Archive.dgn | Default | Key Plan", "Details.dgn | Sections | Section A", "Details.dgn | Sections | Section B",
			"Plans.dgn | First Floor | Offices", "Plans.dgn | Ground Floor | Entrance", "Plans.dgn | Ground Floor | Lobby",
			"Site.dgn | Default | North Elevation", "Site.dgn | Default | Overview" }, Program.ListRows(m_manager));
		Assert.Equal(new[] { "Archive.dgn" }, m_linkManager.CopiedOut);
	}

	[Fact]
	public void AVirtualFolderIdIsVisitedOnce()
	{
		// A second bookmarks tree holding Roof Plan, reached from the project through a virtual
		// folder.
		LinkTree otherViews = new LinkTree(LinkTreeKey.Bookmarks, "Other", null);
		otherViews.SetRoot(otherViews.CreateBranch(null, m_linkManager, null));
		otherViews.CreateLeaf(new RegionLink("Site.dgn", "Roof", RegionType.NamedView, "Roof Plan"), m_linkManager, otherViews.GetRoot());
		m_project.CreateLeaf(new VirtualFolderLink("Copy", "shared", otherViews), m_linkManager, m_project.GetRoot());

		Program.SelectLinkNodeByPath(m_manager, "Harbour Project/Review");
		// Review alone lists only its own two views.
		Assert.Equal(new[] { "Plans.dgn | Ground Floor | Lobby", "Site.dgn | Default | Overview" }, Program.ListRows(m_manager));

		Program.SelectLinkNodeByPath(m_manager, "Harbour Project");
		// Roof Plan must not show up when the whole project is collected.
		Assert.DoesNotContain("Site.dgn | Roof | Roof Plan", Program.ListRows(m_manager));
	}

	[Fact]
	public void OnlyAnotherPathInTheTreeRefreshesTheList()
	{
		Program.SelectLinkNodeByPath(m_manager, "Harbour Project/Review");
		// Selecting the same path again, or a path with no node, keeps this enumerator; only a
		// different existing node builds a new one.
		IEnumerator<IRegionLink> views = Module1.GetRegionList(m_manager);

		Program.SelectLinkNodeByPath(m_manager, "Harbour Project/Review");
		Assert.Same(views, Module1.GetRegionList(m_manager));
		Program.SelectLinkNodeByPath(m_manager, "Harbour Project/Nowhere");
		Assert.Same(views, Module1.GetRegionList(m_manager));
		Program.SelectLinkNodeByPath(m_manager, "Harbour Project/Drawings");
		Assert.NotSame(views, Module1.GetRegionList(m_manager));

		// A cleared selection takes the next node, whatever it was before.
		Module1.SelectLinkNode(m_manager, null);
		Program.SelectLinkNodeByPath(m_manager, "Harbour Project/Review");
		Assert.Equal(new[] { "Plans.dgn | Ground Floor | Lobby", "Site.dgn | Default | Overview" }, Program.ListRows(m_manager));
	}

	[Fact]
	public void NodePathKeyIsOnlyKeptForTheLinkTreeSource()
	{
		ILinkTreeNode node = m_project.FindNode("Harbour Project/Review", false);
		// Before a link tree selection the key is empty; afterwards it is the project name
		// followed by the node path, "Harbour Project" + "Harbour Project/Review".
		Assert.Equal(string.Empty, Module1.GetNodePathKey(m_manager, node));

		Program.SelectLinkNodeByPath(m_manager, "Harbour Project/Review");
		Assert.Equal("Harbour ProjectHarbour Project/Review", Module1.GetNodePathKey(m_manager, node));
	}

	[Fact]
	public void ClosingThePopupsEmptiesThePickerSlot()
	{
		Module1.ShowDesignLinksPicker(m_manager);
		DesignLinksPicker picker = DesignLinksPicker.ProjectIndexPopup;
		Module1.CloseDesignLinksPopups(m_manager);

		Assert.Null(DesignLinksPicker.ProjectIndexPopup);
		// After closing, the picker's GC slot at offset 1196 is empty, and a pick on the closed
		// picker selects no node.
		Assert.Null(Module1.GetPickerSlot((PickerGcSlot*)((byte*)m_manager + 1196)));
		picker.PickNode("Saved Views/Active File (Site.dgn)");
		Assert.False(Module1.HasLinkTreeNode(m_manager));
	}

	[Fact]
	public void AProjectChangeClearsTheSelection()
	{
		Program.SelectLinkNodeByPath(m_manager, "Harbour Project/Review");
		// A new active project clears the node, resets the source to NONE and empties the rows;
		// RefreshSourceType then still finds NONE.
		m_linkManager.SetActiveProject(Program.CreateProject());

		Assert.False(Module1.HasLinkTreeNode(m_manager));
		Assert.Equal(NamedViewToolManager.SourceType.NONE, Source);
		Assert.Empty(Program.ListRows(m_manager));
		Module1.RefreshSourceType(m_manager);
		Assert.Equal(NamedViewToolManager.SourceType.NONE, Source);
	}
}

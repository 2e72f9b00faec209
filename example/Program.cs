// The start: does MicroStation's part for the Named View tool. It opens a session of design files,
// sets the active project's link tree, and then acts as the user, printing what comes back.
using System;

using Bentley.DesignLinks;
using Bentley.DesignLinks.Adapter;
using Bentley.MicroStation;

internal static class Program
{
	internal const string ProjectName = "Harbour Project";

	/// <summary>The design files the host has open; Site.dgn is the active one.</summary>
	internal static void OpenSession()
	{
		Session.CloseAll();
		Session.ActiveFile = Session.OpenFile("Site.dgn").AddModel("Default", "Overview", "North Elevation").AddModel("Roof", "Roof Plan");
		Session.OpenFile("Plans.dgn").AddModel("Ground Floor", "Entrance", "Lobby").AddModel("First Floor", "Offices");
		Session.OpenFile("Details.dgn").AddModel("Sections", "Section A", "Section B");
	}

	/// <summary>
	/// The active project: a folder with a file link, a model link, region links (a named view, a
	/// reference, a named view of a file that is not open) and a virtual folder; a second folder with
	/// a virtual folder of the same id.
	/// </summary>
	internal static LinkTree CreateProject()
	{
		LinkManager manager = (LinkManager)DesignLinks.GetManager();
		LinkTree project = new LinkTree(LinkTreeKey.Project, ProjectName, null);
		project.SetRoot(project.CreateBranch(null, manager, null));

		ILinkTreeBranch drawings = project.CreateBranch(null, manager, project.GetRoot());
		drawings.SetName("Drawings");
		project.CreateLeaf(new FileLink("Plans.dgn"), manager, drawings);
		project.CreateLeaf(new ModelLink("Details.dgn", "Sections"), manager, drawings);
		project.CreateLeaf(new RegionLink("Site.dgn", "Default", RegionType.NamedView, "North Elevation"), manager, drawings);
		project.CreateLeaf(new RegionLink("Plans.dgn", "Ground Floor", RegionType.Reference, "Grid"), manager, drawings);
		project.CreateLeaf(new RegionLink("Archive.dgn", "Default", RegionType.NamedView, "Key Plan"), manager, drawings);

		LinkTree sharedViews = new LinkTree(LinkTreeKey.Bookmarks, "Shared Views", null);
		sharedViews.SetRoot(sharedViews.CreateBranch(null, manager, null));
		sharedViews.CreateLeaf(new RegionLink("Plans.dgn", "Ground Floor", RegionType.NamedView, "Lobby"), manager, sharedViews.GetRoot());
		sharedViews.CreateLeaf(new RegionLink("Site.dgn", "Default", RegionType.NamedView, "Overview"), manager, sharedViews.GetRoot());
		project.CreateLeaf(new VirtualFolderLink("Shared Views", "shared", sharedViews), manager, drawings);

		ILinkTreeBranch review = project.CreateBranch(null, manager, project.GetRoot());
		review.SetName("Review");
		project.CreateLeaf(new VirtualFolderLink("Shared Views", "shared", sharedViews), manager, review);
		return project;
	}

	private static void PrintNode(ILinkTreeNode node, string indent)
	{
		Console.WriteLine(indent + node.GetName());
		ILinkTreeBranch branch = node as ILinkTreeBranch;
		for (int i = 0; null != branch && i < branch.GetChildCount(); ++i)
			PrintNode(branch.GetChild(i), indent + "  ");
	}

	[STAThread]
	private static unsafe void Main()
	{
		OpenSession();
		((LinkManager)DesignLinks.GetManager()).SetActiveProject(CreateProject());

		NamedViewToolManager* manager = Module1.GetNamedViewToolManager();
		Console.WriteLine("Named view tool manager created; source {0}", *(NamedViewToolManager.SourceType*)manager);

		Console.WriteLine("Named view link tree:");
		PrintNode(new NamedViewLinkTreeCreator().LinkTree.GetRoot(), "  ");
	}
}

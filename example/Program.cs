// The start: does MicroStation's part for the Named View tool. It opens a session of design files,
// sets the active project's link tree, and then acts as the user, printing what comes back.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Bentley.DesignLinks;
using Bentley.DesignLinks.Adapter;
using Bentley.MicroStation;

/// <summary>
/// Everything below runs against one static session and one link manager, so Main's steps depend on
/// each other and on their order.
/// </summary>
internal static class Program
{
	internal const string ProjectName = "Harbour Project";

	/// <summary>The design files the host has open; Site.dgn is the active one.</summary>
	internal static void OpenSession()
	{
		// Starting from no open files and no active file means a second call does not open the
		// same paths twice.
		Session.CloseAll();
		// AddModel returns the file, so the chain adds both models and still leaves Site.dgn
		// itself as the active file.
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
		// The root is made without a name, so SetRoot names it after the tree; every node path
		// therefore begins with ProjectName, which Main's selections rely on.
		project.SetRoot(project.CreateBranch(null, manager, null));

		ILinkTreeBranch drawings = project.CreateBranch(null, manager, project.GetRoot());
		drawings.SetName("Drawings");
		project.CreateLeaf(new FileLink("Plans.dgn"), manager, drawings);
		project.CreateLeaf(new ModelLink("Details.dgn", "Sections"), manager, drawings);
		project.CreateLeaf(new RegionLink("Site.dgn", "Default", RegionType.NamedView, "North Elevation"), manager, drawings);
		project.CreateLeaf(new RegionLink("Plans.dgn", "Ground Floor", RegionType.Reference, "Grid"), manager, drawings);
		// Archive.dgn is never opened in OpenSession, so this link names a file the session does
		// not have.
		project.CreateLeaf(new RegionLink("Archive.dgn", "Default", RegionType.NamedView, "Key Plan"), manager, drawings);

		LinkTree sharedViews = new LinkTree(LinkTreeKey.Bookmarks, "Shared Views", null);
		sharedViews.SetRoot(sharedViews.CreateBranch(null, manager, null));
		sharedViews.CreateLeaf(new RegionLink("Plans.dgn", "Ground Floor", RegionType.NamedView, "Lobby"), manager, sharedViews.GetRoot());
		sharedViews.CreateLeaf(new RegionLink("Site.dgn", "Default", RegionType.NamedView, "Overview"), manager, sharedViews.GetRoot());
		project.CreateLeaf(new VirtualFolderLink("Shared Views", "shared", sharedViews), manager, drawings);

		ILinkTreeBranch review = project.CreateBranch(null, manager, project.GetRoot());
		review.SetName("Review");
		// A second link object with the same id and the very same sharedViews tree, so both
		// folders show one tree rather than two copies.
		project.CreateLeaf(new VirtualFolderLink("Shared Views", "shared", sharedViews), manager, review);
		return project;
	}

	/// <summary>
	/// Makes a list row for each saved view of the manager, as the native list does: a row listener
	/// holding the view's link hands it to the row's data. Gives each row's file, model and view.
	/// </summary>
	internal static unsafe List<string> ListRows(NamedViewToolManager* manager)
	{
		List<string> rows = new List<string>();
		// A null list gives an empty result before anything is allocated.
		IEnumerator<IRegionLink> views = Module1.GetRegionList(manager);
		if (null == views)
			return rows;

		// Unmanaged blocks of the native sizes: 180 bytes of row data, whose link slot is the last
		// 4 (176 + 4 = 180).
		byte* rowData = (byte*)Marshal.AllocHGlobal(sizeof(NamedViewRowData));
		// 8 bytes of listener, whose region slot takes bytes 4 to 7 (4 + 4 = 8).
		byte* listener = (byte*)Marshal.AllocHGlobal(sizeof(LinkTreeCreateRowListener));
		listRow row = new listRow();
		row.AppData = rowData;
		// The row's link slot needs a null link before the first row is made; it is freed only
		// once, after the loop.
		Module1.AllocNullLinkSlot((LinkGcSlot*)(rowData + 176));
		for (views.Reset(); views.MoveNext(); )
		{
			// The listener holds the current view only while its row is made, so each pass
			// allocates the slot and frees it again.
			Module1.AllocRegionSlot((RegionGcSlot*)(listener + 4), views.Current);
			Module1.OnCreateRow((LinkTreeCreateRowListener*)listener, &row);
			Module1.FreeLinkSlot((LinkGcSlot*)(listener + 4));

			ILink link = Module1.GetRowLink((LinkGcSlot*)(rowData + 176));
			// Every row's link must implement all three descriptors; a cast throws for any link
			// that does not.
			rows.Add(((IMonikerDescriptor)link).GetPath() + " | " + ((IModelDescriptor)link).GetModelName() + " | " + ((IRegionDescriptor)link).GetTargetName());
		}
		Module1.FreeLinkSlot((LinkGcSlot*)(rowData + 176));
		Marshal.FreeHGlobal((IntPtr)rowData);
		Marshal.FreeHGlobal((IntPtr)listener);
		// Sorted, so rows print in string order whatever order the region list gives.
		rows.Sort();
		return rows;
	}

	internal static unsafe void SelectLinkNodeByPath(NamedViewToolManager* manager, string path)
	{
		// The native call takes a narrow string, and the copy is freed as soon as it returns, so
		// the callee must not keep the pointer.
		IntPtr ansiPath = Marshal.StringToHGlobalAnsi(path);
		Module1.SelectLinkNodeByPath(manager, (sbyte*)ansiPath);
		Marshal.FreeHGlobal(ansiPath);
	}

	/// <summary>
	/// The user starts Apply Saved View on a saved view of a design file: the tool is created, its form
	/// shown in the tool settings window and its prompt printed. Gives the form.
	/// </summary>
	internal static unsafe SavedViewApplyForm StartApplySavedView(string viewName, string fileName, bool fromFile)
	{
		Bentley.WString view = new Bentley.WString(viewName);
		Bentley.WString file = new Bentley.WString(fileName);
		// fromFile only chooses which native constructor builds the tool; both take the same view
		// and file strings.
		ApplySavedViewTool* tool = (ApplySavedViewTool*)(fromFile ? Module1.CreateApplySavedViewToolForFile(&view, &file) : Module1.CreateApplySavedViewTool(&view, &file));
		Module1.ShowApplySavedViewForm(tool);
		Module1.PrintApplyPrompt(tool);
		// The form's handle slot sits at byte 256 of the 320-byte tool (256 + 4 = 260).
		return Module1.GetApplyFormInstance((ApplyFormGcSlot*)((byte*)tool + 256));
	}

	private static unsafe void PrintSource(NamedViewToolManager* manager)
	{
		// The source type is the manager's first field, read as an int at offset 0.
		Console.WriteLine("Source {0}, node selected: {1}; saved views:", *(NamedViewToolManager.SourceType*)manager, Module1.HasLinkTreeNode(manager));
		foreach (string row in ListRows(manager))
			Console.WriteLine("  " + row);
	}

	private static void PrintNode(ILinkTreeNode node, string indent)
	{
		Console.WriteLine(indent + node.GetName());
		ILinkTreeBranch branch = node as ILinkTreeBranch;
		// A leaf is not a branch, so the loop stops at once and the recursion ends there.
		for (int i = 0; null != branch && i < branch.GetChildCount(); ++i)
			PrintNode(branch.GetChild(i), indent + "  ");
	}

	/// <summary>
	/// Windows Forms needs a single-threaded apartment for Application.Run and the form it shows.
	/// </summary>
	[STAThread]
	private static unsafe void Main()
	{
		OpenSession();
		((LinkManager)DesignLinks.GetManager()).SetActiveProject(CreateProject());

		NamedViewToolManager* manager = Module1.GetNamedViewToolManager();
		Console.WriteLine("Named view tool manager created; source {0}", *(NamedViewToolManager.SourceType*)manager);

		// The user opens the Design Links picker and picks the active file.
		Module1.ShowDesignLinksPicker(manager);
		Console.WriteLine("Design Links picker:");
		// The popup is read after ShowDesignLinksPicker; it is null when no popup was opened.
		PrintNode(DesignLinksPicker.ProjectIndexPopup.Tree.GetRoot(), "  ");
		DesignLinksPicker.ProjectIndexPopup.PickNode("Saved Views/Active File (Site.dgn)");
		PrintSource(manager);

		Console.WriteLine("Select {0}/Drawings:", ProjectName);
		SelectLinkNodeByPath(manager, ProjectName + "/Drawings");
		PrintSource(manager);
		Console.WriteLine("Select {0}/Nowhere, which is not in the tree:", ProjectName);
		// A path with no node in the tree, to print what the manager keeps after a failed
		// selection.
		SelectLinkNodeByPath(manager, ProjectName + "/Nowhere");
		PrintSource(manager);

		Module1.CloseDesignLinksPopups(manager);
		// Prints True only when closing cleared the open popup.
		Console.WriteLine("Design Links picker closed: {0}", null == DesignLinksPicker.ProjectIndexPopup);

		Console.WriteLine("The active project changes:");
		((LinkManager)DesignLinks.GetManager()).SetActiveProject(new LinkTree(LinkTreeKey.Project, "Quay Project", null));
		// The manager's source type is read again after the project change, before it is printed.
		Module1.RefreshSourceType(manager);
		PrintSource(manager);

		// The form stays on screen until the user closes it.
		Application.Run(StartApplySavedView("lobby", "Plans.dgn", false));
	}
}

using Bentley.DesignLinks;
using Bentley.DesignLinks.Adapter;
using Xunit;

public class LinkTreeTests
{
	public LinkTreeTests()
	{
		Program.OpenSession();
		((LinkManager)DesignLinks.GetManager()).SetActiveProject(Program.CreateProject());
	}

	[Fact]
	public void NamedViewLinkTreeHoldsActiveFileAndBookmarkFolders()
	{
		ILinkTreeBranch root = new NamedViewLinkTreeCreator().LinkTree.GetRoot();

		Assert.Equal("Saved Views", root.GetName());
		Assert.Equal(2, root.GetChildCount());
		Assert.Equal("Active File (Site.dgn)", root.GetChild(0).GetName());
		ILinkTreeBranch bookmarks = (ILinkTreeBranch)root.GetChild(1);
		Assert.Equal("Project Bookmarks (Harbour Project)", bookmarks.GetName());
		Assert.Equal("Saved Views/Project Bookmarks (Harbour Project)/Drawings/Shared Views", ((ILinkTreeBranch)bookmarks.GetChild(0)).GetChild(0).GetPathName());
	}
}

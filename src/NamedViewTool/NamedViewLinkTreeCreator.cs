using Bentley.Geometry;
using Bentley.MicroStation.Interop;
using Bentley.DesignLinks;
using Bentley.DesignLinks.Adapter;
using Bentley.Internal.MicroStation;

/// <summary>
/// Create a Named View Link Tree from Active file, private, and virtual folders
/// </summary>
partial class NamedViewLinkTreeCreator
{
    /// <summary>
    /// Resource id of the root name of the link tree.
    /// </summary>
    private const int RootNameStringId = 9;

    /// <summary>
    /// Resource id of the format of the active file's name in the tree.
    /// </summary>
    private const int ActiveFileFormatStringId = 10;

    /// <summary>
    /// Resource id of the format of the bookmark files' name in the tree.
    /// </summary>
    private const int BookmarkFilesFormatStringId = 11;

    /// <summary>
    /// The link tree
    /// </summary>
    private LinkTree m_linkTree;

    #region PUBLIC
    /// <summary>
    /// Constructor
    /// </summary>
    public NamedViewLinkTreeCreator()
    {
        m_linkTree = null;
        ILinkManager mgr = DesignLinks.GetManager();

        IFileLink file = CreateActiveFileLink();

        // Create the branch with the link
        IBranchLinkSet root = mgr.CreateLinkSet("LinkFolder");
        
        //Create the link tree.
        string linkTreeName;
        // The tree is built in order: root branch, active file leaf, then one branch holding the
        // project's bookmark folders.
        m_linkTree = new LinkTree(LinkTreeKey.NamedViewLoad, Module1.GetResourceString(RootNameStringId), ActiveFileName);
        // The root branch has no parent; both the active file leaf and the bookmark branch hang
        // under it.
        ILinkTreeBranch branch = m_linkTree.CreateBranch(root.GetLinkSet(), root.GetHandler(), null);
        m_linkTree.SetRoot(branch);

        // Create the leaf from the file and set the calculated name.
        ILinkTreeLeaf leaf = m_linkTree.CreateLeaf(file, file.GetTreeNode().GetHandler(), branch);
        MSDocumentMoniker moniker = ((IFileDescriptor)file).CreateMonikerObject();

        // The leaf shows the resource format filled with the moniker's short display name, not the
        // leaf's own name.
        linkTreeName = string.Format(Module1.GetResourceString(ActiveFileFormatStringId), moniker.GetShortDisplayName());
        leaf.SetName(linkTreeName);
        // The moniker is needed only to build the name, so it is released here.
        if (null != moniker)
        {
            moniker.Dispose();
        }

        
        // Create the private folder links in the link tree.
        ILinkTree folder = CreateFolderOnlyLinkTree();
        // A null tree means the active project link tree could not be read, so the tree holds only
        // the active file.
        if (null != folder)
        {
            IBranchLinkSet linkSet = mgr.CreateLinkSet("LinkFolder");
            ILinkTreeBranch oldBranch = folder.GetRoot();

            // create a node in the linktree and add the link set to it.
            ILinkTreeBranch newBranch = m_linkTree.CreateBranch(linkSet.GetLinkSet(), linkSet.GetHandler(), branch);

            linkTreeName = string.Format(Module1.GetResourceString(BookmarkFilesFormatStringId), folder.GetName());
            newBranch.SetName(linkTreeName);

            // add the bookmarks from the link tree to the new node/branch.
            int nChildren = oldBranch.GetChildCount();
            // Each child of the folder tree's root is added under the new branch, one at a time.
            for (int i = 0; i < nChildren; ++i)
            {
                newBranch.AddChild(oldBranch.GetChild(i), 0);
            }// loop children
        }// folder != nil
    }


    #region READ-ONLY-PROPERTIES
    /// <summary>
    /// Returns the link tree
    /// </summary>
    public ILinkTree LinkTree { get { return m_linkTree; } }
    #endregion
    #endregion
    #region PRIVATE
    /// <summary>
    /// Returns null when reading the active project link tree gives a nonzero status; otherwise it
    /// returns the tree after the folder templates have been applied.
    /// </summary>
    private ILinkTree CreateFolderOnlyLinkTree()
    {
        ILinkTree folderLinkTree = null;
        ILinkManager mgr = DesignLinks.GetManager();

        if (mgr.ReadActiveProjectLinkTree(ref folderLinkTree, true) != 0)
            return null;

        LinkTreeTransformer transformer = new LinkTreeTransformer();
        transformer.AddTemplate(new FolderLinkMatch(true), new FolderLinkFilterTemplate(true));

        folderLinkTree = transformer.Apply(folderLinkTree);
        return folderLinkTree;
    }
    #endregion
}

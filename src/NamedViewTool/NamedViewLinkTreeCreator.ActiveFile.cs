using Bentley.DesignLinks;
using Bentley.MicroStation;

partial class NamedViewLinkTreeCreator
{
    /// <summary>
    /// The name of the active design file
    /// </summary>
    private static string ActiveFileName { get { return Session.ActiveFile.Path; } }

    /// <summary>
    /// Creates a file link to the active design file.
    /// </summary>
    /// <returns>the file link, held in a tree node of its own</returns>
    private static IFileLink CreateActiveFileLink()
    {
        return DesignLinks.GetManager().CreateFileLink(ActiveFileName);
    }

    /// <summary>
    /// Called when the user picks a node in the Design Links picker: the node becomes the source of the saved views.
    /// </summary>
    /// <param name="treeNode">the picked node</param>
    public unsafe void OnTreeNodeSelected(ILinkTreeNode treeNode)
    {
        Module1.SelectLinkNode(Module1.GetNamedViewToolManager(), treeNode);
    }
}

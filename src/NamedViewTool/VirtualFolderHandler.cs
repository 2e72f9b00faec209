using System.Collections.Generic;

using Bentley.Geometry;
using Bentley.MicroStation.Interop;
using Bentley.DesignLinks;
using Bentley.DesignLinks.Adapter;

/// <summary>
/// Handles Virtual Folders and File Links.  
/// A link that *is* a virtual folder is identified with a ILinkTreeLeaf.GetLink() that is an IBookmarkProvider
///   that answers true to IsBookmarkTreeVisibleFolder.
///   The IBookmarkProvider.GetBookmarkTreeIdentifier() returns the id of the node in the bookmark tree.
///   The IBookmarkProvider.LoadBookmarkTree returns the bookmark tree of the folder.
///   Virtual folders sharing the same id have the same contents, so each id is processed only once.
/// </summary>
class VirtualFolderHandler : ILinkTreeTemplate, ILinkTreeNodeMatch
{
    /// <summary>
    /// Keys are the bookmark tree identifiers compared case-sensitively; the set lasts as long as
    /// this handler, so a reused handler skips folders it has already seen.
    /// </summary>
    private readonly Dictionary<string, IBookmarkProvider> m_foldersSeen = new Dictionary<string, IBookmarkProvider>();

    public VirtualFolderHandler() {}

    /// <summary>
    /// The bool result is marshalled as a single byte.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public virtual bool Match(ILinkTreeNode node)
    {
        ILinkTreeLeaf leaf = node as ILinkTreeLeaf;
        if (null == leaf) return false;
        
        ILink link = leaf.GetLink();
        if (null == link) return false;

        // We want to collect all model links.
        if (link is IModelLink) return true;

        IBookmarkProvider provider = link as IBookmarkProvider;
        if (null == provider) return false;

        return provider.IsBookmarkTreeVisibleFolder();
    }

    public virtual IEnumerator<ILinkTreeNode> Apply(ILinkTreeNode node, LinkTreeTransformer transformer, ILinkTreeBranch parentProxy, ILinkTree treeProxy)
    {
        // Apply assumes the node passed Match; a node that is not a leaf, or that has no link,
        // would throw here.
        ILinkTreeLeaf leaf = node as ILinkTreeLeaf;
        ILink link = leaf.GetLink();
        IBookmarkProvider provider = link as IBookmarkProvider;

        // The document is copied out before the identifier is read, so the provider is queried on
        // a valid target.
        if (!link.IsTargetValid())
        {
            DesignLinks.GetManager().CopyOutDocument(link);
        }


        // A model link that is no bookmark provider has no bookmark tree to load.
        string id = (null == provider) ? null : provider.GetBookmarkTreeIdentifier();
        if (null == id) return null;

        // Don't process the folder if we've seen it before.
        if (m_foldersSeen.ContainsKey(id)) return null;

        // OK. We're processing this folder now.  Mark it as visited.
        m_foldersSeen.Add(id, provider);

        ILinkTree bookmarkTree = provider.LoadBookmarkTree();
        if (null == bookmarkTree) return null;

        // Now run the bookmark tree through the transformer to see if there are any 
        // links in there that can be consumed.
        transformer.ApplyAll(bookmarkTree);

        return null;
    }

};

using System;
using System.Collections.Generic;

using Bentley.Geometry;
using Bentley.MicroStation.Interop;
using Bentley.DesignLinks;
using Bentley.DesignLinks.Adapter;


/// <summary>
/// Collects the region links that target named views.
/// </summary>
class NamedViewLinkCollector : LinkCollectorTemplate
{
    /// <summary>
    /// The collected table
    /// </summary>
    private Dictionary<string, IRegionLink> m_collected;

    /// <summary>
    /// Constructor
    /// </summary>
    public NamedViewLinkCollector() { m_collected = new Dictionary<string, IRegionLink>(); }

    /// <summary>
    /// Yields one link per distinct key, in the dictionary's own order rather than visit order.
    /// </summary>
    public IEnumerator<IRegionLink> Regions { get { return m_collected.Values.GetEnumerator(); } }

    /// <summary>
    /// Called by the LinkCollector::Collect() method to read data from the link and put it into the m_collected member.  
    /// </summary>
    /// <param name="link">The link that has been visited</param>
    /// <returns>always null</returns>
    public override IEnumerator<ILinkTreeNode> Collect(ILink link, LinkTreeTransformer transformer, ILinkTreeBranch proxyParent, ILinkTree treeProxy)
    {
        IRegionLink region = link as IRegionLink;
        // The document is copied out only when this tree has no bookmark provider node and the
        // region's target is not valid; otherwise the target is read as it stands.
        ILinkTree tree = region.GetTreeNode().GetTree();
        if (null == tree.GetBookmarkProviderNode() && !region.IsTargetValid())
        {
            DesignLinks.GetManager().CopyOutDocument(region);
        }

        // Only regions whose target is a named view are stored; any other region is skipped, and
        // the visit still returns null.
        if (RegionType.NamedView == ((IRegionDescriptor)region).GetTargetType())
        {
            // The target is a named view.  Add it to the link table.

            string key = ((IMonikerDescriptor)region).GetPath() + "#" + ((IModelDescriptor)region).GetModelName() + "#" + ((IRegionDescriptor)region).GetTargetName();
            // Keys are lowercased, so "A.dgn#Default#View1" and "a.dgn#default#view1" share one
            // entry, and a later link with the same key replaces the earlier one.
            m_collected[key.ToLower()] = region;

        }
        // Continue
        return null;


    }

};

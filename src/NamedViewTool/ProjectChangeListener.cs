using Bentley.DesignLinks;

/// <summary>
/// The project change listener for Named Views.
/// </summary>
class ProjectChangeListener : IProjectChangeHandler
{
    /// <summary>
    /// Changed event handler
    /// </summary>
    /// <param name="event"></param>
    public virtual unsafe void OnProjectChange(IProjectChangeEvent @event)
    {
        // Other change types leave the cached node alone; only a project change clears it, so the
        // next collection rebuilds from the new project.
        if (ProjectChangeType.ProjectChanged == @event.GetChangeType())
        {
            // Clear the link tree node so the saved views are collected again.
            Module1.ClearLinkTreeNode(Module1.GetNamedViewToolManager());
        }
    }
}// end ProjectChangeListener

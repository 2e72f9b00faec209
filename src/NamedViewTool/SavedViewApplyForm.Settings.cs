using System;
using System.Collections.Generic;
using System.Drawing;

using Bentley.MicroStation;
using Bentley.UI.Controls.WinForms;

partial class SavedViewApplyForm
{
    /// <summary>
    /// The window apply modes of the window options drop-down items, kept in the low four bits of the apply options.
    /// </summary>
    private static readonly int[] WindowApplyModes = { 2, 3, 4 };

    /// <summary>
    /// Gets the saved views of the file the form applies from.
    /// </summary>
    /// <returns>one item for each saved view of the file</returns>
    private List<ImageListBoxItem> GetNamedViewList()
    {
        List<ImageListBoxItem> items = new List<ImageListBoxItem>();
        DesignFile file = Session.FindFile(m_applySettings.fileName);
        if (null == file)
            return items;

        foreach (DesignModel model in file.Models)
        {
            foreach (string savedView in model.SavedViews)
                items.Add(new ImageListBoxItem(savedView));
        }
        return items;
    }

    /// <summary>
    /// Gets an icon by its name.  The icon art is missing, so every icon is a blank placeholder.
    /// </summary>
    /// <param name="iconName">the name of the icon</param>
    /// <param name="iconSize">the size of the icon</param>
    /// <returns>the icon</returns>
    private static Image GetIconByName(String iconName, ref Size iconSize)
    {
        return new Bitmap(iconSize.Width, iconSize.Height);
    }

    #region ToggleEventHandlers
    private unsafe void OnWindowToggleStateChanged(Object sender, EventArgs args)
    {
        *(int*)((byte*)Module1.mdlView_getNamedViewUserPrefs() + WindowFlagOffset) = this.m_windowToggle.Toggled ? 1 : 0;
        this.m_windowOptionsDropDown.Enabled = this.m_windowToggle.Toggled;
    }
    private unsafe void OnWindowDropDownSelectionChanged(Object sender, EventArgs args)
    {
        int index = this.m_windowOptionsDropDown.SelectedIndex;
        if (index < 0)
            return;

        ushort* flags = (ushort*)((byte*)Module1.mdlView_getNamedViewUserPrefs() + ApplyFlagsOffset);
        *flags = (ushort)((*flags & ~15) | WindowApplyModes[index]);
    }
    private void OnCameraPositionToggleStateChanged(Object sender, EventArgs args) { SetApplyFlag(4, this.m_cameraPositionToggle.Toggled); }
    private void OnViewAttributesToggleStateChanged(Object sender, EventArgs args) { SetApplyFlag(5, this.m_viewAttributesToggle.Toggled); }
    private void OnLevelsToggleStateChanged(Object sender, EventArgs args) { SetApplyFlag(6, this.m_levelsToggle.Toggled); }
    private void OnReferenceSettingsToggleStateChanged(Object sender, EventArgs args) { SetApplyFlag(7, this.m_referenceSettingsToggle.Toggled); }
    private void OnClipVolumeToggleStateChanged(Object sender, EventArgs args) { SetApplyFlag(8, this.m_clipVolumeToggle.Toggled); }
    private void OnModelToggleStateChanged(Object sender, EventArgs args) { SetApplyFlag(9, this.m_modelToggle.Toggled); }

    /// <summary>
    /// Sets or clears a bit of the apply options bit field of the named view user preferences.
    /// </summary>
    private static unsafe void SetApplyFlag(int bit, bool on)
    {
        ushort* flags = (ushort*)((byte*)Module1.mdlView_getNamedViewUserPrefs() + ApplyFlagsOffset);
        *flags = (ushort)(on ? *flags | (1 << bit) : *flags & ~(1 << bit));
    }
    #endregion
}

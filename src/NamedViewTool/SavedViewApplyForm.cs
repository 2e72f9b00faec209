using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Windows.Forms;


using Bentley.UI.Controls.WinForms;
using Bentley.MicroStation.WinForms;

/// <summary>
/// Added for Apply Settings Dialog
/// </summary>
public class ApplySavedViewSettings
{
    /// <summary>
    /// Holds the choices the form edits. applyAll starts false and changes only through the check
    /// box.
    /// </summary>
    public string savedViewName;
    public bool applyAll;
    public string fileName;
}


/// <summary>
/// Tool settings form used to apply a saved view.
/// </summary>
partial class SavedViewApplyForm : Bentley.MicroStation.WinForms.Adapter
{
    /// <summary>
    /// Byte offset of the apply window flag in the named view user preferences.
    /// </summary>
    private const int WindowFlagOffset = 4;

    /// <summary>
    /// Byte offset of the apply options bit field in the named view user preferences.
    /// </summary>
    private const int ApplyFlagsOffset = 20;

    /// <summary>
    /// These are created in CreateControls, so they stay null until the constructor has called it.
    /// </summary>
    private Label m_savedViewComboBoxLabel;
    private ComboBox m_savedViewComboBox;
    private CheckBox m_applyAllCheckBox;
    private IconToggle m_windowToggle;
    private ComboBox m_windowOptionsDropDown;
    private IconToggle m_cameraPositionToggle;
    private IconToggle m_modelToggle;
    private IconToggle m_viewAttributesToggle;
    private IconToggle m_levelsToggle;
    private IconToggle m_clipVolumeToggle;
    private IconToggle m_referenceSettingsToggle;
    private readonly ApplySavedViewSettings m_applySettings;
    /// <summary>
    /// Shared by all forms and created on the first GetLocalizedString call.
    /// </summary>
    private static ResourceManager m_localizableStringResMgr = null;


    /// <summary>
    /// viewName must not be null, because SetSavedViewComboState reads its Length whenever the list
    /// has items.
    /// </summary>
    public SavedViewApplyForm(string viewName, string fileName)
    {
        // Copy the incoming data
        m_applySettings = new ApplySavedViewSettings();
        m_applySettings.savedViewName = viewName;
        m_applySettings.applyAll = false;
        m_applySettings.fileName = fileName;

        // The flag is set last, so any exception thrown earlier leaves it false.
        bool completedConstruction = false;

        try
        {
            // Form Title
            this.Text = GetLocalizedString("NamedViewaApplyDialogTitle");

            //  Add all the controls and compute the minimum contents size from them.
            this.Controls.AddRange(this.CreateControls());

            // Set the overall size and button bar padding for the form based on the size needed to display the controls.
            Size minimumContentSize = this.ComputeMinimumContentSize();
            // The form cannot grow past the size computed from the controls before auto-sizing is
            // applied.
            this.MaximumSize = minimumContentSize;

            // Controls created in CreateControls are individually sized but many sizes are set by hard coded values.
            // With some of the items using hard coded sizes and others using automatic sizes the user's display scaling settings
            // may cause the controls to overlap.  For example when 125% scaling is set on Windows 7 some controls will grow
            // in height to meet automatic sizing needs while others will not scaling appropriately, and as a result overlap.
            // So before using the form set all controls to use automatic sizing based on their needs at run time.
            ControlUtilities.RecursivelySetAutoSize(this, true);

            completedConstruction = true;
        }
        finally
        {
            // On a failed construction, base.Dispose is called directly, so DetachFromMicroStation
            // in the override is not run.
            if (!completedConstruction)
            {
                // Clean up all the controls in preparation for finalization.
                base.Dispose(true);
            }
        }


    }// end SavedViewApplyForm

    /// <summary>
    /// Refreshes the controls from the user preferences whenever the form becomes visible.
    /// </summary>
    /// <param name="args">the event arguments</param>
    protected override void OnVisibleChanged(EventArgs args)
    {
        // Controls are refreshed only when the form becomes visible, so each showing picks up
        // changes made to the preferences in the meantime; hiding the form leaves them as they
        // are.
        base.OnVisibleChanged(args);
        if (this.Visible)
        {
            UpdateControlValues();
        }
    }

    #region PRIVATE
    /// <summary>
    /// Sets some standard properties for the IconToggle and then sets some specialized properties
    /// to customize its look and feel.
    /// </summary>
    /// <param name="iconToggle">the toggle to configure</param>
    /// <param name="iconName">The icon which will be shown beside the text. This Parameter is Case Sensitive.</param>
    /// <param name="textKey">The text that will show up on the dialog.</param>
    void ConfigureIconToggle(IconToggle iconToggle, String iconName, String textKey)
    {
        iconToggle.AutoSize = true;
        iconToggle.BorderDrawOption = BorderDrawOption.ShowTogglePushedInBorder;
        Size iconSize = iconToggle.IconSize;
        iconToggle.ButtonIcon = GetIconByName(iconName, ref iconSize);
        // The caller's text is used as given, so callers pass already-localized text rather than a
        // key.
        iconToggle.ButtonText = textKey;
        iconToggle.CheckedPresentationMode = CheckedPresentationMode.UsePushedInBorder;
        iconToggle.Dock = DockStyle.Fill;
        iconToggle.Margin = new Padding(0, 0, 1, 1);
    } // ConfigureIconToggle

    /// <summary>
    /// Creates the Controls needed for the form.
    /// </summary>
    /// <returns>the array of controls for the app settings dialog</returns>
    private Control[] CreateControls()
    {
        // Every toggle shares this 16 by 16 icon size.
        const int mipSize = 16;// icon size

        Size iconSize = new Size(mipSize, mipSize);

        TableLayoutPanel tableLayoutPanel = new TableLayoutPanel();
        TableLayoutPanel namedViewPanel = new TableLayoutPanel();

        this.m_savedViewComboBoxLabel = new Label();
        this.m_savedViewComboBox = new ComboBox();
        this.m_applyAllCheckBox = new CheckBox();

        TableLayoutPanel toggleHolder = new TableLayoutPanel();
        this.m_windowToggle = new IconToggle(iconSize);
        this.m_windowOptionsDropDown = new ComboBox();
        Panel drawingSeperator = new Panel();

        this.m_cameraPositionToggle = new IconToggle(iconSize);
        this.m_modelToggle = new IconToggle(iconSize);
        this.m_viewAttributesToggle = new IconToggle(iconSize);
        this.m_levelsToggle = new IconToggle(iconSize);
        this.m_clipVolumeToggle = new IconToggle(iconSize);
        this.m_referenceSettingsToggle = new IconToggle(iconSize);

        // The new stack will hold all the controls
        tableLayoutPanel.ColumnCount = 1;
        tableLayoutPanel.Dock = DockStyle.Fill;
        tableLayoutPanel.GrowStyle = TableLayoutPanelGrowStyle.AddRows;
        tableLayoutPanel.Margin = new Padding(2);
        tableLayoutPanel.Padding = new Padding(0);
        tableLayoutPanel.AutoSize = true;
        // Row order follows this array: saved view row, apply-to-all check box, then the toggles.
        tableLayoutPanel.Controls.AddRange(new Control[] { namedViewPanel, this.m_applyAllCheckBox, toggleHolder });

        // Add the named Views controls to the Table layout
        namedViewPanel.ColumnCount = 2;
        namedViewPanel.Dock = DockStyle.Fill;
        namedViewPanel.GrowStyle = TableLayoutPanelGrowStyle.AddRows;
        namedViewPanel.Margin = new Padding(2);
        namedViewPanel.Padding = new Padding(0);
        namedViewPanel.Controls.AddRange(new Control[] { this.m_savedViewComboBoxLabel, this.m_savedViewComboBox });

        // Create IconToggles which have a two-value toggle with two state icons.
        toggleHolder.ColumnCount = 2;
        toggleHolder.Dock = DockStyle.Fill;
        toggleHolder.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

        toggleHolder.GrowStyle = TableLayoutPanelGrowStyle.AddRows;
        toggleHolder.Margin = new Padding(2);
        toggleHolder.Padding = new Padding(2, 0, 0, 0);
        // The two columns fill row by row: window toggle and window options, the separator across
        // both columns, camera and model, view attributes and levels, clip volume and reference.
        // ComputeMinimumContentSize relies on this split.
        toggleHolder.Controls.AddRange(new Control[] { this.m_windowToggle,  this.m_windowOptionsDropDown,  drawingSeperator,
                                                      this.m_cameraPositionToggle, this.m_modelToggle, this.m_viewAttributesToggle,
                                                      this.m_levelsToggle, this.m_clipVolumeToggle, this.m_referenceSettingsToggle }); ;
        toggleHolder.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
        toggleHolder.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));

        #region NamedView controls
        // 
        // Label
        // 
        this.m_savedViewComboBoxLabel.AutoSize = true;
        this.m_savedViewComboBoxLabel.Dock = DockStyle.Fill;
        this.m_savedViewComboBoxLabel.Text = GetLocalizedString("SavedViewList");
        this.m_savedViewComboBoxLabel.TextAlign = ContentAlignment.MiddleLeft;

        // get list of strings to add to Combo Box
        List<ImageListBoxItem> namedViewsStrings = GetNamedViewList();
        //Add to Combo box
        this.m_savedViewComboBox.Items.AddRange(namedViewsStrings.ToArray());

        this.m_savedViewComboBox.Anchor = AnchorStyles.Left | AnchorStyles.Right;
        // DropDownList allows only views already in the list to be chosen.
        this.m_savedViewComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
        this.m_savedViewComboBox.Margin = new Padding(0, 0, 4, 0);
        // The handler is attached before the default selection is set, so that selection also
        // updates savedViewName, either to the item's own casing or to the first item when the
        // name is not found.
        this.m_savedViewComboBox.SelectedIndexChanged += new EventHandler(OnSavedViewComboBoxSelectionChanged);
        //Sets default saved view based on m_applySettings.savedViewName
        SetSavedViewComboState();
         // 
        // Check box
        // 
        this.m_applyAllCheckBox.AutoCheck = true;
        this.m_applyAllCheckBox.AutoSize = true;
        this.m_applyAllCheckBox.CheckStateChanged += new EventHandler(OnCheckBoxStateChanged);
        this.m_applyAllCheckBox.Text = GetLocalizedString("NamedViewApplyToAll");
        this.m_applyAllCheckBox.TextAlign = ContentAlignment.MiddleLeft;

        ConfigureIconToggle(this.m_windowToggle, "WindowArea", GetLocalizedString("NamedViewApplyMode"));
        this.m_windowToggle.ToggleStateChanged += new EventHandler(OnWindowToggleStateChanged);

        //Combo box to enable selections 
        this.m_windowOptionsDropDown.Anchor = AnchorStyles.Left | AnchorStyles.Right;
        this.m_windowOptionsDropDown.DropDownStyle = ComboBoxStyle.DropDownList;
        this.m_windowOptionsDropDown.Enabled = false;
        this.m_windowOptionsDropDown.Margin = new Padding(0, 0, 1, 0);
        this.m_windowOptionsDropDown.SelectedIndexChanged += new EventHandler(OnWindowDropDownSelectionChanged);
        // The item order must match the indexes in UpdateControlValues: 0 aspect, 1 dimensions, 2
        // dimensions and position.
        this.m_windowOptionsDropDown.Items.Add(SavedViewApplyForm.GetLocalizedString("NamedViewApplyModeAspect"));
        this.m_windowOptionsDropDown.Items.Add(SavedViewApplyForm.GetLocalizedString("NamedViewApplyModeDims"));
        this.m_windowOptionsDropDown.Items.Add(SavedViewApplyForm.GetLocalizedString("NamedViewApplyModeDimAndPos"));

        drawingSeperator.BackColor = SystemColors.ControlDark;
        drawingSeperator.Dock = DockStyle.Fill;
        drawingSeperator.Margin = new Padding(0, 3, 0, 4);
        ControlUtilities.SetFixedHeight(drawingSeperator, 1);   // line with a height of 1 can be used as a separator
        toggleHolder.SetColumnSpan(drawingSeperator, 2);

        ConfigureIconToggle(this.m_cameraPositionToggle, "Camera", GetLocalizedString("Camera"));
        this.m_cameraPositionToggle.ToggleStateChanged += new EventHandler(OnCameraPositionToggleStateChanged);

        ConfigureIconToggle(this.m_modelToggle, "DesignModel", GetLocalizedString("DesignModel"));
        this.m_modelToggle.ToggleStateChanged += new EventHandler(OnModelToggleStateChanged);

        ConfigureIconToggle(this.m_viewAttributesToggle, "ViewAttributes", GetLocalizedString("ViewAttributes"));
        this.m_viewAttributesToggle.ToggleStateChanged += new EventHandler(OnViewAttributesToggleStateChanged);

        ConfigureIconToggle(this.m_levelsToggle, "LevelDisplay", GetLocalizedString("LevelDisplay"));
        this.m_levelsToggle.ToggleStateChanged += new EventHandler(OnLevelsToggleStateChanged);

        ConfigureIconToggle(this.m_clipVolumeToggle, "ClipVolume", GetLocalizedString("ClipVolume"));
        this.m_clipVolumeToggle.ToggleStateChanged += new EventHandler(OnClipVolumeToggleStateChanged);

        ConfigureIconToggle(this.m_referenceSettingsToggle, "Reference", GetLocalizedString("Reference"));
        this.m_referenceSettingsToggle.ToggleStateChanged += new EventHandler(OnReferenceSettingsToggleStateChanged);
        #endregion
        return new Control[] {tableLayoutPanel};
    }// CreateControls

    /// <summary>
    /// Sets the controls from the named view user preferences.
    /// </summary>
    private unsafe void UpdateControlValues()
    {
        // The preferences are read through raw offsets: a 32-bit window flag at byte 4 and a
        // 16-bit apply field at byte 20.
        namedVwUserPrefs* prefs = Module1.mdlView_getNamedViewUserPrefs();

        // The low four bits hold the window apply mode.
        switch (GetApplyFlags(prefs) & 15)
        {
            // Only modes 3 and 4 have their own entries; every other value from 0 to 15 selects
            // index 0. For example, flags 0x0013 give mode 3, which selects index 1.
            case 3:
                this.m_windowOptionsDropDown.SelectedIndex = 1;
                break;
            case 4:
                this.m_windowOptionsDropDown.SelectedIndex = 2;
                break;
            default:
                this.m_windowOptionsDropDown.SelectedIndex = 0;
                break;
        }

        this.m_windowToggle.Toggled = 0 != *(int*)((byte*)prefs + WindowFlagOffset);
        // Apply bits start above the four mode bits: camera 4, view attributes 5, levels 6,
        // reference 7, clip volume 8, model 9. For example, 0x0250 turns on camera, levels and
        // model.
        this.m_cameraPositionToggle.Toggled = IsApplyFlagSet(prefs, 4);
        this.m_modelToggle.Toggled = IsApplyFlagSet(prefs, 9);
        this.m_viewAttributesToggle.Toggled = IsApplyFlagSet(prefs, 5);
        this.m_levelsToggle.Toggled = IsApplyFlagSet(prefs, 6);
        this.m_clipVolumeToggle.Toggled = IsApplyFlagSet(prefs, 8);
        this.m_referenceSettingsToggle.Toggled = IsApplyFlagSet(prefs, 7);
    }// UpdateControlValues

    /// <summary>
    /// Reads the apply options bit field of the named view user preferences.
    /// </summary>
    private static unsafe int GetApplyFlags(namedVwUserPrefs* prefs)
    {
        // The ushort read is zero-extended, so the result is always in the range 0 to 65535.
        return *(ushort*)((byte*)prefs + ApplyFlagsOffset);
    }

    /// <summary>
    /// Tells whether a bit of the apply options bit field is set.
    /// </summary>
    private static unsafe bool IsApplyFlagSet(namedVwUserPrefs* prefs, int bit)
    {
        // Only bits 0 to 15 can be set; a higher bit always gives false.
        return 0 != ((GetApplyFlags(prefs) >> bit) & 1);
    }

    #region EventHandlers 
    private void OnSavedViewComboBoxSelectionChanged(Object sender, EventArgs args)
    {
        // get name of saved view and store it in m_applySettings.
        ImageListBoxItem item = this.m_savedViewComboBox.SelectedItem as ImageListBoxItem;
        // With no selection, the item is null and the stored name is kept.
        if (null != item) m_applySettings.savedViewName = item.Text;
    }
    private void OnCheckBoxStateChanged(Object sender, EventArgs args)
    {
        //Update apply all falg
        m_applySettings.applyAll = this.m_applyAllCheckBox.Checked;
    }

    /// <summary>
    /// Gives the input focus to the tool settings window and the saved view list.
    /// </summary>
    public unsafe void SetFocus()
    {
        // The tool settings window takes input focus before the list, so the list's focus lands
        // inside that window.
        Module1.mdlWindow_setInputFocus(Module1.mdlDialog_getToolSettings(), 1, 0);
        this.m_savedViewComboBox.Focus();
    }

    /// <summary>
    /// Adjusts the tool settings for the kind of tool that created the form.
    /// </summary>
    /// <param name="type">the kind of tool</param>
    public void SetToolSettingsBasedOnType(ToolCreateType type)
    {
        // The type argument is not read; the model toggle is disabled for every type.
        this.m_modelToggle.Enabled = false;
    }

    /// <summary>
    /// Called when a saved view file is chosen by a user from the dialog box that gets
    /// opened when the "Load a Saved View From..." menu item is selected under the 
    /// MicroStation Saved Views Tool box.
    /// This function will gray out the modelToggle when the user has choosen a saved view
    /// from the "Load a Saved View From..." menu item.
    /// </summary>
    public void DisableApplyModel()
    {
        this.m_modelToggle.Enabled = false;
    }
    /// <summary>
    /// Called to turn the ApplyModel Toggle  on and off.
    /// </summary>
    /// <param name="on">The value to set the ApplyModel Toggle to.</param>
    public void SetApplyModel(bool on)
    {
        this.m_modelToggle.Toggled = on;
    }// SetApplyModel

    /// <summary>
    /// Gets the status of the “Apply to All” check box.
    /// </summary>
    /// <returns>true if the “Apply to All” check box is checked.</returns>
    public bool GetApplyAllFlag() { return m_applySettings.applyAll; }

    #endregion
    /// <summary>
    /// Gets the an localized string from resource file.
    /// </summary>
    /// <param name="key">the string id/key name</param>
    /// <returns>the localized string</returns>
    public static string GetLocalizedString(string key)
    {

        //Make sure resource manager is setup 
        if (null == m_localizableStringResMgr)
        {
            Assembly myAssembly = Assembly.GetExecutingAssembly();
            // Strings are looked up under the base name "LocalizableStrings" in this assembly.
            m_localizableStringResMgr = new ResourceManager("LocalizableStrings", myAssembly);
        }// end initializing resource string manager


        // A missing key shows as "XX-key-XX", for example "XX-Camera-XX", rather than as null.
        string theString = m_localizableStringResMgr.GetString(key);
        if (null != theString)
            return theString;
        else
            return string.Format("XX-{0}-XX", key);
    } //end 
    /// <summary>
    /// Called when the dialog is closed and is cleaning up the overlay dialog and any MicroStation
    /// specific dialog support.
    /// </summary>
    /// <param name="disposing">true when called from Dispose, false when called from the finalizer</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Clean up overlay and generic dialog.
            try
            {
                // The detach is inside try, so base.Dispose(true) still runs if the detach throws.
                DetachFromMicroStation();
            }
            finally
            {
                base.Dispose(true);
            }
        }
        else
        {
            // Finalizer
            base.Dispose(false);
        }
    }// end Dispose (overridden)
    /// <summary>
    /// Computes the minimum size needed to show each control in the form.
    /// </summary>
    /// <returns>the size of the dialog</returns>
    private Size ComputeMinimumContentSize()
    {
        // These arrays mirror the toggle columns; the saved view list sits in its own panel but is
        // counted in column 2.
        int[] column1Widths = { this.m_windowToggle.Width,
                              this.m_cameraPositionToggle.Width, 
                              this.m_viewAttributesToggle.Width, 
                              this.m_clipVolumeToggle.Width};

        int[] column2Widths = {  this.m_savedViewComboBox.Width, 
                               this.m_windowOptionsDropDown.Width, 
                               this.m_modelToggle.Width, 
                               this.m_levelsToggle.Width, 
                              this.m_referenceSettingsToggle.Width };

        Padding outerPadding = this.Padding;

        // For example, column maxima of 120 and 150 with 6 of horizontal padding give 120 + 150 +
        // 6 + 12 = 288.
        int totalWidth = Max(column1Widths) + Max(column2Widths) + outerPadding.Horizontal + 12; // + 12 for slop 
        
        // height = 4 controls + 3 seperator + check box + combo box + outer padding
        int totalHeight = this.m_windowToggle.Height * 4 + 24 + this.m_applyAllCheckBox.Height + this.m_savedViewComboBox.Height;
        int totalPaddedHeight = outerPadding.Vertical + totalHeight;

        return new Size(totalWidth, totalPaddedHeight);

    }// ComputeMinimumContentSize
    /// <summary>
    /// Returns the largest of a set of integers.
    /// </summary>
    /// <param name="values">an integer array</param>
    /// <returns>the largest int in the array</returns>
    private int Max(params int[] values)
    {
        // The start is -2147483647, one above Int32.MinValue; an empty array returns it, but both
        // callers pass filled arrays.
        int best = -Int32.MaxValue;

        for (int i = 0; i < values.Length; ++i)
        {
            int current = values[i];

            if (current > best)
                best = current;
        }// end looping params          

        return best;
    }// Max
    /// <summary>
    /// Sets the dropdown in the named view settings dialog to the proper default selection
    /// </summary>
    private void SetSavedViewComboState()
    {
            // An empty list gets no selection, so savedViewName keeps the value passed in.
            if (0 == m_savedViewComboBox.Items.Count)
            {
                m_savedViewComboBox.SelectedIndex = -1;
                return;
            }

            int indexOfselectedSavedView = 0;
            bool foundSelectedView = false;
            // An empty name skips the search and falls through to the first item.
            if (m_applySettings.savedViewName.Length > 0)
            {
                foreach (ImageListBoxItem item in m_savedViewComboBox.Items)
                {
                    // The match ignores case using the invariant culture, and the first matching
                    // item wins.
                    if (String.Compare(m_applySettings.savedViewName, item.Text, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        foundSelectedView = true;
                        break;
                    }
                    // The index advances only past items that do not match, so at break it holds
                    // the position of the match.
                    ++indexOfselectedSavedView;
                }
                if (foundSelectedView)
                {
                    m_savedViewComboBox.SelectedIndex = indexOfselectedSavedView;
                    return;
                }
            }

            m_savedViewComboBox.SelectedIndex = 0;     
    }


    #endregion
}

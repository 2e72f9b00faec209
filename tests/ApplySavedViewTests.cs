/*
 * Drives the Apply Saved View form through Program.StartApplySavedView and checks it against the
 * session's named view user preferences block, which the form both reads on showing and writes
 * when its controls change. The constructor reopens the session and zeroes the apply options word
 * and the apply-window flag, so bits one test sets never reach the next. The form's private
 * control fields are read by reflection, and Dispose releases the last form Start created.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Bentley.UI.Controls.WinForms;
using Xunit;

public unsafe class ApplySavedViewTests : IDisposable
{
	/// <summary>
	/// mdlView_getNamedViewUserPrefs allocates the block once and returns it for every later call,
	/// so these static pointers stay valid; offset 20 is the options word and offset 4 the
	/// apply-window flag, as namedVwUserPrefs documents.
	/// </summary>
	private static readonly ushort* Flags = (ushort*)((byte*)Module1.mdlView_getNamedViewUserPrefs() + 20);
	private static readonly int* WindowFlag = (int*)((byte*)Module1.mdlView_getNamedViewUserPrefs() + 4);
	private SavedViewApplyForm m_form;

	public ApplySavedViewTests()
	{
		Program.OpenSession();
		*Flags = 0;
		*WindowFlag = 0;
	}

	public void Dispose()
	{
		if (null != m_form)
			m_form.Dispose();
	}

	/// <summary>
	/// Keeping the form in m_form lets Dispose release it even when an assertion fails.
	/// </summary>
	private SavedViewApplyForm Start(string viewName, string fileName, bool fromFile = false)
	{
		return m_form = Program.StartApplySavedView(viewName, fileName, fromFile);
	}

	/// <summary>
	/// GetField returns null for an unknown name, so a misspelt field name fails here with a
	/// NullReferenceException.
	/// </summary>
	private T Get<T>(string fieldName)
	{
		return (T)typeof(SavedViewApplyForm).GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_form);
	}

	[Fact]
	public void ToolShowsFormWithTheFilesSavedViews()
	{
		*Flags = 1 << 9;
		// mdlOutput_rscPrintf prints the status bar prompt to Console, so output is captured; the
		// finally restores Console so later tests still print.
		StringWriter output = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(output);
		try { Start("lobby", "Plans.dgn"); }
		finally { Console.SetOut(console); }

		Assert.True(m_form.Visible);
		Assert.Equal("Apply Saved View", m_form.Text);
		ComboBox savedViews = Get<ComboBox>("m_savedViewComboBox");
		Assert.Equal(new[] { "Entrance", "Lobby", "Offices" }, savedViews.Items.Cast<object>().Select(item => item.ToString()));
		// The lowercase "lobby" passed in still selects "Lobby", so the name is matched without
		// regard to case.
		Assert.Equal("Lobby", savedViews.Text);
		Assert.True(Get<IconToggle>("m_modelToggle").Toggled);
		Assert.True(Get<IconToggle>("m_modelToggle").Enabled);
		// Starting the tool sets HasInputFocus on the tool settings window through
		// mdlWindow_setInputFocus.
		Assert.Equal(1, Module1.mdlDialog_getToolSettings()->HasInputFocus);
		Assert.Equal("Apply Saved View > Identify view", output.ToString().Trim());
	}

	[Fact]
	public void ToolForAFileTurnsTheModelToggleOffAndDisablesIt()
	{
		*Flags = 1 << 9;
		Start("Lobby", "Plans.dgn", true);

		Assert.False(Get<IconToggle>("m_modelToggle").Toggled);
		Assert.False(Get<IconToggle>("m_modelToggle").Enabled);
	}

	[Fact]
	public void TogglesShowAndWriteTheirPreferenceBits()
	{
		// Listed in bit order: the loop pairs toggle i with bit 4 + i, from camera position at bit
		// 4 to model at bit 9.
		string[] toggles = { "m_cameraPositionToggle", "m_viewAttributesToggle", "m_levelsToggle", "m_referenceSettingsToggle", "m_clipVolumeToggle", "m_modelToggle" };
		// Bits 6, 8 and 9 turn on the levels, clip volume and model toggles; the other three start
		// off.
		const int shown = 1 << 6 | 1 << 8 | 1 << 9;
		*Flags = shown;
		Start("", "Plans.dgn");

		for (int i = 0, bit = 4; i < toggles.Length; ++i, ++bit)
		{
			IconToggle toggle = Get<IconToggle>(toggles[i]);
			bool set = 0 != (shown >> bit & 1);
			Assert.Equal(set, toggle.Toggled);
			toggle.Toggled = !set;
			// Flipping a toggle must flip exactly its bit, read straight back from the live block.
			Assert.Equal(!set, 0 != (*Flags >> bit & 1));
		}
	}

	[Fact]
	public void WindowToggleAndModesFollowThePreferences()
	{
		*WindowFlag = 1;
		*Flags = 4;
		Start("", "Plans.dgn");
		ComboBox windowModes = Get<ComboBox>("m_windowOptionsDropDown");
		// The low four bits hold the window mode: value 4 shows as index 2, and the flag at 4
		// enables the dropdown.
		Assert.Equal(2, windowModes.SelectedIndex);
		Assert.True(windowModes.Enabled);

		Get<IconToggle>("m_windowToggle").Toggled = false;
		Assert.Equal(0, *WindowFlag);
		Assert.False(windowModes.Enabled);

		// Choosing a mode writes it even while the dropdown is disabled: index 1 stores 3.
		windowModes.SelectedIndex = 1;
		Assert.Equal(3, *Flags & 15);
		windowModes.SelectedIndex = 0;
		*Flags |= 1 << 5;
		int visibleChanges = 0;
		m_form.VisibleChanged += delegate { ++visibleChanges; };
		// Bit 5, the view attributes bit, is set behind the form; hiding and showing it again must
		// reread the block, keeping mode index 0 and turning the toggle on.
		m_form.Hide();
		m_form.Show();
		Assert.Equal(2, visibleChanges);
		Assert.Equal(0, windowModes.SelectedIndex);
		Assert.True(Get<IconToggle>("m_viewAttributesToggle").Toggled);
	}

	[Fact]
	public void NamedViewIsSelectedElseTheFirstElseNone()
	{
		// "Atrium" is not a saved view of Plans.dgn, so the first view is chosen, as for an empty
		// name; an unknown file leaves nothing selected.
		Start("Atrium", "Plans.dgn");
		Assert.Equal("Entrance", Get<ComboBox>("m_savedViewComboBox").Text);
		m_form.Dispose();
		Start("", "Plans.dgn");
		Assert.Equal("Entrance", Get<ComboBox>("m_savedViewComboBox").Text);
		m_form.Dispose();
		Start("Lobby", "Nowhere.dgn");
		Assert.Equal(-1, Get<ComboBox>("m_savedViewComboBox").SelectedIndex);
	}

	[Fact]
	public void ChoosingAViewAndApplyToAllChangeTheSettings()
	{
		Start("Lobby", "Plans.dgn");
		// Index 2 is "Offices"; both choices are read back through the settings field and
		// GetApplyAllFlag.
		Get<ComboBox>("m_savedViewComboBox").SelectedIndex = 2;
		Get<CheckBox>("m_applyAllCheckBox").CheckState = CheckState.Checked;

		Assert.Equal("Offices", Get<ApplySavedViewSettings>("m_applySettings").savedViewName);
		Assert.True(m_form.GetApplyAllFlag());
	}

	[Fact]
	public void MissingStringKeyIsMarked()
	{
		// An unknown key comes back wrapped in XX markers instead of throwing.
		Assert.Equal("XX-NoSuchKey-XX", SavedViewApplyForm.GetLocalizedString("NoSuchKey"));
	}
}

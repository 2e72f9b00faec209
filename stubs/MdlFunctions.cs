// Stand-in for the host's native MDL functions that the add-in calls as Module1 members.
// Compiled into the add-in (see src/NamedViewTool.csproj); everything else of the host is in stubs/.
using System;

namespace Bentley.Geometry { }
namespace Bentley.MicroStation.Interop { }
namespace Bentley.DesignExplorer.ElementExplorer { }

internal partial class Module1
{
	private static unsafe namedVwUserPrefs* s_namedViewUserPrefs;
	private static unsafe mswindow* s_toolSettingsWindow;

	/// <summary>The one named view user preferences block of the session.</summary>
	internal static unsafe namedVwUserPrefs* mdlView_getNamedViewUserPrefs()
	{
		if (null == s_namedViewUserPrefs)
			s_namedViewUserPrefs = (namedVwUserPrefs*)AllocZeroed(sizeof(namedVwUserPrefs));
		return s_namedViewUserPrefs;
	}

	/// <summary>The tool settings window.</summary>
	internal static unsafe mswindow* mdlDialog_getToolSettings()
	{
		if (null == s_toolSettingsWindow)
			s_toolSettingsWindow = (mswindow*)AllocZeroed(sizeof(mswindow));
		return s_toolSettingsWindow;
	}

	internal static unsafe void mdlWindow_setInputFocus(mswindow* window, int hasFocus, int flags)
	{
		window->HasInputFocus = hasFocus;
	}

	/// <summary>Shows a message of the add-in's resources in the field of the status bar: prints it.</summary>
	internal static void mdlOutput_rscPrintf(int field, uint rscFile, int listId, int stringNumber)
	{
		Console.WriteLine(SavedViewApplyForm.GetLocalizedString("Message" + listId + "_" + stringNumber));
	}

	internal static unsafe int msDgnFile_release(Bentley.DgnFile* dgnFile)
	{
		return --dgnFile->ReferenceCount;
	}

	private static unsafe void* AllocZeroed(int size)
	{
		void* memory = OperatorNew((uint)size);
		ZeroMemory(memory, (uint)size);
		return memory;
	}
}

/*
 * Builds one native tool-manager block per session and constructs saved-view apply tools in memory
 * the caller supplies. Managed objects are kept in the native blocks through slots at fixed byte
 * offsets, and GetRegionList reads the region enumerator back out of its slot. Each block is
 * zeroed before any field is written, so fields nobody sets read as zero or null.
 * CopyToNativeWString writes managed text into the native string layout, using the inline buffer
 * when it fits and a heap buffer otherwise.
 */
using System;
using System.Collections.Generic;
using Bentley.DesignLinks;

internal partial class Module1
{
	private const uint NamedViewToolManagerSize = 1200;
	private const int RegionListOffset = 1076;
	private const int ProjectHandlerOffset = 1080;

	private const int WStringLengthOffset = 20;

	private static unsafe NamedViewToolManager* s_namedViewToolManager;

	/*----------------------------------------------------------------------+
	| NamedViewToolManager
	+----------------------------------------------------------------------*/
	internal static unsafe NamedViewToolManager* GetNamedViewToolManager()
	{
		// The block is built once, and every later call returns the cached pointer.
		if (null != s_namedViewToolManager)
			return s_namedViewToolManager;

		NamedViewToolManager* manager = (NamedViewToolManager*)OperatorNew(NamedViewToolManagerSize);
		ZeroMemory(manager, NamedViewToolManagerSize);

		AllocNodeSlot(ActiveNodeSlot(manager), null);
		AllocPickerSlot(ProjectIndexPickerSlot(manager), null);
		AllocRegionEnumSlot(RegionListSlot(manager), null);

		// Clear the selection whenever the active project changes.
		ProjectChangeListener listener = new ProjectChangeListener();
		// The listener is stored in the block's handler slot and also registered with the Design
		// Links manager.
		AllocProjectHandlerSlot((HandlerGcSlot*)((byte*)manager + ProjectHandlerOffset), listener);
		Bentley.DesignLinks.DesignLinks.GetManager().AddProjectChangeHandler(listener);

		// The pointer is cached only after every slot has been filled.
		s_namedViewToolManager = manager;
		return manager;
	}

	private static unsafe RegionEnumGcSlot* RegionListSlot(NamedViewToolManager* manager)
	{
		return (RegionEnumGcSlot*)((byte*)manager + RegionListOffset);
	}

	/// <summary>
	/// The saved views of the source, as the native list reads them.
	/// </summary>
	internal static unsafe IEnumerator<IRegionLink> GetRegionList(NamedViewToolManager* manager)
	{
		// Returns null if the slot's target is null, and the cast throws if the target is another
		// type.
		return (IEnumerator<IRegionLink>)HandleAt(RegionListSlot(manager)).Target;
	}

	/*----------------------------------------------------------------------+
	| ApplySavedViewTool
	+----------------------------------------------------------------------*/
	internal static unsafe ApplySavedViewTool* ConstructApplySavedViewTool(ApplySavedViewTool* memory, int commandId, int taskId, Bentley.WString* viewName, Bentley.WString* fileName, ToolCreateType createType)
	{
		byte* data = (byte*)memory;
		ZeroMemory(memory, ApplySavedViewToolSize);

		Bentley.Ustn.MstnElementSetTool* baseTool = (Bentley.Ustn.MstnElementSetTool*)memory;
		baseTool->CommandId = commandId;
		baseTool->TaskId = taskId;

		AllocApplyFormSlot((ApplyFormGcSlot*)(data + ApplyFormOffset));
		CopyToNativeWString((NativeWString*)(data + ApplyViewNameOffset), viewName);
		CopyToNativeWString((NativeWString*)(data + ApplyFileNameOffset), fileName);
		*(ToolCreateType*)(data + ApplyOptionsOffset) = createType;
		return memory;
	}

	/*----------------------------------------------------------------------+
	| Native helpers
	+----------------------------------------------------------------------*/
	internal static string GetResourceString(int stringId)
	{
		return SavedViewApplyForm.GetLocalizedString("String" + stringId);
	}

	private static unsafe void CopyToNativeWString(NativeWString* target, Bentley.WString* source)
	{
		byte* data = (byte*)target;
		string text = new string(source->Buffer);
		// For a text of length n, capacity is max(n, local capacity - 1). So n below the local
		// capacity keeps the inline buffer, and n at or above it gives a heap buffer of n + 1
		// chars.
		uint capacity = Math.Max((uint)text.Length, WStringLocalCapacity - 1);

		char* buffer = (char*)(data + WStringBufferOffset);
		if (WStringLocalCapacity <= capacity)
		{
			buffer = (char*)OperatorNew((capacity + 1) * sizeof(char));
			*(char**)(data + WStringBufferOffset) = buffer;
		}

		for (int i = 0; i < text.Length; ++i)
			buffer[i] = text[i];
		// The terminator at index n fits because either buffer holds capacity + 1 chars, and
		// capacity is at least n.
		buffer[text.Length] = '\0';

		*(uint*)(data + WStringLengthOffset) = (uint)text.Length;
		*(uint*)(data + WStringCapacityOffset) = capacity;
	}

	private static unsafe void ZeroMemory(void* memory, uint size)
	{
		for (uint i = 0; i < size; ++i)
			((byte*)memory)[i] = 0;
	}
}

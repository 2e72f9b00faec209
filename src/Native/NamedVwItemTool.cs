/*
 * Lets native named-view tool code reach managed objects and fields of native structures through
 * fixed byte offsets. Managed objects such as link tree nodes, pickers, region enumerators and
 * forms are kept in 32-bit slots that hold GCHandle values, and the Alloc, Set, Get and Free
 * helpers must be used in that order on each slot. Selecting a link tree node updates the
 * active-node slot and the source type, and SetSource rebuilds the region-link enumerator from
 * that node. The apply-saved-view tool is allocated with malloc, constructed in place and then
 * shows a SavedViewApplyForm.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using Bentley.DesignExplorer.ElementExplorer;
using Bentley.DesignLinks;
using Bentley.DesignLinks.Adapter;

internal partial class Module1
{
	/// <summary>
	/// Byte layout of a ScopedString: a null-flag byte, a handle slot holding the managed string,
	/// and two cached pointers for its ANSI and Unicode copies.
	/// </summary>
	private const int ScopedStringNullFlagOffset = 4;
	private const int ScopedStringValueOffset = 8;
	private const int ScopedStringAnsiOffset = 12;
	private const int ScopedStringUnicodeOffset = 20;

	/// <summary>
	/// Field offsets inside a NamedViewToolManager; offset 0 holds the current SourceType, which
	/// SetSource and GetNodePathKey read directly.
	/// </summary>
	private const int CreateMethodOffset = 1068;
	private const int ClipOptionsOffset = 1072;
	private const int ActiveProjectNodeOffset = 1188;
	private const int ProjectIndexPickerOffset = 1196;

	/// <summary>
	/// Offsets of the link handle slot inside row data and inside a LinkTreeCreateRowListener.
	/// </summary>
	private const int RowDataLinkOffset = 176;
	private const int RowListenerLinkOffset = 4;

	/// <summary>
	/// Offsets inside an ApplySavedViewTool. The size of 320 bytes covers the last field, at offset
	/// 316, plus its 4 bytes.
	/// </summary>
	private const int ApplyFormOffset = 256;
	private const int ApplyViewNameOffset = 260;
	private const int ApplyFileNameOffset = 288;
	private const int ApplyOptionsOffset = 316;
	private const uint ApplySavedViewToolSize = 320;
	private const int ApplySavedViewCommand = 50724864;
	private const int NamedViewTaskId = 17;

	/// <summary>
	/// Layout of a native wide string with a local buffer: the chars or a heap pointer at offset 4,
	/// and the capacity at offset 24.
	/// </summary>
	private const int WStringBufferOffset = 4;
	private const int WStringCapacityOffset = 24;
	private const uint WStringLocalCapacity = 8;

	public static unsafe void SetSource(NamedViewToolManager* manager, NamedViewToolManager.SourceType source, [MarshalAs(UnmanagedType.U1)] bool forceRefresh)
	{
		// The manager's first field is the source type.
		NamedViewToolManager.SourceType* currentSource = (NamedViewToolManager.SourceType*)manager;
		// Returning early avoids rebuilding the region list when nothing changed; forceRefresh
		// bypasses this check.
		if (source == *currentSource && !forceRefresh)
			return;

		*currentSource = source;

		// Refresh the saved views from the active node.
		RegionEnumGcSlot* regionSlot = RegionListSlot(manager);
		// FreeHandleAt needs a live handle already in the slot, because HandleAt cannot rebuild a
		// handle from zero. The slot must therefore have been allocated before the first call.
		FreeRegionEnumSlot(regionSlot);
		// Stores a fresh handle to the enumerator from the active node. If there is no active
		// node, the handle targets null.
		AllocRegionEnumSlot(regionSlot, CollectRegionLinks(manager, GetNodeSlot(ActiveNodeSlot(manager))));
	}

	public static unsafe void SetSource(NamedViewToolManager* manager, NamedViewToolManager.SourceType source)
	{
		SetSource(manager, source, false);
	}

	public static unsafe NamedViewRowData* GetRowData(listRow* row)
	{
		// AppData may be null for rows that have no named-view data; callers check for that.
		return (NamedViewRowData*)row->AppData;
	}

	[DllImport("msvcrt", EntryPoint = "malloc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* OperatorNew(uint size);

	[DllImport("msvcrt", EntryPoint = "free", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void OperatorDelete(void* memory);

	/// <summary>
	/// Slots hold a handle as a 32-bit int, so every slot helper reads and writes exactly four
	/// bytes.
	/// </summary>
	private static unsafe GCHandle HandleAt(void* slot)
	{
		return GCHandle.FromIntPtr(new IntPtr(*(int*)slot));
	}

	/// <summary>
	/// Overwrites the slot without freeing what it held, so the slot must be empty or already
	/// freed.
	/// </summary>
	private static unsafe void StoreNewHandle(void* slot, object target)
	{
		*(int*)slot = (int)GCHandle.ToIntPtr(GCHandle.Alloc(target));
	}

	private static unsafe void FreeHandleAt(void* slot)
	{
		GCHandle handle = HandleAt(slot);
		// Setting the slot to zero after Free marks it as empty for the next StoreNewHandle.
		handle.Free();
		*(int*)slot = 0;
	}

	/*----------------------------------------------------------------------+
	| ScopedString
	+----------------------------------------------------------------------*/
	internal static unsafe IntPtr GetAnsiStringPointer(Bentley.Interop.ScopedString* scopedString)
	{
		byte* data = (byte*)scopedString;
		// A non-zero flag byte means the ScopedString represents null.
		if (*(data + ScopedStringNullFlagOffset) != 0)
			return IntPtr.Zero;

		// The ANSI copy is made once, on first request, and cached at offset 12. Later calls
		// return the same pointer even if the managed string has since been changed through its
		// handle.
		if (IntPtr.Zero == *(IntPtr*)(data + ScopedStringAnsiOffset))
		{
			*(IntPtr*)(data + ScopedStringAnsiOffset) = Marshal.StringToHGlobalAnsi(GetGcHandleString((GcHandleSlot*)(data + ScopedStringValueOffset)));
		}

		return *(IntPtr*)(data + ScopedStringAnsiOffset);
	}

	internal static unsafe sbyte* GetAnsiString(Bentley.Interop.ScopedString* scopedString)
	{
		// Checks the null flag here too, so a null ScopedString yields a null sbyte pointer rather
		// than a converted zero pointer.
		if (*((byte*)scopedString + ScopedStringNullFlagOffset) != 0)
			return null;

		return (sbyte*)GetAnsiStringPointer(scopedString).ToPointer();
	}

	internal static unsafe char* GetUnicodeStringPointer(Bentley.Interop.ScopedString* scopedString)
	{
		byte* data = (byte*)scopedString;
		if (*(data + ScopedStringNullFlagOffset) != 0)
			return null;

		// Like the ANSI path, the Unicode copy is created lazily with StringToHGlobalUni and
		// cached at offset 20.
		if (IntPtr.Zero == *(IntPtr*)(data + ScopedStringUnicodeOffset))
		{
			*(IntPtr*)(data + ScopedStringUnicodeOffset) = Marshal.StringToHGlobalUni(GetGcHandleString((GcHandleSlot*)(data + ScopedStringValueOffset)));
		}

		return (char*)*(IntPtr*)(data + ScopedStringUnicodeOffset);
	}

	/*----------------------------------------------------------------------+
	| NamedViewToolManager settings
	+----------------------------------------------------------------------*/
	internal static unsafe void SetCreateMethod(NamedViewToolManager* manager, NamedViewToolManager.CreateMethod method)
	{
		*(int*)((byte*)manager + CreateMethodOffset) = (int)method;
	}

	internal static unsafe void SetClipOptions(NamedViewToolManager* manager, NamedViewToolManager.ClipOptions clipOption)
	{
		*(int*)((byte*)manager + ClipOptionsOffset) = (int)clipOption;
	}

	/*----------------------------------------------------------------------+
	| EmptyViewListBuilder::AcceptRow
	+----------------------------------------------------------------------*/
	internal static unsafe int IsRowVisible(EmptyViewListBuilder* builder, rawitemhdr* row)
	{
		// Every row is accepted, so an empty-view list builder filters nothing.
		return 1;
	}

	/*----------------------------------------------------------------------+
	| LinkTreeCreateRowListener
	+----------------------------------------------------------------------*/
	internal static unsafe void OnCreateRow(LinkTreeCreateRowListener* listener, listRow* row)
	{
		NamedViewRowData* rowData = GetRowData(row);
		if (null == rowData)
			return;

		// Retargets the row's existing handle to the listener's link. The row-data slot must
		// already hold an allocated handle, and rows without data are skipped by the check above.
		SetRowLink((LinkGcSlot*)((byte*)rowData + RowDataLinkOffset), (LinkGcSlot*)((byte*)listener + RowListenerLinkOffset));
	}

	/*----------------------------------------------------------------------+
	| NamedViewToolManager link tree
	+----------------------------------------------------------------------*/
	private static unsafe NodeGcSlot* ActiveNodeSlot(NamedViewToolManager* manager)
	{
		// These slot accessors only compute addresses; the handles inside must be allocated
		// elsewhere before Get or Set is used.
		return (NodeGcSlot*)((byte*)manager + ActiveProjectNodeOffset);
	}

	private static unsafe PickerGcSlot* ProjectIndexPickerSlot(NamedViewToolManager* manager)
	{
		return (PickerGcSlot*)((byte*)manager + ProjectIndexPickerOffset);
	}

	internal static unsafe void SelectLinkNode(NamedViewToolManager* manager, ILinkTreeNode treeNode)
	{
		// A null node means deselect: the active node is cleared and the source becomes NONE.
		if (null == treeNode)
		{ // Clear the selection.
			ClearLinkTreeNode(manager);
			return;
		}

		ILinkTreeNode activeNode = GetNodeSlot(ActiveNodeSlot(manager));
		if (null == activeNode)
		{
			// With no previous node, SetSource is not forced, so the list is rebuilt only if the
			// source was not already LINK_TREE.
			SetNodeSlot(ActiveNodeSlot(manager), treeNode);
			SetSource(manager, NamedViewToolManager.SourceType.LINK_TREE);
			return;
		}

		// Path keys are non-empty only while the source is LINK_TREE; under any other source both
		// keys are empty and compare equal, so nothing changes.
		string previousPath = GetNodePathKey(manager, activeNode);
		string currentPath = GetNodePathKey(manager, treeNode);

		// For example, tree "P" with paths "/A" and "/B" gives keys "P/A" and "P/B"; they differ,
		// so the new node is stored and the list is forcibly refreshed.
		if (0 != string.Compare(previousPath, currentPath))
		{
			SetNodeSlot(ActiveNodeSlot(manager), treeNode);
			SetSource(manager, NamedViewToolManager.SourceType.LINK_TREE, true);	// Force a refresh of the data.
		}
	}

	internal static unsafe IEnumerator<IRegionLink> CollectRegionLinks(NamedViewToolManager* manager, ILinkTreeNode node)
	{
		// The node argument only gates the walk; the walk itself starts from the node held in the
		// active-node slot, which is the same node when called from SetSource.
		if (null == node)
			return null;

		LinkTreeTransformer linkTransformer = new LinkTreeTransformer();
		NamedViewLinkCollector linkCollector = new NamedViewLinkCollector();

		VirtualFolderHandler virtualFolderHandler = new VirtualFolderHandler();

		// The first template sends every IRegionLink to the collector; the second lets the walk
		// descend through virtual folders.
		linkTransformer.AddTemplate(new LinkTypeSelector(typeof(IRegionLink)), linkCollector);
		linkTransformer.AddTemplate(virtualFolderHandler, virtualFolderHandler);

		// Walk the entire tree of the active project node.
		linkTransformer.ApplyAll(GetNodeSlot(ActiveNodeSlot(manager)), null, null);

		return linkCollector.Regions;
	}

	internal static unsafe void ShowDesignLinksPicker(NamedViewToolManager* manager)
	{
		NamedViewLinkTreeCreator linkTreeCreator = new NamedViewLinkTreeCreator();

		DesignLinksPicker myPicker = new DesignLinksPicker(linkTreeCreator.LinkTree);
		myPicker.TreeNodeSelected += new OnSelectTreeNode(linkTreeCreator.OnTreeNodeSelected);

		// A non-zero result is treated as failure: the popup is closed and the picker is not kept.
		if (0 != myPicker.OpenProjectIndexPopup(0, DesignLinksPickType.SingleNode, DesignLinksPickTree.PrimaryTree, DesignLinksShowNodeType.AllNodes, false))
		{
			myPicker.CloseProjectIndexPopup();
			return;
		}

		// Keeping the picker in the manager's slot keeps it alive through the handle until
		// CloseDesignLinksPopups clears it.
		SetPickerSlot(ProjectIndexPickerSlot(manager), myPicker);
	}

	internal static unsafe void CloseDesignLinksPopups(NamedViewToolManager* manager)
	{
		PickerGcSlot* pickerSlot = ProjectIndexPickerSlot(manager);
		// Nothing is done when no picker is stored.
		if (null != GetPickerSlot(pickerSlot))
		{
			GetBookmarksPickerSlot(pickerSlot).CloseProjectIndexPopup();
			GetBookmarksPickerSlot(pickerSlot).CloseBookmarksPopup();
			// Clears only the target; the handle itself stays allocated in the slot.
			SetPickerSlot(pickerSlot, null);
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool HasLinkTreeNode(NamedViewToolManager* manager)
	{
		return null != GetNodeSlot(ActiveNodeSlot(manager));
	}

	internal static unsafe void ClearLinkTreeNode(NamedViewToolManager* manager)
	{
		SetNodeSlot(ActiveNodeSlot(manager), null);
		// Not forced, so the region list is rebuilt only if the source was not already NONE.
		SetSource(manager, NamedViewToolManager.SourceType.NONE);
	}

	internal static unsafe string GetNodePathKey(NamedViewToolManager* manager, ILinkTreeNode treeNode)
	{
		if (NamedViewToolManager.SourceType.LINK_TREE == *(NamedViewToolManager.SourceType*)manager && null != treeNode)
		{
			// The key joins the tree name and the node path with no separator.
			return treeNode.GetTree().GetName() + treeNode.GetPathName();
		}

		return string.Empty;
	}

	internal static unsafe void RefreshSourceType(NamedViewToolManager* manager)
	{
		if (null != GetNodeSlot(ActiveNodeSlot(manager)))
			SetSource(manager, NamedViewToolManager.SourceType.LINK_TREE);
		else
			SetSource(manager, NamedViewToolManager.SourceType.NONE);
	}

	internal static unsafe void SelectLinkNodeByPath(NamedViewToolManager* manager, sbyte* path)
	{
		ILinkTree linkTree = null;
		ILinkManager linkManager = Bentley.DesignLinks.DesignLinks.GetManager();

		// A return of zero is taken as success; otherwise, or when no node matches the path, the
		// selection is left unchanged.
		if (0 == linkManager.ReadActiveProjectLinkTree(ref linkTree, true))
		{
			ILinkTreeNode treeNode = linkTree.FindNode(new string(path), false);

			if (null != treeNode)
				SelectLinkNode(manager, treeNode);
		}
	}

	/*----------------------------------------------------------------------+
	| Managed handle slots
	+----------------------------------------------------------------------*/
	[System.Diagnostics.DebuggerStepThrough]
	internal static unsafe GcHandleSlot* AllocGcHandle(GcHandleSlot* slot)
	{
		// Each Alloc helper creates a new normal handle, which keeps its target alive until the
		// matching Free helper runs.
		StoreNewHandle(slot, null);
		return slot;
	}

	[System.Diagnostics.DebuggerStepThrough]
	internal static unsafe void FreeGcHandle(GcHandleSlot* slot)
	{
		FreeHandleAt(slot);
	}

	[System.Diagnostics.DebuggerStepThrough]
	internal static unsafe GcHandleSlot* SetGcHandleString(GcHandleSlot* slot, string value)
	{
		// Set helpers retarget the existing handle instead of allocating a new one, so the slot
		// must already be allocated.
		GCHandle handle = HandleAt(slot);
		handle.Target = value;
		return slot;
	}

	internal static unsafe string GetGcHandleString(GcHandleSlot* slot)
	{
		return (string)HandleAt(slot).Target;
	}

	[System.Diagnostics.DebuggerStepThrough]
	internal static unsafe LinkGcSlot* AllocNullLinkSlot(LinkGcSlot* slot)
	{
		StoreNewHandle(slot, null);
		return slot;
	}

	internal static unsafe LinkGcSlot* CopyLinkSlot(LinkGcSlot* target, LinkGcSlot* source)
	{
		// The target gets its own new handle to the same object, so the two slots must later be
		// freed independently.
		StoreNewHandle(target, HandleAt(source).Target);
		return target;
	}

	[System.Diagnostics.DebuggerStepThrough]
	internal static unsafe void FreeLinkSlot(LinkGcSlot* slot)
	{
		FreeHandleAt(slot);
	}

	internal static unsafe LinkGcSlot* SetRowLink(LinkGcSlot* target, LinkGcSlot* source)
	{
		GCHandle handle = HandleAt(target);
		handle.Target = GetRowLink(source);
		return target;
	}

	internal static unsafe ILink GetRowLink(LinkGcSlot* slot)
	{
		return (ILink)HandleAt(slot).Target;
	}

	internal static unsafe NodeGcSlot* AllocNodeSlot(NodeGcSlot* slot, ILinkTreeNode node)
	{
		StoreNewHandle(slot, node);
		return slot;
	}

	[System.Diagnostics.DebuggerStepThrough]
	internal static unsafe void FreeNodeSlot(NodeGcSlot* slot)
	{
		FreeHandleAt(slot);
	}

	[System.Diagnostics.DebuggerStepThrough]
	internal static unsafe NodeGcSlot* SetNodeSlot(NodeGcSlot* slot, ILinkTreeNode node)
	{
		GCHandle handle = HandleAt(slot);
		handle.Target = node;
		return slot;
	}

	internal static unsafe ILinkTreeNode GetNodeSlot(NodeGcSlot* slot)
	{
		return (ILinkTreeNode)HandleAt(slot).Target;
	}

	internal static unsafe HandlerGcSlot* AllocProjectHandlerSlot(HandlerGcSlot* slot, IProjectChangeHandler handler)
	{
		StoreNewHandle(slot, handler);
		return slot;
	}

	[System.Diagnostics.DebuggerStepThrough]
	internal static unsafe void FreeProjectHandlerSlot(HandlerGcSlot* slot)
	{
		FreeHandleAt(slot);
	}

	[System.Diagnostics.DebuggerStepThrough]
	internal static unsafe HandlerGcSlot* SetProjectHandlerSlot(HandlerGcSlot* slot, IProjectChangeHandler handler)
	{
		GCHandle handle = HandleAt(slot);
		handle.Target = handler;
		return slot;
	}

	internal static unsafe IProjectChangeHandler GetProjectHandlerSlot(HandlerGcSlot* slot)
	{
		return (IProjectChangeHandler)HandleAt(slot).Target;
	}

	internal static unsafe PickerGcSlot* AllocPickerSlot(PickerGcSlot* slot, DesignLinksPicker picker)
	{
		StoreNewHandle(slot, picker);
		return slot;
	}

	[System.Diagnostics.DebuggerStepThrough]
	internal static unsafe void FreePickerSlot(PickerGcSlot* slot)
	{
		FreeHandleAt(slot);
	}

	[System.Diagnostics.DebuggerStepThrough]
	internal static unsafe PickerGcSlot* SetPickerSlot(PickerGcSlot* slot, DesignLinksPicker picker)
	{
		GCHandle handle = HandleAt(slot);
		handle.Target = picker;
		return slot;
	}

	internal static unsafe DesignLinksPicker GetPickerSlot(PickerGcSlot* slot)
	{
		return (DesignLinksPicker)HandleAt(slot).Target;
	}

	/// <summary>
	/// Reads the same slot as GetPickerSlot; the stored picker serves both the project-index and
	/// the bookmarks popups.
	/// </summary>
	internal static unsafe DesignLinksPicker GetBookmarksPickerSlot(PickerGcSlot* slot)
	{
		return (DesignLinksPicker)HandleAt(slot).Target;
	}

	internal static unsafe RegionGcSlot* AllocRegionSlot(RegionGcSlot* slot, IRegionLink regionLink)
	{
		StoreNewHandle(slot, regionLink);
		return slot;
	}

	internal static unsafe RegionEnumGcSlot* AllocRegionEnumSlot(RegionEnumGcSlot* slot, IEnumerator<IRegionLink> regions)
	{
		StoreNewHandle(slot, regions);
		return slot;
	}

	[System.Diagnostics.DebuggerStepThrough]
	internal static unsafe void FreeRegionEnumSlot(RegionEnumGcSlot* slot)
	{
		FreeHandleAt(slot);
	}

	[System.Diagnostics.DebuggerStepThrough]
	internal static unsafe ApplyFormGcSlot* AllocApplyFormSlot(ApplyFormGcSlot* slot)
	{
		StoreNewHandle(slot, null);
		return slot;
	}

	[System.Diagnostics.DebuggerStepThrough]
	internal static unsafe void FreeApplyFormSlot(ApplyFormGcSlot* slot)
	{
		FreeHandleAt(slot);
	}

	[System.Diagnostics.DebuggerStepThrough]
	internal static unsafe ApplyFormGcSlot* SetApplyForm(ApplyFormGcSlot* slot, SavedViewApplyForm form)
	{
		GCHandle handle = HandleAt(slot);
		handle.Target = form;
		return slot;
	}

	internal static unsafe SavedViewApplyForm GetApplyForm(ApplyFormGcSlot* slot)
	{
		return (SavedViewApplyForm)HandleAt(slot).Target;
	}

	internal static unsafe SavedViewApplyForm GetApplyFormInstance(ApplyFormGcSlot* slot)
	{
		return (SavedViewApplyForm)HandleAt(slot).Target;
	}

	/*----------------------------------------------------------------------+
	| ApplySavedViewTool
	+----------------------------------------------------------------------*/
	internal static unsafe int AllowElementSelection(ApplySavedViewTool* tool, Bentley.Ustn.Element.EditElemHandle* element)
	{
		// Zero here means no element is accepted for selection.
		return 0;
	}

	internal static unsafe void PrintApplyPrompt(ApplySavedViewTool* tool)
	{
		mdlOutput_rscPrintf(2, 0u, 1, 31);
	}

	internal static unsafe void ShowApplySavedViewForm(ApplySavedViewTool* tool)
	{
		byte* data = (byte*)tool;
		// Both names are read through the inline-or-heap rule of GetNativeWStringPointer; new
		// string copies the chars up to the terminating null.
		char* fileName = GetNativeWStringPointer((NativeWString*)(data + ApplyFileNameOffset));
		char* viewName = GetNativeWStringPointer((NativeWString*)(data + ApplyViewNameOffset));
		ApplyFormGcSlot* formSlot = (ApplyFormGcSlot*)(data + ApplyFormOffset);

		// The form slot at offset 256 must already hold an allocated handle, since SetApplyForm
		// only retargets it.
		SetApplyForm(formSlot, new SavedViewApplyForm(new string(viewName), new string(fileName)));

		GetApplyFormInstance(formSlot).AttachToToolSettings(null);

		// Tools created for a file (ApplyOptions) always have the apply-model option unchecked and
		// disabled.
		if (ToolCreateType.ApplyOptions == *(ToolCreateType*)(data + ApplyOptionsOffset))
		{
			GetApplyFormInstance(formSlot).SetApplyModel(false);
			GetApplyFormInstance(formSlot).DisableApplyModel();
		}

		GetApplyFormInstance(formSlot).SetFocus();
	}

	internal static unsafe Bentley.Ustn.MstnElementSetTool* CreateApplySavedViewTool(Bentley.WString* viewName, Bentley.WString* fileName)
	{
		// The two factories differ only in the ToolCreateType they pass, which
		// ShowApplySavedViewForm reads back at offset 316.
		return NewApplySavedViewTool(viewName, fileName, ToolCreateType.ToolSettings);
	}

	internal static unsafe Bentley.Ustn.MstnElementSetTool* CreateApplySavedViewToolForFile(Bentley.WString* viewName, Bentley.WString* fileName)
	{
		return NewApplySavedViewTool(viewName, fileName, ToolCreateType.ApplyOptions);
	}

	private static unsafe Bentley.Ustn.MstnElementSetTool* NewApplySavedViewTool(Bentley.WString* viewName, Bentley.WString* fileName, ToolCreateType createType)
	{
		// Raw memory comes from malloc; on allocation failure the factory returns null instead of
		// throwing.
		ApplySavedViewTool* memory = (ApplySavedViewTool*)OperatorNew(ApplySavedViewToolSize);
		if (null == memory)
			return null;

		// If the in-place constructor throws, the finally block frees the block. On success,
		// ownership passes to the caller with the returned pointer.
		bool constructed = false;
		try
		{
			ApplySavedViewTool* applyTool = ConstructApplySavedViewTool(memory, ApplySavedViewCommand, NamedViewTaskId, viewName, fileName, createType);
			constructed = true;
			return (Bentley.Ustn.MstnElementSetTool*)applyTool;
		}
		finally
		{
			if (!constructed)
				OperatorDelete(memory);
		}
	}

	/*----------------------------------------------------------------------+
	| Native helpers
	+----------------------------------------------------------------------*/
	internal static unsafe Bentley.Ustn.INamedView* GetNamedViewHandle(Bentley.NamedViewPtr* namedViewPtr)
	{
		// The smart pointer's first field is the raw INamedView pointer; no reference count is
		// changed.
		return *(Bentley.Ustn.INamedView**)namedViewPtr;
	}

	internal static unsafe void ReleaseFindUsesHandle(NamedViewFindUsesHelper* helper)
	{
		// The helper's first field is a DgnFile pointer. It is released when non-null, but the
		// field is not zeroed.
		Bentley.DgnFile* dgnFile = *(Bentley.DgnFile**)helper;
		if (null != dgnFile)
			msDgnFile_release(dgnFile);
	}

	internal static unsafe char* GetNativeWStringPointer(NativeWString* value)
	{
		byte* data = (byte*)value;
		// Capacity of 8 or more means the chars live on the heap and offset 4 holds a pointer to
		// them. For example, capacity 15 follows the pointer, while capacity 7 returns the inline
		// buffer at offset 4 itself.
		if (WStringLocalCapacity <= *(uint*)(data + WStringCapacityOffset))
			return *(char**)(data + WStringBufferOffset);

		return (char*)(data + WStringBufferOffset);
	}
}

using System.Runtime.InteropServices;

/*----------------------------------------------------------------------+
| Native classes of the tool, as the managed side sees them: blocks of
| the native size, reached at the byte offsets kept in Module1.
+----------------------------------------------------------------------*/
[StructLayout(LayoutKind.Sequential, Size = 1200)]
internal struct NamedViewToolManager
{
	/// <summary>
	/// Read as a 4-byte int at offset 0 of the manager block.
	/// </summary>
	internal enum SourceType
	{
		NONE = 0,
		LINK_TREE = 1,
	}

	internal enum CreateMethod { }

	internal enum ClipOptions { }
}

internal enum ToolCreateType
{
	ToolSettings = 0,
	ApplyOptions = 1,
}

/// <summary>
/// The link slot at offset 176 is the last 4 of these 180 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 180)]
internal struct NamedViewRowData { }

/// <summary>
/// The region slot at offset 4 fills the second half of these 8 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct LinkTreeCreateRowListener { }

internal struct EmptyViewListBuilder { }

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct NamedViewFindUsesHelper { }

/// <summary>
/// The apply form's slot is at offset 256, inside these 320 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 320)]
internal struct ApplySavedViewTool { }

/// <summary>
/// std::wstring: an inline buffer of 8 characters, or a pointer, at 4; length at 20, capacity at 24.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 28)]
internal struct NativeWString { }

/// <summary>
/// Each slot is 4 bytes, the room left for it at the offsets Program uses.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct LinkGcSlot { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct GcHandleSlot { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct NodeGcSlot { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct PickerGcSlot { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct HandlerGcSlot { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct RegionGcSlot { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct RegionEnumGcSlot { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct ApplyFormGcSlot { }

/*
 * Checks native-memory helpers on hand-built buffers: a ScopedString laid out on the stack, a
 * NativeWString whose text is stored inline or behind a pointer, and the release of a find-uses
 * helper's design file.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

public unsafe class NativeHelperTests
{
	[Fact]
	public void ScopedStringGivesItsTextAsAnsiAndUnicodeUnlessNull()
	{
		byte* data = stackalloc byte[sizeof(Bentley.Interop.ScopedString)];
		Bentley.Interop.ScopedString* scopedString = (Bentley.Interop.ScopedString*)data;
		// The GC handle slot at offset 8 holds the managed string the getters convert.
		GcHandleSlot* value = Module1.AllocGcHandle((GcHandleSlot*)(data + 8));
		Module1.SetGcHandleString(value, "North Elevation");

		IntPtr ansi = Module1.GetAnsiStringPointer(scopedString);
		Assert.Equal("North Elevation", Marshal.PtrToStringAnsi(ansi));
		// A second call returns the same pointer, so each conversion is made once and cached.
		Assert.Equal(ansi, Module1.GetAnsiStringPointer(scopedString));
		char* unicode = Module1.GetUnicodeStringPointer(scopedString);
		Assert.Equal("North Elevation", new string(unicode));
		Assert.True(unicode == Module1.GetUnicodeStringPointer(scopedString));
		Assert.Equal("North Elevation", new string(Module1.GetAnsiString(scopedString)));

		// The null flag at offset 4 makes every getter return null.
		data[4] = 1;
		Assert.Equal(IntPtr.Zero, Module1.GetAnsiStringPointer(scopedString));
		Assert.True(null == Module1.GetAnsiString(scopedString));
		Assert.True(null == Module1.GetUnicodeStringPointer(scopedString));
		Module1.FreeGcHandle(value);
	}

	[Fact]
	public void NativeWStringIsReadInlineWhenShortAndThroughItsPointerWhenLong()
	{
		byte* data = stackalloc byte[sizeof(NativeWString)];
		Marshal.Copy("Lobby\0".ToCharArray(), 0, (IntPtr)(data + 4), 6);
		*(uint*)(data + 24) = 7;
		Assert.Equal("Lobby", new string(Module1.GetNativeWStringPointer((NativeWString*)data)));

		IntPtr longText = Marshal.StringToHGlobalUni("Ground Floor Entrance");
		*(IntPtr*)(data + 4) = longText;
		*(uint*)(data + 24) = 21;
		Assert.Equal("Ground Floor Entrance", new string(Module1.GetNativeWStringPointer((NativeWString*)data)));
		Marshal.FreeHGlobal(longText);
	}

	[Fact]
	public void FindUsesHandleReleasesItsDesignFileOnce()
	{
		Bentley.DgnFile dgnFile = new Bentley.DgnFile { ReferenceCount = 2 };
		Bentley.DgnFile* helper = &dgnFile;
		// The helper holds a pointer to the design file; release drops its count from 2 to 1, and
		// a null pointer must pass without throwing.
		Module1.ReleaseFindUsesHandle((NamedViewFindUsesHelper*)&helper);
		Assert.Equal(1, dgnFile.ReferenceCount);

		helper = null;
		Module1.ReleaseFindUsesHandle((NamedViewFindUsesHelper*)&helper);
	}
}

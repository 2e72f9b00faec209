// Stand-in for the MicroStation session: the design files the host has open (each with its models and
// their saved views) and the active one, read by the links and by the Apply Saved View form; and the
// host's native types, as plain structs of the sizes the add-in reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Bentley.MicroStation
{
	public class DesignModel
	{
		public readonly string Name;
		public readonly List<string> SavedViews;

		public DesignModel(string name, string[] savedViews)
		{
			Name = name;
			SavedViews = new List<string>(savedViews);
		}
	}

	public class DesignFile
	{
		public readonly string Path;
		public readonly List<DesignModel> Models = new List<DesignModel>();

		public DesignFile(string path) { Path = path; }

		public DesignFile AddModel(string name, params string[] savedViews)
		{
			Models.Add(new DesignModel(name, savedViews));
			return this;
		}
	}

	public static class Session
	{
		private static readonly List<DesignFile> s_files = new List<DesignFile>();

		public static DesignFile ActiveFile { get; set; }

		public static DesignFile OpenFile(string path)
		{
			DesignFile file = new DesignFile(path);
			s_files.Add(file);
			return file;
		}

		public static void CloseAll()
		{
			s_files.Clear();
			ActiveFile = null;
		}

		public static DesignFile FindFile(string path)
		{
			return s_files.Find(file => string.Equals(file.Path, path, StringComparison.OrdinalIgnoreCase));
		}
	}
}

namespace Bentley.Internal.MicroStation
{
	public class MSDocumentMoniker : IDisposable
	{
		private readonly string m_path;

		public MSDocumentMoniker(string path) { m_path = path; }

		public string GetShortDisplayName() { return Path.GetFileName(m_path); }
		public void Dispose() { }
	}
}

namespace Bentley.ResourceManagement
{
	public interface IMatchLifetime { }
}

namespace Bentley
{
	/// <summary>A host wide string: its text in a null-terminated buffer.</summary>
	public unsafe struct WString
	{
		public char* Buffer;

		public WString(string text) { Buffer = (char*)Marshal.StringToHGlobalUni(text); }
	}

	/// <summary>A design file as the native side holds it: a reference count.</summary>
	public struct DgnFile
	{
		public int ReferenceCount;
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	public struct NamedViewPtr { }
}

namespace Bentley.Interop
{
	/// <summary>Null flag at 4, string GC handle at 8, ANSI copy at 12, Unicode copy at 20.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 28)]
	public struct ScopedString { }
}

namespace Bentley.Ustn
{
	public struct INamedView { }

	/// <summary>The base of the host's element set tools: the command and task they run under.</summary>
	public struct MstnElementSetTool
	{
		public int CommandId;
		public int TaskId;
	}
}

namespace Bentley.Ustn.Element
{
	public struct EditElemHandle { }
}

/// <summary>The named view user preferences block: apply-window flag at 4, apply options at 20.</summary>
[StructLayout(LayoutKind.Sequential, Size = 24)]
public struct namedVwUserPrefs { }

public struct mswindow
{
	public int HasInputFocus;
}

public unsafe struct listRow
{
	public void* AppData;
}

public struct rawitemhdr { }

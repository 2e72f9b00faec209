// Stand-in for Bentley.MicroStation.WinForms and Bentley.UI.Controls.WinForms: the tool settings
// window adapter that the add-in's form derives from, and the controls and helpers the form uses.
using System;
using System.Drawing;
using System.Windows.Forms;

using Bentley.ResourceManagement;

namespace Bentley.MicroStation.WinForms
{
	/// <summary>A form that MicroStation shows as one of its own windows.</summary>
	public class Adapter : Form
	{
		/// <summary>Shows the form as the tool settings window.</summary>
		public void AttachToToolSettings(IMatchLifetime lifetime)
		{
			Show();
		}

		/// <summary>Takes the form down from MicroStation's windows.</summary>
		public void DetachFromMicroStation()
		{
			Hide();
		}
	}
}

namespace Bentley.UI.Controls.WinForms
{
	public enum BorderDrawOption { ShowTogglePushedInBorder }

	public enum CheckedPresentationMode { UsePushedInBorder }

	/// <summary>A push button that stays in or out, with an icon beside its text.</summary>
	public class IconToggle : CheckBox
	{
		public IconToggle(Size iconSize)
		{
			IconSize = iconSize;
			Appearance = Appearance.Button;
			TextImageRelation = TextImageRelation.ImageBeforeText;
			CheckedChanged += (sender, args) => { if (null != ToggleStateChanged) ToggleStateChanged(this, args); };
		}

		public event EventHandler ToggleStateChanged;

		public Size IconSize { get; private set; }
		public BorderDrawOption BorderDrawOption { get; set; }
		public CheckedPresentationMode CheckedPresentationMode { get; set; }
		public Image ButtonIcon { get { return Image; } set { Image = value; } }
		public string ButtonText { get { return Text; } set { Text = value; } }
		public bool Toggled { get { return Checked; } set { Checked = value; } }
	}

	/// <summary>An item of a list or combo box, shown by its text.</summary>
	public class ImageListBoxItem
	{
		public ImageListBoxItem(string text) { Text = text; }

		public string Text { get; private set; }

		public override string ToString() { return Text; }
	}

	public static class ControlUtilities
	{
		public static void RecursivelySetAutoSize(Control control, bool autoSize)
		{
			control.AutoSize = autoSize;
			foreach (Control child in control.Controls)
				RecursivelySetAutoSize(child, autoSize);
		}

		public static void SetFixedHeight(Control control, int height)
		{
			control.MinimumSize = new Size(0, height);
			control.MaximumSize = new Size(int.MaxValue, height);
			control.Height = height;
		}
	}
}

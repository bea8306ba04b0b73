using System.Drawing;

namespace CalviZo.Properties
{
	/// <summary>
	/// The bitmaps the views use, embedded in the assembly as PNG files of the same name. Both are
	/// blank placeholders.
	/// </summary>
	internal static class Resources
	{
		internal static Bitmap QUALEREX_Logo
		{
			get { return Load("QUALEREX_Logo.png"); }
		}

		internal static Bitmap OpenFileIcon
		{
			get { return Load("OpenFileIcon.png"); }
		}

		private static Bitmap Load(string name)
		{
			// The stream stays open: a Bitmap reads from it for as long as it lives.
			return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("CalviZo.Properties." + name));
		}
	}
}

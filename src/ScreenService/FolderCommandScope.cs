using System;
using System.IO;

namespace ScreenService
{
	/// <summary>
	/// The screen service's loader: pages and resources are files under one folder shipped with the
	/// program; "BUNDLE://name/..." paths read the bundle file "name.bundle" in that folder.
	/// </summary>
	public class FolderCommandScope : CoreLib.CommandScope
	{
		public const string BundleExtension = ".bundle";

		private readonly string folder;

		public FolderCommandScope(string folder)
		{
			this.folder = Path.GetFullPath(folder);
		}

		/// <summary>
		/// The folder "Pages" next to the program.
		/// </summary>
		public FolderCommandScope()
			: this(Path.Combine(AppContext.BaseDirectory, "Pages"))
		{
		}

		public override byte[] RegisterPackage(string name)
		{
			string file = InFolder(name + BundleExtension);
			return file != null && File.Exists(file) ? File.ReadAllBytes(file) : null;
		}

		public override byte[] ExtractTemplate(string path)
		{
			string file = InFolder(path);
			if (file != null && File.Exists(file))
			{
				return File.ReadAllBytes(file);
			}
			// A path naming no bundle is a missing file: null, which the caller reports.
			return EnableDirectory(path).Length > 0 ? base.ExtractTemplate(path) : null;
		}

		/// <summary>
		/// The full path of a name under the folder, or null when it would lie outside it.
		/// </summary>
		private string InFolder(string name)
		{
			string file = Path.GetFullPath(Path.Combine(folder, name));
			return file.StartsWith(folder + Path.DirectorySeparatorChar, StringComparison.Ordinal) ? file : null;
		}
	}
}

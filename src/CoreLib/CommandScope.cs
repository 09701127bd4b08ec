/*
 * Base for a loader that fetches bundle bytes and the files inside them, decodes file text, and
 * hands template text to DomainInvoker to run. Subclasses supply raw bundle bytes through
 * RegisterPackage. Loaded bundles are cached in sr by their lowercased name until CloseDialog
 * clears the cache. File reads pass through ExtractTemplate, where a CleanComponent subscriber can
 * supply the bytes before the bundle is consulted. The events let callers see generated scripts
 * with their source maps and intercept file reads, and subclasses can raise a third event through
 * UpdateOutline.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CoreLib
{
	public abstract class CommandScope
	{
		public const string captionInstance = "BUNDLE://";
		public const string uriPosition = "extension://";
		public const string variableHeader = "data:image/png;base64,";

		public event EventHandler<PcitureSite> PrintAddin;
		public event EventHandler<WindowManager> RegisterTextFile;
		public event EventHandler<OutlineTree> CleanComponent;

		/// <summary>
		/// Receives the name produced by EnableDirectory and returns that bundle's raw bytes; a
		/// null result means no bundle is created.
		/// </summary>
		public abstract byte[] RegisterPackage(string name);

		/// <summary>
		/// Cache of loaded bundles keyed by lowercased bundle name, so each bundle's bytes are
		/// requested at most once until cleared.
		/// </summary>
		protected Dictionary<string, MenuItemDesigner> sr = new Dictionary<string, MenuItemDesigner>();
		private bool bundleOption = true;

		protected CommandScope()
		{
		}

		/// <summary>
		/// Resource calls this after parsing a template, passing the template name, its source map
		/// and the generated script.
		/// </summary>
		public virtual void NavigateCondition(string name, List<QueueAttribute> map, string script)
		{
			EventHandler<PcitureSite> handler = PrintAddin;
			if (handler != null)
			{
				PcitureSite args = new PcitureSite();
				args.captionInstance = name;
				args.sn = map;
				args.uriPosition = script;
				handler(this, args);
			}
		}

		protected virtual void UpdateOutline(WindowManager args)
		{
			EventHandler<WindowManager> handler = RegisterTextFile;
			if (handler != null)
			{
				handler(this, args);
			}
		}

		protected virtual void AllocateSolution(OutlineTree args)
		{
			EventHandler<OutlineTree> handler = CleanComponent;
			if (handler == null)
			{
				return;
			}
			handler(this, args);
		}

		public void CloseDialog()
		{
			sr.Clear();
		}

		public string EnableDirectory(string path)
		{
			string bundleName = string.Empty;
			// The prefix test is case-insensitive through ToUpper. After the prefix is removed,
			// the bundle name is the text before the first '/', or all of the remaining text if
			// there is no slash. For example, a remainder of "Main/views/a.html" gives "main".
			if (path.ToUpper().StartsWith(StubToken.NavigateCondition(5238)))
			{
				path = path.Substring(StubToken.NavigateCondition(5238).Length);
				int slash = path.IndexOf('/');
				if (slash > 0)
				{
					bundleName = path.Substring(0, slash);
				}
				else
				{
					bundleName = path;
				}
			}
			else if (File.Exists(path))
			{
				bundleName = Path.GetFileNameWithoutExtension(path);
			}
			return bundleName.ToLower();
		}

		public MenuItemDesigner IncreaseTextFile(string path)
		{
			string bundleName = EnableDirectory(path);
			MenuItemDesigner bundle;
			// A bundle is only created on a cache miss; later lookups with the same name reuse the
			// cached bundle.
			if (!sr.TryGetValue(bundleName, out bundle))
			{
				byte[] data = RegisterPackage(bundleName);
				if (data == null)
				{
					return sr[bundleName];
				}
				bundle = new MenuItemDesigner(bundleName, data, bundleOption);
				sr.Add(bundleName, bundle);
			}
			return bundle;
		}

		public byte[] InsertToolbar(string path)
		{
			// The bundle is given the full path and extracts the file it names; a null or empty
			// result throws StreamSite naming the path.
			byte[] data = IncreaseTextFile(path).RegisterTextFile(path);
			if (data == null || data.Length == 0)
			{
				throw new StreamSite(string.Concat(StubToken.NavigateCondition(6075), path));
			}
			return data;
		}

		public virtual byte[] ExtractTemplate(string path)
		{
			// Subscribers get a chance to supply the bytes first: sq starts false, and only a
			// handler that sets it true makes sp the result, skipping the bundle lookup.
			EventHandler<OutlineTree> handler = CleanComponent;
			if (handler != null)
			{
				OutlineTree args = new OutlineTree();
				args.captionInstance = path;
				args.sq = false;
				handler(this, args);
				if (args.sq)
				{
					return args.sp;
				}
			}
			return InsertToolbar(path);
		}

		public string BatchBuildServer(string path)
		{
			byte[] data = ExtractTemplate(path);
			if (data == null)
			{
				throw new StreamSite(string.Concat(StubToken.NavigateCondition(6075), path));
			}
			string text = Encoding.UTF8.GetString(data);
			// The UTF-8 byte order mark and zero-width spaces are removed from both ends so they
			// never reach the parser as text.
			return text.Trim('\uFEFF', '\u200B');
		}

		public string ToggleStore(string path, Dictionary<string, object> globals)
		{
			string text = BatchBuildServer(path);
			// A new invoker is created on each call, so no engine state carries over from one run
			// to the next.
			DomainInvoker invoker = new DomainInvoker(false);
			return invoker.IncreaseTextFile(path, text, globals, this);
		}

		public void SelectGroup(string name, out int first, out int second)
		{
			// The file name is built by placing name between two fixed strings.
			string text = BatchBuildServer(string.Concat(StubToken.NavigateCondition(6126), name, StubToken.NavigateCondition(6145)));
			string[] lines = text.Split('\n');
			first = 0;
			second = 0;
			// Both numbers default to 0, and if a prefix appears on several lines the last one
			// wins.
			foreach (string line in lines)
			{
				if (line.StartsWith(StubToken.NavigateCondition(6172)))
				{
					first = ReadNumber(line);
				}
				else if (line.StartsWith(StubToken.NavigateCondition(6183)))
				{
					second = ReadNumber(line);
				}
			}
		}

		private int ReadNumber(string line)
		{
			int number = 0;
			int separator = line.IndexOf('=');
			if (separator >= 0)
			{
				// TryParse leaves 0 on failure, and trailing whitespace is accepted, so "x=42\r"
				// from a CRLF file gives 42 and "x=" gives 0.
				int.TryParse(line.Substring(separator + 1), out number);
			}
			return number;
		}
	}
}

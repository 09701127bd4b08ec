using System;
using System.Collections.Generic;
using System.Linq;
using AngleSharp;
using AngleSharp.Html.Parser;
using Jint;
using Jint.Runtime.Interop;
using AngleSharp.Dom;
using Seldevel.ViewModel;

namespace CoreLib
{
	public class TemplateInvoker
	{
		/// <summary>
		/// The height previous.
		/// </summary>
		public const int captionInstance = 580;

		/// <summary>
		/// The width on previous close.
		/// </summary>
		public const int uriPosition = 650;
		
		/// <summary>
		/// The open source licenses.
		/// </summary>
		public OpenSourceProductLicense[] kh = licenses.Value;

		/// <summary>
		/// Built once per type and shared by every instance.
		/// </summary>
		public static readonly FileStack ke = FileStack.Join(StubToken.NavigateCondition(2279), 1f);

		/// <summary>
		/// The open source licenses.
		/// </summary>
		private static Lazy<OpenSourceProductLicense[]>
			licenses = new Lazy<OpenSourceProductLicense[]>(UpdateOutline);

		/// <summary>
		/// The master css.
		/// </summary>
		private static Lazy<string>
			masterCss = new Lazy<string>(() => ScreenResources.Resources.GetString(StubToken.NavigateCondition(99082), true));

		public delegate StreamDictionary BitmapFactory(string masterCss);

		/// <summary>
		/// Gets the master css.
		/// </summary>
		public static string MasterCss => masterCss.Value;

		/// <summary>
		/// Renders the license page into the context built by the constructor.
		/// </summary>
		/// <param name="constructor">The constructor.</param>
		/// <returns></returns>
		public void NavigateCondition(BitmapFactory constructor)
		{
			var context = constructor(masterCss.Value);

			var s = StubToken.NavigateCondition(2067);
			var tpl = ScreenResources.Resources.GetString(s, true);
			// Prepare render the model.
			var data = new Dictionary<string, object>()
			{
				{ StubToken.NavigateCondition(2120), this.kh }
			};
			var doc = new DomainInvoker(false).IncreaseTextFile(s, tpl,
				data, new DockingPaneEventArgs());


			// Prepare the javascript engine.
			context.JSEngine = new DeploymentEventArgs(null, new[]
			{
				Type.GetTypeFromHandle(PluginSerializer.NavigateCondition()),
				Type.GetTypeFromHandle(GroupCollection.NavigateCondition()),
				Type.GetTypeFromHandle(StreamOptions.NavigateCondition()),
				Type.GetTypeFromHandle(ConfigInfo.NavigateCondition())
			}, false);
			// Toggles one license entry: the first click fills its text and removes the marker
			// class, the next clears it and puts the class back.
			context.JSEngine.NavigateCondition(StubToken.NavigateCondition(2137), new Action<string, IElement, IElement>((className, el, content) =>
			{
				if (el.ClassList.Contains(StubToken.NavigateCondition(99069)))
				{
					el.ClassList.Remove(StubToken.NavigateCondition(99069));
					// First throws if no license has this ID, so the page must pass back IDs
					// produced by UpdateOutline.
					content.TextContent = this.kh.First(c => c.ID == className).LicenseContent;
				}
				else
				{
					el.ClassList.Add(StubToken.NavigateCondition(99069));
					content.TextContent = "";
				}
				// Runs after every toggle so the changed text is shown.
				context.InsertToolbar();
			}));

			context.NavigateCondition(doc);
		}

		/// <summary>
		/// Loads the open source licenses.
		/// </summary>
		/// <returns></returns>
		private static OpenSourceProductLicense[] UpdateOutline()
		{
			var names = ScreenResources.Resources.GetResourceEntries(StubToken.NavigateCondition(2164));
			var list = new List<OpenSourceProductLicense>();
			var i = 0;
			foreach (var s in names)
			{
				var txt = ScreenResources.Resources.GetString(s, true);
				// At most four parts, so the license body keeps its own line breaks. Fewer than
				// four non-empty lines makes the indexing below throw, which fails the lazy load.
				var lines = txt.Split(new[] { '\n' }, 4, StringSplitOptions.RemoveEmptyEntries);
				OpenSourceProductLicense license = new OpenSourceProductLicense()
				{
					ID = (++i).ToString(),
					ProductName = lines[0],
					LicenseType = lines[1],
					LicenseLink = lines[2],
					LicenseContent = lines[3],
				};
				{
					Uri url;
					// Any entry whose link is not absolute or has the wrong scheme aborts the
					// whole list, not just that entry.
					if (!Uri.TryCreate(license.LicenseLink, UriKind.Absolute, out url) ||
					    !(url.Scheme.StartsWith(StubToken.NavigateCondition(2203), StringComparison.InvariantCultureIgnoreCase)))
						throw new Exception(VectorContext.NavigateCondition(StubToken.NavigateCondition(2212), license.LicenseLink));
				}
				list.Add(license);
			}
			// IDs are given in resource order before sorting, so displayed order and ID order can
			// differ.
			return list.OrderBy(c => c.ProductName).ToArray();
		}

		private class DockingPaneEventArgs : CommandScope
		{
			/// <summary>
			/// Resolves the local.
			/// </summary>
			/// <param name="name">The name.</param>
			/// <returns></returns>
			public override byte[] RegisterPackage(string name)
			{
				return default(byte[]);
			}
		}
	}
}

using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using CoreLib;
using Remoting;
using ScreenService;
using Seldevel.ScriptedDOMPage;
using Xunit;

namespace CoreLib.Tests
{
	public class ScreensTests : IDisposable
	{
		private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

		// The template markers as the scanner compares them (their first two characters).
		private static readonly string Open = StubToken.NavigateCondition(7357).Substring(0, 2);
		private static readonly string Close = StubToken.NavigateCondition(7401).Substring(0, 2);

		public ScreensTests()
		{
			Directory.CreateDirectory(folder);
		}

		public void Dispose()
		{
			Directory.Delete(folder, true);
		}

		// A host function as script reaches it from inside a code block: by name on the global object,
		// with '$' escaped so that no part of the name reads as a template marker.
		private static string Host(int id)
		{
			return "this['" + StubToken.NavigateCondition(id).Replace("$", "\\u0024") + "']";
		}

		private string Render(string page, Dictionary<string, object> globals)
		{
			return new FolderCommandScope(folder).ToggleStore(page, globals);
		}

		[Fact]
		public void PageWithCodeAndIncludeRenders()
		{
			File.WriteAllText(Path.Combine(folder, "part.htm"), Open + " " + Host(7276) + "('<i>part</i>'); " + Close);
			File.WriteAllText(Path.Combine(folder, "page.htm"),
				Open + " " + Host(7276) + "('<p>' + modelData + '</p>'); " + Host(7226) + "('part.htm'); " + Close);

			string html = Render("page.htm", new Dictionary<string, object> { { "modelData", "hello" } });

			Assert.Equal("<p>hello</p><i>part</i>", html);
		}

		[Fact]
		public void ScriptErrorNamesTheFailingLine()
		{
			File.WriteAllText(Path.Combine(folder, "bad.htm"), Open + " missingFunction(); " + Close);

			InvalidOperationException ex = Assert.Throws<InvalidOperationException>(() => Render("bad.htm", null));

			Assert.Contains("missingFunction();", ex.Message);
		}

		// The screen service as the start creates it, reached through its client proxy.
		private void WithService(Action<ActivityType> use)
		{
			ContractHelper.Init(ConstructType.ServerAndClient, new[] { typeof(ScreenServer).Assembly });
			using (TcpServerTransport transport = new TcpServerTransport(0))
			{
				transport.Start();
				new ScreenServer(new FolderCommandScope(folder), transport);
				using (TcpClientTransport client = new TcpClientTransport(transport.Port))
				{
					use(new ActivityType("ScreenService", client));
				}
			}
		}

		// Sets the page's settings and counts the clicks the requests carry in the working state.
		private void WriteClickPage()
		{
			File.WriteAllText(Path.Combine(folder, "click.htm"), Open + " setMetaData({ name: 'demo' }); "
				+ "loadedData.clicks = (loadedData.clicks || 0) + (requestParams.action == 'click' ? 1 : 0); "
				+ Host(7276) + "('<p>' + loadedData.clicks + '</p>'); " + Close);
		}

		[Fact]
		public void PageCarriesTheSettingsItsScriptSet()
		{
			WriteClickPage();
			WithService(screens =>
			{
				IScreenResponse page = screens.GetPage(new PaneHelper { Page = "click.htm" });

				Assert.Equal("<p>0</p>", page.HTML);
				Assert.Equal("demo", page.EditableSettings["name"].ValueStr);
			});
		}

		[Fact]
		public void ActionOnThePageChangesIt()
		{
			WriteClickPage();
			WithService(screens =>
			{
				IScreenResponse page = screens.GetPage(new PaneHelper { Page = "click.htm" });
				PaneHelper action = new PaneHelper { Page = "click.htm", WorkingStateData = page.WorkingStateData, RequestParams = new ExpandoObject() };
				((IDictionary<string, object>)action.RequestParams)["action"] = "click";

				Assert.Equal("<p>1</p>", screens.DoAction(action).HTML);
			});
		}

		[Fact]
		public void MissingPageGetsTheLoadersError()
		{
			WithService(screens => Assert.Throws<StreamSite>(() => screens.GetPage(new PaneHelper { Page = "missing.htm" })));
		}

		[Fact]
		public void StringAndBinaryResourcesAreServed()
		{
			File.WriteAllBytes(Path.Combine(folder, "logo.png"), new byte[] { 137, 80, 78, 71 });
			File.WriteAllText(Path.Combine(folder, "texts.json"), "\uFEFF{ \"title\": \"Screens\" }");
			WithService(screens =>
			{
				Assert.Equal(new byte[] { 137, 80, 78, 71 }, screens.GetBinaryResource("logo.png"));
				Assert.Equal("{ \"title\": \"Screens\" }", screens.GetStringResource("texts.json"));
			});
		}

		[Fact]
		public void CheckboxControlFollowsItsElement()
		{
			StreamDictionary page = new StreamDictionary(new LiteHtmlSharp.Container(), null, new Type[0]);
			CheckableControlHtmlElement box = null;
			page.AllocateSolution += c => box = (CheckableControlHtmlElement)c;
			page.NavigateCondition("<html><body><input type=\"checkbox\" id=\"remember\"></body></html>");
			int changes = 0;
			box.IsCheckedStateChanged += c => changes++;

			box.HtmlElement.SetAttribute("checked", "checked");

			Assert.Equal("remember", box.ID);
			Assert.True(box.IsChecked);
			Assert.Equal(1, changes);
		}
	}
}

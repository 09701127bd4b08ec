/*
 * Runs template scripts in a Jint engine and collects their text output. IncreaseTextFile parses
 * the template into Values, sorts its source map, exposes host functions and caller globals to the
 * engine, executes the generated script and returns the accumulated output. Script calls to the
 * registered output functions write into whatever Values holds at that moment. The nested-template
 * helpers therefore swap in a fresh ClientAttribute, run the nested script, append its result to
 * the saved outer one and restore it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Newtonsoft.Json.Linq;
using Jint;
using Jint.Native;
using Jint.Runtime.Interop;
using Jint.Runtime.Debugger;

namespace CoreLib
{
	public class DomainInvoker
	{
		public DeploymentEventArgs captionInstance = null; // everyone uses it, so it's here
		/// <summary>
		/// Current output target; the nested-template helpers replace it temporarily and restore it
		/// in finally.
		/// </summary>
		ClientAttribute Values = new ClientAttribute();
		/// <summary>
		/// Holds the options object passed to the configuration callback when the engine is set up.
		/// </summary>
		public Jint.Options tc;
		Dictionary<string, object> globals;
		CommandScope scope;
		DebugInformation debugInfo;

		#region NAVIGATECOND ENGINE - JINT

		// handler classes
		public class MenuItemStream : Jint.Runtime.Interop.IObjectConverter
		{
			DomainInvoker owner;
			public MenuItemStream(DomainInvoker owner)
			{
				this.owner = owner;
			}

			/// <summary>
			/// Only IList&lt;object&gt; values are wrapped, as objects bound to this invoker's
			/// engine; anything else reports failure with undefined. The conversion needs
			/// captionInstance to exist already.
			/// </summary>
			public bool TryConvert(object value, out JsValue result)
			{
				if ((value as IList<object>) != null)
				{
					result = new JsValue(new ObjectWrapper(owner.captionInstance.JintEngine, value));
					return true;
				}
				else
				{
					result = Jint.Native.Undefined.Instance;
					return false;
				}
			}
		}

		public DomainInvoker(bool engineDebugMode = false)
		{
			Values = new ClientAttribute();

			// Registers the list converter, switches engine debugging and debugger statements on
			// or off together with engineDebugMode, and passes three types to the engine wrapper.
			captionInstance = new DeploymentEventArgs(options =>
			{
				tc = options;
				options.AddObjectConverter(new MenuItemStream(this));
				options.DebugMode(engineDebugMode);
				options.AllowDebuggerStatement(engineDebugMode);
			}, new Type[] { typeof(ActiveInterface), typeof(ActiveInterface2), typeof(GlobalRegistry) }, engineDebugMode);
		}

		public ClientAttribute NavigateCondition
		{
			get { return Values; }
		}

		public void UpdateOutline(int tag)
		{
			Values.UpdateOutline(tag);
		}

		public void AllocateSolution(string text)
		{
			Values.AllocateSolution(text);
		}

		/// <summary>
		/// Runs another template file named by key while the outer run is in progress, and appends
		/// its rendered output to the outer output.
		/// </summary>
		public void RegisterPackage(string key) {
			ClientAttribute save = Values;
			try {
				Values = new ClientAttribute();
				string code = scope.BatchBuildServer(key);
				// Parses the nested file into the fresh Values and raises the scope's script event
				// for it.
				Resource.NavigateCondition (key, code, Values, scope);

				string newValue = CloneFile (Values);

				// out parameter is put in our template area
				save.AllocateSolution (newValue);
			} finally {
				// restore to old value
				Values = save;
			}
		}

		/// <summary>
		/// Unlike RegisterPackage, key here is the template text itself, parsed under an empty name
		/// without loading a file.
		/// </summary>
		public void ExtractTemplate(string key) {
			ClientAttribute save = Values;
			try {
				Values = new ClientAttribute();
				Resource localizer = new Resource (scope, "");
				localizer.CloneFile (key, Values);
				scope.NavigateCondition ("", Values.sz, Values.PrintAddin ());
				string newValue = CloneFile (Values);

				// out parameter is put in our template area
				save.AllocateSolution (newValue);
			} finally {
				// restore to old value
				Values = save;
			}
		}

		/// <summary>
		/// Executes the template's generated script and returns its rendered output. The engine is
		/// given a name and a 1-based script line lookup before the run.
		/// </summary>
		private string CloneFile(ClientAttribute template) {
			string newValue = template.PrintAddin ();

			captionInstance.EngineName = StubToken.NavigateCondition(6237);
			captionInstance.hd = new Func<int, string>(template.ExtractTemplate);
			captionInstance.CleanComponent (newValue);

			return template.CloneFile ();
		}

		/// <summary>
		/// Step handler.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="info">Debug Information</param>
		/// <returns></returns>
		private StepMode Engine_Step(object sender, DebugInformation info)
		{
			return StepMode.None;
		}

		private StepMode Statement_Break(object sender, DebugInformation info)
		{
			this.debugInfo = info;
			return StepMode.Into;
		}

		/// <summary>
		/// used with scripting values passed in as arrays that need conversion
		/// </summary>
		/// <returns>The results.</returns>
		/// <param name="args">Arguments.</param>
		private object[] CleanComponent(object args)
		{
			// A value that is not an IEnumerable<object> throws InvalidCastException here.
			return CleanComponent((IEnumerable<object>)args);
		}

		/// <summary>
		/// Converts IEnummerable collections into object arrays
		/// </summary>
		/// <returns>The results.</returns>
		/// <param name="args">Arguments.</param>
		private object[] CleanComponent(IEnumerable<object> args)
		{
			return new List<object>(args).ToArray();
		}

		#region WEBAPI FUNCTIONS FOR JINT
		/// <summary>
		/// Fetches a JSON document from a URL built from property or lang and returns the entry for
		/// lang under a fixed key. Any failure, including a network error, a parse error or a
		/// missing entry, returns a fixed string chosen by lang and property.
		/// </summary>
		public string CloseDialog(string cloud_provider, string cloud_id, string property, string lang)
		{
			string xStatus = "";
			string queryString = "";

			if (lang.Equals(StubToken.NavigateCondition(6268))) {
				queryString = string.Concat(StubToken.NavigateCondition(6277), property, StubToken.NavigateCondition(6374));
			} else {
				queryString = string.Concat(StubToken.NavigateCondition(6383), lang, StubToken.NavigateCondition(6374));
			}

			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(queryString);
			// GZip responses are decompressed automatically before reading.
			request.AutomaticDecompression = DecompressionMethods.GZip;

			try
			{
				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
					using (Stream stream = response.GetResponseStream())
					using (StreamReader reader = new StreamReader(stream))
				{
					xStatus = reader.ReadToEnd();
				}

				JToken token = JObject.Parse(xStatus)[StubToken.NavigateCondition(6470)];

				return token[lang].ToString();

			}
			catch (Exception)
			{
				if (lang.Equals(StubToken.NavigateCondition(6479)))
				{
					return StubToken.NavigateCondition(6490);
				}
				if (lang.Equals(StubToken.NavigateCondition(6268)))
				{
					if (property.Equals(StubToken.NavigateCondition(6517)))
					{
						return StubToken.NavigateCondition(6524);
					}
				}

				if (lang.Equals(StubToken.NavigateCondition(6268)))
				{
					if (!property.Equals(StubToken.NavigateCondition(6517)))
					{
						return StubToken.NavigateCondition(6840);
					}
				}

				return StubToken.NavigateCondition(7152);
			}

		}

		/// <summary>
		/// Formats anything DateTime.Parse accepts under the current culture as a short date; text
		/// that does not parse is returned unchanged.
		/// </summary>
		public string EnableDirectory(string value)
		{
			try {
				DateTime date = DateTime.Parse(value);
				return date.ToShortDateString();
			} catch (Exception) {
				return value;
			}
		}
		#endregion
		#endregion

		#region NAVIGATECOND
		/// <summary>
		/// Entry point for running a template: key names it, value is its text, and globals can be
		/// null.
		/// </summary>
		public string IncreaseTextFile(string key, string value, Dictionary<string, object> globals, CommandScope scope)
		{
			this.scope = scope;
			this.globals = globals;

			// Parsing fills Values with fragments, script and source map, and raises the scope's
			// script event.
			Resource.NavigateCondition(key, value, Values, scope);

			// Sorting puts the map in generated line, column and sequence order.
			Values.sz.Sort(new ClientAttribute.DockingPaneLoader());

			captionInstance.NavigateCondition(StubToken.NavigateCondition(7159), new Func<string, string, string, string, string>(this.CloseDialog));
			captionInstance.NavigateCondition(StubToken.NavigateCondition(7180), new Func<string, string>(this.EnableDirectory));
			// The time is captured once, at registration, not each time a script reads it.
			captionInstance.NavigateCondition(StubToken.NavigateCondition(7213), DateTime.UtcNow);
			captionInstance.NavigateCondition(StubToken.NavigateCondition(7226), new Action<string>(RegisterPackage));
			captionInstance.NavigateCondition(StubToken.NavigateCondition(7247), new Action<string>(ExtractTemplate));
			captionInstance.NavigateCondition(StubToken.NavigateCondition(7276), new Action<string>(AllocateSolution));
			captionInstance.NavigateCondition(StubToken.NavigateCondition(7287), new Action<int>(UpdateOutline));
			// This variable is set to an empty string before the run, and its final value is
			// copied back into globals afterwards.
			captionInstance.NavigateCondition(StubToken.NavigateCondition(7308), string.Empty);
			captionInstance.NavigateCondition(StubToken.NavigateCondition(7325), new Func<object, object[]>(CleanComponent));
			// Registered after the built-in names, so a global with the same name replaces that
			// binding.
			captionInstance.NavigateCondition(StubToken.NavigateCondition(23), new Action<object>(Console.WriteLine));

			if (globals != null)
			{
				// STEP 1: ADD ALL EXTERNAL VARIABLES AND FUNCTIONS
				foreach (KeyValuePair<string, object> kvp in globals)
				{
					captionInstance.NavigateCondition(kvp.Key, kvp.Value);
				}
			}

			// The script runs only after every host function and global has been registered.
			CloneFile(Values);

			// STEP 2: HAND THE CODE VARIABLE BACK TO THE CALLER
			if (globals != null)
			{
				globals[StubToken.NavigateCondition(7340)] = captionInstance.JintEngine.GetValue(StubToken.NavigateCondition(7308));
			}

			// Returns the output accumulated during the run, including any nested template output
			// appended to it.
			return Values.CloneFile();
		}

		#endregion
	}
}

using System;
using System.Collections.Generic;
using Jint;
using Jint.Parser;
using Jint.Runtime;
using Jint.Runtime.Interop;

namespace CoreLib
{
	/// <summary>
	/// Wraps one Jint engine: the given types are visible to script under their names, values are
	/// set by name, and a failing script is reported with the engine name and the failing line.
	/// </summary>
	public class DeploymentEventArgs
	{
		private readonly Engine engine;

		/// <summary>
		/// Name of the script being run, shown in error reports.
		/// </summary>
		public string EngineName;

		/// <summary>
		/// Gives the text of a script line by its number, for error reports.
		/// </summary>
		public Func<int, string> hd;

		public DeploymentEventArgs(Action<Options> options, IEnumerable<Type> types, bool debugMode)
		{
			engine = new Engine(o =>
			{
				o.DebugMode(debugMode);
				if (options != null)
				{
					options(o);
				}
			});
			if (types != null)
			{
				foreach (Type type in types)
				{
					engine.SetValue(type.Name, TypeReference.CreateTypeReference(engine, type));
				}
			}
		}

		public Engine JintEngine
		{
			get { return engine; }
		}

		/// <summary>
		/// Line of the last script failure, 0 while none failed.
		/// </summary>
		public int RegisterPackage { get; private set; }

		public void NavigateCondition(string name, object value)
		{
			engine.SetValue(name, value);
		}

		public DeploymentEventArgs CleanComponent(string script)
		{
			try
			{
				engine.Execute(script);
			}
			catch (JavaScriptException ex)
			{
				throw Report(ex.LineNumber, ex.Message, ex);
			}
			catch (ParserException ex)
			{
				throw Report(ex.LineNumber, ex.Description, ex);
			}
			return this;
		}

		private Exception Report(int line, string message, Exception inner)
		{
			RegisterPackage = line;
			string source = hd != null ? hd(line) : string.Empty;
			return new InvalidOperationException(string.Format("{0} ({1}): {2}: {3}", EngineName, line, message, source), inner);
		}
	}
}

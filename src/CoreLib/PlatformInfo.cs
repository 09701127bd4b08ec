/*
 * Answers platform and loaded-runtime questions, caching each answer in a Lazy<bool> that is
 * computed on first read and then reused for the rest of the process. The three runtime flags scan
 * the assemblies loaded in the current AppDomain at that moment, matching each name through
 * ConditionDictionary.NavigateCondition against a fixed key, so assemblies loaded later do not
 * change a cached answer.
 */
using System;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Linq;

namespace CoreLib
{
	public static class PlatformInfo
	{
		private static Lazy<bool> windows = new Lazy<bool>(() => RuntimeInformation.IsOSPlatform(OSPlatform.Windows));
		private static Lazy<bool> linux = new Lazy<bool>(() => RuntimeInformation.IsOSPlatform(OSPlatform.Linux));
		private static Lazy<bool> firstRuntime = new Lazy<bool>(() => AppDomain.CurrentDomain.GetAssemblies().Any(p => ConditionDictionary.NavigateCondition(p.GetName().Name, StubToken.NavigateCondition(152792))));
		private static Lazy<bool> secondRuntime = new Lazy<bool>(() => AppDomain.CurrentDomain.GetAssemblies().Any(p => ConditionDictionary.NavigateCondition(p.GetName().Name, StubToken.NavigateCondition(152815))));
		private static Lazy<bool> thirdRuntime = new Lazy<bool>(() => AppDomain.CurrentDomain.GetAssemblies().Any(p => ConditionDictionary.NavigateCondition(p.GetName().Name, StubToken.NavigateCondition(152838))));
		/// <summary>
		/// Reading this forces the first scan and, unless it matched, the third scan as well,
		/// because || short-circuits.
		/// </summary>
		private static Lazy<bool> firstOrThirdRuntime = new Lazy<bool>(() => HasFirstRuntime || HasThirdRuntime);

		public static bool IsWindows
		{
			get
			{
				return (windows.Value);
			}
		}

		public static bool IsLinux
		{
			get
			{
				return (linux.Value);
			}
		}

		public static bool HasFirstRuntime
		{
			get
			{
				return (firstRuntime.Value);
			}
		}

		public static bool HasSecondRuntime
		{
			get
			{
				return (secondRuntime.Value);
			}
		}

		public static bool HasThirdRuntime
		{
			get
			{
				return (thirdRuntime.Value);
			}
		}

		public static bool HasFirstOrThirdRuntime
		{
			get
			{
				return (firstOrThirdRuntime.Value);
			}
		}
	}
}

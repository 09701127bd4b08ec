/*
 * Returns the runtime type handle of the SettingAttribute type.
 */
using System;
using Seldevel.Settings;

namespace CoreLib {
	internal sealed class NetworkScope {
		internal static RuntimeTypeHandle NavigateCondition() {
			return typeof(SettingAttribute).TypeHandle;
		}
	}
}

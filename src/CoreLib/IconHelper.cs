/*
 * Returns the runtime type handle of the closed List<string> type.
 */
using System;
using System.Collections.Generic;

namespace CoreLib {
	internal sealed class IconHelper {
		internal static RuntimeTypeHandle NavigateCondition() {
			return typeof(List<string>).TypeHandle;
		}
	}
}

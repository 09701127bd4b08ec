/*
 * Returns the runtime type handle of the Seldevel.Utils Enumeration type.
 */
using System;
using Seldevel.Utils;

namespace CoreLib {
	internal sealed class EmulatorLayout {
		internal static RuntimeTypeHandle NavigateCondition() {
			return typeof(Enumeration).TypeHandle;
		}
	}
}

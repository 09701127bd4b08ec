/*
 * Returns the runtime type handle of System.Diagnostics.StackTrace.
 */
using System;
using System.Diagnostics;

namespace CoreLib {
	internal sealed class GroupDesigner {
		internal static RuntimeTypeHandle NavigateCondition() {
			return typeof(StackTrace).TypeHandle;
		}
	}
}

/*
 * Returns the runtime type handle of the object array type.
 */
using System;

namespace CoreLib {
	internal sealed class NodeEventArgs {
		internal static RuntimeTypeHandle NavigateCondition() {
			return typeof(object[]).TypeHandle;
		}
	}
}

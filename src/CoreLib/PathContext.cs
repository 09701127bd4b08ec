/*
 * Returns the runtime type handle of the DomainInvoker type.
 */
using System;

namespace CoreLib {
	internal sealed class PathContext {
		internal static RuntimeTypeHandle NavigateCondition() {
			return typeof(DomainInvoker).TypeHandle;
		}
	}
}

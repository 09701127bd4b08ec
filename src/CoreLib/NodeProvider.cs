/*
 * Returns the runtime type handle of the DatabaseService type.
 */
using System;

namespace CoreLib {
	internal sealed class NodeProvider {
		internal static RuntimeTypeHandle NavigateCondition() {
			return typeof(DatabaseService).TypeHandle;
		}
	}
}

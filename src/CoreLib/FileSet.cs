/*
 * Returns the runtime type handle of System.Enum.
 */
using System;

namespace CoreLib {
	internal sealed class FileSet {
		internal static RuntimeTypeHandle NavigateCondition() {
			return typeof(Enum).TypeHandle;
		}
	}
}

/*
 * Returns the runtime type handle of System.IO.Stream.
 */
using System;
using System.IO;

namespace CoreLib {
	internal sealed class MemoryResolver {
		internal static RuntimeTypeHandle NavigateCondition() {
			return typeof(Stream).TypeHandle;
		}
	}
}

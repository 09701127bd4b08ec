/*
 * Returns the runtime type handle of the StreamDictionary type.
 */
using System;

namespace CoreLib {
	internal sealed class GroupCollection {
		internal static RuntimeTypeHandle NavigateCondition() {
			return typeof(StreamDictionary).TypeHandle;
		}
	}
}

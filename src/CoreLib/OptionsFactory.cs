/*
 * Returns the runtime type handle of the BookmarkEventArgs type.
 */
using System;

namespace CoreLib {
	internal sealed class OptionsFactory {
		internal static RuntimeTypeHandle NavigateCondition() {
			return typeof(BookmarkEventArgs).TypeHandle;
		}
	}
}

/*
 * Returns the runtime type handle of System.DateTime.
 */
using System;

namespace CoreLib {
	internal sealed class PageFactory {
		internal static RuntimeTypeHandle NavigateCondition() {
			return typeof(DateTime).TypeHandle;
		}
	}
}

/*
 * Returns the runtime type handle of System.Text.Encoding.
 */
using System;
using System.Text;

namespace CoreLib {
	internal sealed class FileDesigner {
		internal static RuntimeTypeHandle NavigateCondition() {
			return typeof(Encoding).TypeHandle;
		}
	}
}

/*
 * Returns the length of an array of int-keyed PluginDesigner pairs as nuint; a null array throws
 * NullReferenceException.
 */
using System.Collections.Generic;
using static CoreLib.ProjectHelper;

namespace CoreLib {
	internal sealed class DomainToken {
		internal static nuint NavigateCondition(KeyValuePair<int, PluginDesigner>[] captionInstance) {
			return (nuint)captionInstance.Length;
		}
	}
}

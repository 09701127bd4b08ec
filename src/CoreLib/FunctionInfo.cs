/*
 * Allocates an ISessionSnapshot array of the given length with every slot null.
 */
using Seldevel.Persistence;

namespace CoreLib {
	internal sealed class FunctionInfo {
		internal static ISessionSnapshot[] NavigateCondition(int captionInstance) {
			return new ISessionSnapshot[captionInstance];
		}
	}
}

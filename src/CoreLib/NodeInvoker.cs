/*
 * Allocates an IHost array of the given length with every slot null.
 */
using Seldevel.Model;

namespace CoreLib {
	internal sealed class NodeInvoker {
		internal static IHost[] NavigateCondition(int captionInstance) {
			return new IHost[captionInstance];
		}
	}
}

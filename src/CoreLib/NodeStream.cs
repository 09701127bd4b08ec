/*
 * Overwrites the caller's CollectorStatus task awaiter with default through ref, which drops its
 * reference to the awaited task.
 */
using System.Runtime.CompilerServices;
using Seldevel.Controller;

namespace CoreLib {
	internal sealed class NodeStream {
		internal static void NavigateCondition(ref TaskAwaiter<CollectorStatus> captionInstance) {
			captionInstance = default(TaskAwaiter<CollectorStatus>);
		}
	}
}

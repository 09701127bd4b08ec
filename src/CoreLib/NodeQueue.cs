/*
 * Overwrites the caller's string array task awaiter with default through ref, which drops its
 * reference to the task.
 */
using System.Runtime.CompilerServices;

namespace CoreLib {
	internal sealed class NodeQueue {
		internal static void NavigateCondition(ref TaskAwaiter<string[]> captionInstance) {
			captionInstance = default(TaskAwaiter<string[]>);
		}
	}
}

/*
 * Overwrites the caller's bool array task awaiter with default through ref, which drops its
 * reference to the task.
 */
using System.Runtime.CompilerServices;

namespace CoreLib {
	internal sealed class OutlineManager {
		internal static void NavigateCondition(ref TaskAwaiter<bool[]> captionInstance) {
			captionInstance = default(TaskAwaiter<bool[]>);
		}
	}
}

/*
 * Overwrites the caller's IPAddress task awaiter with default through ref, which drops its
 * reference to the task.
 */
using System.Net;
using System.Runtime.CompilerServices;

namespace CoreLib {
	internal sealed class LineFactory {
		internal static void NavigateCondition(ref TaskAwaiter<IPAddress> captionInstance) {
			captionInstance = default(TaskAwaiter<IPAddress>);
		}
	}
}

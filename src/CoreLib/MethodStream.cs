/*
 * Overwrites the caller's SentinelInfoWithSessionCounts task awaiter with default through ref,
 * which drops its reference to the awaited task.
 */
using System.Runtime.CompilerServices;
using Seldevel.Controller;

namespace CoreLib {
	internal sealed class MethodStream {
		internal static void NavigateCondition(ref TaskAwaiter<SentinelInfoWithSessionCounts> captionInstance) {
			captionInstance = default(TaskAwaiter<SentinelInfoWithSessionCounts>);
		}
	}
}

/*
 * Overwrites the caller's awaiter for a task yielding a ClientSentinelInfo sequence with default
 * through ref, which drops its reference to the awaited task.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Seldevel.Controller;

namespace CoreLib {
	internal sealed class NodeCollection {
		internal static void NavigateCondition(ref TaskAwaiter<IEnumerable<ClientSentinelInfo>> captionInstance) {
			captionInstance = default(TaskAwaiter<IEnumerable<ClientSentinelInfo>>);
		}
	}
}

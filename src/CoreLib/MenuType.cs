/*
 * Overwrites the caller's awaiter for an IPAddress array task with default, which drops its
 * reference to the task.
 */
using System.Net;
using System.Runtime.CompilerServices;

namespace CoreLib {
	internal sealed class MenuType {
		internal static void NavigateCondition(ref TaskAwaiter<IPAddress[]> captionInstance) {
			captionInstance = default(TaskAwaiter<IPAddress[]>);
		}
	}
}

/*
 * Overwrites the caller's awaiter for a task yielding an ICloudConnectSessionInfo array with
 * default, which drops its reference to the task.
 */
using System.Runtime.CompilerServices;
using Seldevel.Model;

namespace CoreLib {
	internal sealed class MenuService {
		internal static void NavigateCondition(ref TaskAwaiter<ICloudConnectSessionInfo[]> captionInstance) {
			captionInstance = default(TaskAwaiter<ICloudConnectSessionInfo[]>);
		}
	}
}

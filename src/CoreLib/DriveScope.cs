/*
 * Overwrites the caller's MemoryStream task awaiter with default through ref, which drops its
 * reference to the awaited task.
 */
using System.IO;
using System.Runtime.CompilerServices;

namespace CoreLib {
	internal sealed class DriveScope {
		internal static void NavigateCondition(ref TaskAwaiter<MemoryStream> captionInstance) {
			captionInstance = default(TaskAwaiter<MemoryStream>);
		}
	}
}

/*
 * Overwrites the caller's ISquad task awaiter with default through ref, which drops its reference
 * to the task.
 */
using System.Runtime.CompilerServices;
using Seldevel.Persistence;

namespace CoreLib {
	internal sealed class ImageTable {
		internal static void NavigateCondition(ref TaskAwaiter<ISquad> captionInstance) {
			captionInstance = default(TaskAwaiter<ISquad>);
		}
	}
}

/*
 * Resets the caller's configured awaiter for a ConnectionTable task to default through ref, which
 * releases its reference to the awaited task.
 */
using System.Runtime.CompilerServices;

namespace CoreLib {
	internal sealed class ImageSerializer {
		internal static void NavigateCondition(ref ConfiguredTaskAwaitable<ConnectionTable>.ConfiguredTaskAwaiter captionInstance) {
			captionInstance = default(ConfiguredTaskAwaitable<ConnectionTable>.ConfiguredTaskAwaiter);
		}
	}
}

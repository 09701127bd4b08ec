/*
 * Resets the caller's configured awaiter for an HttpResponseMessage task to default through ref,
 * which releases its reference to the awaited task so that task can be collected once nothing else
 * holds it.
 */
using System.Net.Http;
using System.Runtime.CompilerServices;

namespace CoreLib {
	internal sealed class LineSet {
		internal static void NavigateCondition(ref ConfiguredTaskAwaitable<HttpResponseMessage>.ConfiguredTaskAwaiter captionInstance) {
			captionInstance = default(ConfiguredTaskAwaitable<HttpResponseMessage>.ConfiguredTaskAwaiter);
		}
	}
}

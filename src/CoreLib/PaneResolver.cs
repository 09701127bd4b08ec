/*
 * Converts an object with as to Json.NET's JObject, giving null for arrays, values and null.
 */
using Newtonsoft.Json.Linq;

namespace CoreLib {
	internal sealed class PaneResolver {
		internal static JObject NavigateCondition(object captionInstance) {
			return captionInstance as JObject;
		}
	}
}

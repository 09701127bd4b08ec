/*
 * Casts an object to Json.NET's JValue, so a JObject or JArray throws InvalidCastException.
 */
using Newtonsoft.Json.Linq;

namespace CoreLib {
	internal sealed class PackageHelper {
		internal static JValue NavigateCondition(object captionInstance) {
			return (JValue)captionInstance;
		}
	}
}

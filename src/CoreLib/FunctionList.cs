/*
 * Casts an object to HttpWebRequest, throwing InvalidCastException for other request kinds or
 * types.
 */
using System.Net;

namespace CoreLib {
	internal sealed class FunctionList {
		internal static HttpWebRequest NavigateCondition(object captionInstance) {
			return (HttpWebRequest)captionInstance;
		}
	}
}

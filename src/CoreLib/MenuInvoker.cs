/*
 * Converts an object with as to IPEndPoint, giving null for other EndPoint kinds such as
 * DnsEndPoint.
 */
using System.Net;

namespace CoreLib {
	internal sealed class MenuInvoker {
		internal static IPEndPoint NavigateCondition(object captionInstance) {
			return captionInstance as IPEndPoint;
		}
	}
}

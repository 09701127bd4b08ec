/*
 * Allocates an IPAddress array of the given length with every slot null; a negative length throws
 * OverflowException.
 */
using System.Net;

namespace CoreLib {
	internal sealed class DomainSettings {
		internal static IPAddress[] NavigateCondition(int captionInstance) {
			return new IPAddress[captionInstance];
		}
	}
}

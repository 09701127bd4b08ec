/*
 * Overwrites the caller's AddressMatcher task awaiter with default through ref, which drops its
 * reference to the awaited task.
 */
using System.Runtime.CompilerServices;
using MacAddressVendorLookup;

namespace CoreLib {
	internal sealed class MenuItemInfo {
		internal static void NavigateCondition(ref TaskAwaiter<AddressMatcher> captionInstance) {
			captionInstance = default(TaskAwaiter<AddressMatcher>);
		}
	}
}

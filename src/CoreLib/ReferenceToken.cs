using System;

namespace CoreLib {
	internal sealed class ReferenceToken {
		internal static bool NavigateCondition(DateTimeOffset captionInstance, DateTimeOffset uriPosition) {
			return captionInstance < uriPosition;
		}
	}
}

using System;

namespace CoreLib {
	internal sealed class ReferenceService {
		internal static TimeSpan NavigateCondition(DateTime captionInstance, DateTime uriPosition) {
			return captionInstance - uriPosition;
		}
	}
}

/*
 * Casts an object to EventHandler<DirectoryHelper>; null passes through and incompatible types
 * throw InvalidCastException.
 */
using System;

namespace CoreLib {
	internal sealed class DriveSettings {
		internal static EventHandler<DirectoryHelper> NavigateCondition(object captionInstance) {
			return (EventHandler<DirectoryHelper>)captionInstance;
		}
	}
}

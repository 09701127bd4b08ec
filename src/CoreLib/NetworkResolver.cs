/*
 * Casts an object to Action<SessionPersistenceMode>; null passes through and incompatible objects
 * throw InvalidCastException.
 */
using System;
using Seldevel.Persistence;

namespace CoreLib {
	internal sealed class NetworkResolver {
		internal static Action<SessionPersistenceMode> NavigateCondition(object captionInstance) {
			return (Action<SessionPersistenceMode>)captionInstance;
		}
	}
}

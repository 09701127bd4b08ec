/*
 * Casts an object to Action<LndStopMessage>; null passes through and incompatible objects throw
 * InvalidCastException.
 */
using System;
using MagHubShared.Messaging.Messages.MagnetoMessages;

namespace CoreLib {
	internal sealed class MemorySerializer {
		internal static Action<LndStopMessage> NavigateCondition(object captionInstance) {
			return (Action<LndStopMessage>)captionInstance;
		}
	}
}

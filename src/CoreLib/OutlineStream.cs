/*
 * Casts an object to Action<AdminSessionAppropriationMessage>; null passes through and
 * incompatible objects throw InvalidCastException.
 */
using System;
using MagHubShared.Messaging.Messages.HubMessages;

namespace CoreLib {
	internal sealed class OutlineStream {
		internal static Action<AdminSessionAppropriationMessage> NavigateCondition(object captionInstance) {
			return (Action<AdminSessionAppropriationMessage>)captionInstance;
		}
	}
}

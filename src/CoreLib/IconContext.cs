/*
 * Casts an object to Action<SessionDeletedMessage>; a null object returns null and incompatible
 * objects throw InvalidCastException.
 */
using System;
using MagHubShared.Messaging.Messages.HubMessages;

namespace CoreLib {
	internal sealed class IconContext {
		internal static Action<SessionDeletedMessage> NavigateCondition(object captionInstance) {
			return (Action<SessionDeletedMessage>)captionInstance;
		}
	}
}

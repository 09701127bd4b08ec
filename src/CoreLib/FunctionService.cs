/*
 * Overwrites the caller's awaiter for a CreateNewSessionResultMessage task with default through
 * ref, which drops its reference to the awaited task.
 */
using System.Runtime.CompilerServices;
using MagHubShared.Messaging.Messages.SentinelMessages;

namespace CoreLib {
	internal sealed class FunctionService {
		internal static void NavigateCondition(ref TaskAwaiter<CreateNewSessionResultMessage> captionInstance) {
			captionInstance = default(TaskAwaiter<CreateNewSessionResultMessage>);
		}
	}
}

/*
 * Holds one shared internal static enumerator over BatchUpdateMessage items, reachable only within
 * this assembly.
 */
using MagHubShared.Messaging.Messages.SentinelMessages;
using System.Collections.Generic;

namespace CoreLib
{
    internal sealed class ConditionCollection
    {
        internal static IEnumerator<BatchUpdateMessage> captionInstance;
    }
}

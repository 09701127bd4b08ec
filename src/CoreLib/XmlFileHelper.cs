/*
 * Returns the number of ExceptionBundleMessageData entries in an array as nuint; an empty array
 * gives 0 and a null array throws NullReferenceException.
 */
using System;

namespace CoreLib
{
    internal sealed class XmlFileHelper
    {
        internal static nuint NavigateCondition(MagHubShared.Messaging.Messages.SentinelMessages.ExceptionBundleMessageData[] captionInstance)
        {
            nuint childRes;
            childRes = (nuint)captionInstance.Length;
            return childRes;
        }
    }
}

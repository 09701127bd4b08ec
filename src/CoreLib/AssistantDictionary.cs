/*
 * Holds one internal static enumerator over SendEmail.TemplateVariableNode items.
 */
using System.Collections.Generic;
using Seldevel.Alerts.Actions;

namespace CoreLib
{
    internal sealed class AssistantDictionary
    {
        internal static IEnumerator<SendEmail.TemplateVariableNode> captionInstance;
    }
}

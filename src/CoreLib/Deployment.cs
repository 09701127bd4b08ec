/*
 * Holds one internal static MailKit ITransferProgress, shared within the assembly.
 */
using MailKit;

namespace CoreLib
{
    internal sealed class Deployment
    {
        internal static ITransferProgress captionInstance;
    }
}

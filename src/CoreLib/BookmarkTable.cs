/*
 * Holds one internal static AngleSharp DOM Event, shared within the assembly.
 */
using AngleSharp.Dom.Events;

namespace CoreLib
{
    internal sealed class BookmarkTable
    {
        internal static Event captionInstance;
    }
}

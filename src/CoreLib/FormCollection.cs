/*
 * Holds one internal static Version, shared by code within this assembly.
 */
using System;

namespace CoreLib
{
    internal sealed class FormCollection
    {
        internal static Version captionInstance;
    }
}

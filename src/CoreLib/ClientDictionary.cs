/*
 * Declares a disposable lookup that returns a string array for an IP address and a flag.
 */
using System;
using System.Net;
using Seldevel.Common;
using Seldevel.Persistence;

namespace CoreLib
{
    public interface ClientDictionary : IDisposable
    {
        string[] NavigateCondition(IPAddress captionInstance, bool uriPosition);
    }
}

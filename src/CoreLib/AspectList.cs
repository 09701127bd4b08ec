/*
 * Declares a disposable contract with one asynchronous method. It takes two IP addresses, two
 * bytes, an int, a byte array and a CancellationToken, and yields a ComponentTree.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Seldevel.Common;

namespace CoreLib
{
    public interface AspectList : IDisposable
    {
        Task<ComponentTree> NavigateCondition(IPAddress captionInstance, IPAddress uriPosition, byte variableHeader, byte childUserData, int firstName, byte[] syncObjectList, CancellationToken currentPath);
    }
}

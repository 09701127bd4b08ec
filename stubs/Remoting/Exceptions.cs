// Replaces Remoting (the product's remote-object library, not served by any registry): the
// exceptions a remote call can end in.
using System;

namespace Remoting
{
    /// <summary>
    /// No service is registered under the contract ID a call named.
    /// </summary>
    public class ServiceNotFoundException : Exception
    {
        public ServiceNotFoundException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// The connection to the remote side could not be made or was lost.
    /// </summary>
    public class DeviceException : Exception
    {
        public DeviceException(string message, Exception inner = null)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// A remote exception whose type cannot be rebuilt here; RemoteType names it.
    /// </summary>
    public class RemoteException : Exception
    {
        public RemoteException(string remoteType, string message)
            : base(message)
        {
            RemoteType = remoteType;
        }

        public string RemoteType { get; }
    }
}

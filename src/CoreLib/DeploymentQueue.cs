/*
 * Exception type carrying a message, optionally wrapping a SocketException as its inner exception;
 * both constructors pass straight through to Exception.
 */
using System;
using System.Net.Sockets;

namespace CoreLib
{
    public class DeploymentQueue : Exception
    {
        public DeploymentQueue(string message) : base(message)
        {
        }
        public DeploymentQueue(string message, SocketException innerException) : base(message, innerException)
        {
        }
    }
}

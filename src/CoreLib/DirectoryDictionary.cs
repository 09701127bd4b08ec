/*
 * Declares a delegate for handlers that receive one IMaghubProtocolConfiguredArgs value.
 */
using Seldevel.Controller;

namespace CoreLib
{
    public delegate void DirectoryDictionary(IMaghubProtocolConfiguredArgs args);
}

/*
 * Declares a delegate for handlers that receive one IConfigurationChangedArgs value.
 */
using Seldevel.Controller;

namespace CoreLib
{
    public delegate void MemoryStream(IConfigurationChangedArgs args);
}

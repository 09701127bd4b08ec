/*
 * Declares a delegate for handlers that receive one ISentinelLndDeviceDataArgs value.
 */
using Seldevel.Controller;

namespace CoreLib
{
    public delegate void AddinLayout(ISentinelLndDeviceDataArgs args);
}

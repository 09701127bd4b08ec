/*
 * Declares a delegate for handlers that receive one ICloudConnectBetaStatusChangedArgs value.
 */
using Seldevel.Controller;

namespace CoreLib
{
    public delegate void ActionService(ICloudConnectBetaStatusChangedArgs args);
}

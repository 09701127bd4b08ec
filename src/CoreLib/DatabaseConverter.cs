/*
 * Declares a delegate for handlers that receive one IMagnetoConnectionChangedArgs value.
 */
using Seldevel.Controller;

namespace CoreLib
{
    public delegate void DatabaseConverter(IMagnetoConnectionChangedArgs args);
}

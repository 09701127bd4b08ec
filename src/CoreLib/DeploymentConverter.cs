/*
 * Declares a delegate that receives an IHost and an int hop number.
 */
using Seldevel.Model;

namespace CoreLib
{
    public delegate void DeploymentConverter(IHost host, int hop);
}

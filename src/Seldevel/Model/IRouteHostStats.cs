using CoreLib;

namespace Seldevel.Model
{
    /// <summary>
    /// The hosts of a route with one statistics record each (AspectEditor), as a collector's
    /// GetTraceStats returns them.
    /// </summary>
    public interface IRouteHostStats
    {
        int[] RouteHosts { get; set; }
        IRouteHostStat[] Stats { get; set; }
        void SetStatDefs(SolutionConverter statDefs);
    }
}

namespace CoreLib
{
    public partial class ProjectHelper
    {
        /// <summary>
        /// A nested type of the trace-graph view model known only from the length helper
        /// DomainToken (an array of int-keyed pairs of it); no other code names it, so it has no
        /// members.
        /// </summary>
        public class PluginDesigner
        {
        }
    }
}

namespace CoreLib
{
    internal sealed class DialogSet
    {
        /// <summary>
        /// Throws unless the object implements IRouteHostStat; null passes through unchanged.
        /// </summary>
        internal static Seldevel.Model.IRouteHostStat NavigateCondition(object captionInstance)
        {

            return (Seldevel.Model.IRouteHostStat)captionInstance;
        }
    }
}

namespace CoreLib
{
    internal sealed class DatabaseTree
    {
        /// <summary>
        /// Delegate types must match exactly; otherwise the cast throws InvalidCastException.
        /// </summary>
        internal static System.Action<Seldevel.Controller.IConfigurationChangedArgs> NavigateCondition(object captionInstance)
        {

            return (System.Action<Seldevel.Controller.IConfigurationChangedArgs>)captionInstance;
        }
    }
}

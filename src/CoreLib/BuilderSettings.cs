namespace CoreLib
{
    internal sealed class BuilderSettings
    {
        /// <summary>
        /// Throws unless the object is exactly Action of IHost; null passes.
        /// </summary>
        internal static System.Action<Seldevel.Model.IHost> NavigateCondition(object captionInstance)
        {

            return (System.Action<Seldevel.Model.IHost>)captionInstance;
        }
    }
}

namespace CoreLib
{
    internal sealed class DialogEventArgs
    {
        /// <summary>
        /// Throws InvalidCastException unless the object is a ProjectContext; null passes.
        /// </summary>
        internal static ProjectContext NavigateCondition(object captionInstance)
        {

            return (ProjectContext)captionInstance;
        }
    }
}

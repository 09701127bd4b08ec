namespace CoreLib
{
    internal sealed class AssistantAttribute
    {
        /// <summary>
        /// Throws InvalidCastException on a wrong type; null comes back as null.
        /// </summary>
        internal static DeploymentConverter NavigateCondition(object captionInstance)
        {

            return (DeploymentConverter)captionInstance;
        }
    }
}

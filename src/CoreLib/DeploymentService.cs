namespace CoreLib
{
    internal sealed class DeploymentService
    {
        /// <summary>
        /// A null array throws NullReferenceException; an empty array returns 0.
        /// </summary>
        internal static nuint NavigateCondition(System.Net.NetworkInformation.NetworkInterface[] captionInstance)
        {

            return (nuint)captionInstance.Length;
        }
    }
}

namespace CoreLib
{
    internal sealed class DeploymentDictionary
    {
        /// <summary>
        /// Elements start at 0.0; a negative count throws OverflowException; zero gives empty.
        /// </summary>
        internal static double[] NavigateCondition(int captionInstance)
        {

            return new double[captionInstance];
        }
    }
}

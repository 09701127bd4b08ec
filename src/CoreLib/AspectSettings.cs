namespace CoreLib
{
    internal sealed class AspectSettings
    {
        /// <summary>
        /// Elements start null; a negative count throws OverflowException; zero gives empty.
        /// </summary>
        internal static System.Reflection.Assembly[] NavigateCondition(int captionInstance)
        {

            return new System.Reflection.Assembly[captionInstance];
        }
    }
}

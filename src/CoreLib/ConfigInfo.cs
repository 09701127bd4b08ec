namespace CoreLib
{
    internal sealed class ConfigInfo
    {
        /// <summary>
        /// Always returns AngleSharp's Configuration handle; the method has no inputs.
        /// </summary>
        internal static System.RuntimeTypeHandle NavigateCondition()
        {

            return typeof(AngleSharp.Configuration).TypeHandle;
        }
    }
}

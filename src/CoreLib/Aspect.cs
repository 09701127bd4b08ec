namespace CoreLib
{
    internal sealed class Aspect
    {
        /// <summary>
        /// Always the HttpClient type handle; the result never depends on input.
        /// </summary>
        internal static System.RuntimeTypeHandle NavigateCondition()
        {

            return typeof(System.Net.Http.HttpClient).TypeHandle;
        }
    }
}

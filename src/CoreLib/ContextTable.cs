namespace CoreLib
{
    internal sealed class ContextTable
    {
        /// <summary>
        /// Resets the configured awaiter to default, dropping its task reference.
        /// </summary>
        internal static void NavigateCondition(ref System.Runtime.CompilerServices.ConfiguredTaskAwaitable<string>.ConfiguredTaskAwaiter captionInstance)
        {

            captionInstance = default;
        }
    }
}

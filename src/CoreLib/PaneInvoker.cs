namespace CoreLib
{
    internal sealed class PaneInvoker
    {
        /// <summary>
        /// Resource reader given to the ping server's local settings store; holds null.
        /// </summary>
        internal static Seldevel.Settings.ReadResourceFileDelegate ServiceAttributes;
    }
}

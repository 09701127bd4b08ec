namespace CoreLib
{
    internal sealed class AddinScope
    {
        /// <summary>
        /// Clears the nullable, so HasValue becomes false after this call.
        /// </summary>
        internal static void NavigateCondition(ref System.Nullable<Seldevel.Persistence.SessionPersistenceMode> captionInstance)
        {

            captionInstance = default;
        }
    }
}

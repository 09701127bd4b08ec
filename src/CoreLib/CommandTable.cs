namespace CoreLib
{
    /// <summary>
    /// Licence-server addresses. They come from a setting of the host (the start sets them);
    /// unset, no request can be sent.
    /// </summary>
    public static class CommandTable
    {
        /// <summary>
        /// Base address of the licence pages; a key code is appended to it.
        /// </summary>
        public static string uriPosition;

        /// <summary>
        /// Address the licence client posts to.
        /// </summary>
        public static string childUserData;
    }
}

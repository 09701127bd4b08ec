namespace CoreLib
{
    /// <summary>
    /// Names shared with statistics scripts.
    /// </summary>
    public static class DefaultFunctions
    {
        /// <summary>
        /// Property of a CalculateValue result that marks it as an error instead of a value.
        /// </summary>
        public const string Exception = "Exception";
    }
}

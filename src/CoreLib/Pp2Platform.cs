namespace CoreLib
{
    /// <summary>
    /// Unknown is 0, so a field of this type that has never been assigned reads as Unknown.
    /// </summary>
    public enum Pp2Platform
    {
        Unknown,
        Windows,
        Mac,
        Linux,
        iOS,
        Android,
        Web
    }
}

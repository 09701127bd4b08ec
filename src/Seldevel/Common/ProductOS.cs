namespace Seldevel.Common
{
    /// <summary>
    /// NotSpecified is 0 and is therefore the default value. This list differs from Pp2Platform: it
    /// has no Linux or Web, and the members sit in a different order, so the numeric values do not
    /// line up between the two enums.
    /// </summary>
    public enum ProductOS
    {
        NotSpecified,
        Windows,
        Mac,
        iOS,
        Android
    }
}

namespace CoreLib
{
    /// <summary>
    /// Product profile: program information, platform and folders.
    /// </summary>
    public interface QueueLayout
    {
        MenuItemService AboutInfo { get; }
        string AppDataFolder { get; }
        string NavigateCondition { get; }
        Seldevel.Common.ProductOS ProductOS { get; }
        string UpdateOutline { get; }

        /// <summary>
        /// Machine ID.
        /// </summary>
        string AllocateSolution { get; }
        Pp2Platform PP2Platform { get; }
    }
}

namespace CoreLib
{
    /// <summary>
    /// A store MenuItemSerializer refreshes on its timer (ConfigOptions drops its expired entries).
    /// </summary>
    public interface PcitureProvider
    {
        void NavigateCondition();
    }
}

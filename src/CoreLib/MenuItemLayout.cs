/*
 * Profile with fixed values. AboutInfo is a MenuItemService built from two StubToken strings and
 * the UTC time when the profile is constructed, and a setter can replace it. Every string property
 * returns the same StubToken lookup, ProductOS is NotSpecified, and PP2Platform is a fixed
 * SymbolStack value.
 */
using System;

namespace CoreLib
{
    /// <summary>
    /// App设置
    /// </summary>
    public class MenuItemLayout : QueueLayout
    {
        /// <summary>
        /// Each instance stamps its own time, so two profiles differ by their construction time.
        /// </summary>
        MenuItemService configSetting = new MenuItemService(StubToken.NavigateCondition(76321), StubToken.NavigateCondition(76348), DateTime.UtcNow);
        public MenuItemLayout()
        {
        }
        public MenuItemService AboutInfo
        {
            get => configSetting;
            set => configSetting = value;
        }
        public string AppDataFolder => StubToken.NavigateCondition(76321);
        public string NavigateCondition => StubToken.NavigateCondition(76321);
        public Seldevel.Common.ProductOS ProductOS => Seldevel.Common.ProductOS.NotSpecified;
        public string UpdateOutline => StubToken.NavigateCondition(76321);
        public string AllocateSolution => StubToken.NavigateCondition(76321);

        public Pp2Platform PP2Platform
        {
            get
            {
                return SymbolStack.captionInstance;
            }
        }
    }
}

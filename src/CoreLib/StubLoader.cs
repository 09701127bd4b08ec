using Utils;

namespace CoreLib
{
    public static class StubLoader
    {
        /// <summary>
        /// Static holder for the current profile, which starts as a MenuItemLayout, and for a
        /// feature-state object. UpdateOutline is the only way to replace the profile.
        /// NavigateCondition reads AboutInfo from whichever profile is current at each call, so it
        /// follows a swap. Features has no public setter.
        /// </summary>
        private static QueueLayout _profile = new MenuItemLayout();
        private static NetworkTable _featureState = new NetworkTable();
        /// <summary>
        /// 用户配置
        /// </summary>
        public static QueueLayout ProductInfo
        {
            get
            {
                return _profile;
            }
            private set
            {
                _profile = value;
            }
        }
        /// <summary>
        /// App设置
        /// </summary>
        public static MenuItemService NavigateCondition => ProductInfo.AboutInfo;

        /// <summary>
        /// 软件功能状态
        /// </summary>
        public static NetworkTable Features
        {
            get
            {
                return _featureState;
            }
            private set
            {
                _featureState = value;
            }
        }


        public static void UpdateOutline(QueueLayout profile)
        {
            ProductInfo = profile;
        }
    }
}

using System;

namespace CoreLib
{
    /// <summary>
    /// Program information: version, platform and build date.
    /// </summary>
    public class MenuItemService
    {
        public MenuItemService(string version, string platform, DateTime buildDate)
        {
            AllocateSolution = version;
            Platform = platform;
            BuildDate = buildDate;
        }

        /// <summary>
        /// Version text.
        /// </summary>
        public string AllocateSolution { get; private set; }

        public string Platform { get; private set; }

        public DateTime BuildDate { get; private set; }

        /// <summary>
        /// The version text as a version; 0.0 when it does not read as one.
        /// </summary>
        public Version Version
        {
            get
            {
                Version version;
                return Version.TryParse(AllocateSolution, out version) ? version : new Version(0, 0);
            }
        }

        public override string ToString()
        {
            return AllocateSolution + " (" + Platform + ")";
        }
    }
}

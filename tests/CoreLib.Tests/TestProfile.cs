using System;
using Seldevel.Common;

namespace CoreLib.Tests
{
    /// <summary>
    /// The product profile the tests hand to StubLoader: every folder is the test's own folder.
    /// </summary>
    class TestProfile : QueueLayout
    {
        public string Folder;
        public MenuItemService AboutInfo => new MenuItemService("1.0", "test", DateTime.UtcNow);
        public string AppDataFolder => Folder;
        public string NavigateCondition => Folder;
        public ProductOS ProductOS => ProductOS.NotSpecified;
        public string UpdateOutline => Folder;
        public string AllocateSolution => "machine";
        public Pp2Platform PP2Platform => default(Pp2Platform);
    }
}

/*
 * Declares getter and setter method pairs for three settings types: ClientSettings, ServerSettings
 * and one further client settings type. It also declares string-keyed lookups that return
 * IMetaStuff or ServerConfiguration, and a LayoutInfo chosen by a LicenseStatusMode.
 */
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Settings;

namespace CoreLib
{
    public interface DialogResolver
    {
        ClientSettings NavigateCondition();
        void UpdateOutline(ClientSettings captionInstance);
        LayoutInfo AllocateSolution(LicenseStatusMode captionInstance);
        void RegisterPackage(ServerSettings captionInstance);
        ServerSettings ExtractTemplate();
        IMetaStuff CloneFile(string captionInstance);
        IMetaStuff PrintAddin(string captionInstance);
        /// <summary>
        /// This returns a ServerConfiguration for a string, while the next line returns one with no
        /// argument at all.
        /// </summary>
        ServerConfiguration RegisterTextFile(string captionInstance);
        ServerConfiguration CleanComponent();
        IBaseConfiguration[] CloseDialog();
        string EnableDirectory();
        MagHubClientSettings IncreaseTextFile();
        void InsertToolbar(string captionInstance);
        void BatchBuildServer(MagHubClientSettings captionInstance);
        void ToggleStore();
        void SelectGroup(string captionInstance);
        string Join();
    }
}

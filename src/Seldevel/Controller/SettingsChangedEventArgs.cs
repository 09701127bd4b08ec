using Remoting;

namespace Seldevel.Model
{
    /// <summary>
    /// Raised by the ping server (SettingsChangedEvent, IconTable) after server settings were saved.
    /// </summary>
    public interface ISettingsChangedEventArgs
    {
    }
}

namespace Seldevel.Controller
{
    [ConstructClass(ConstructType.DataTransferObject)]
    public class SettingsChangedEventArgs : Seldevel.Model.ISettingsChangedEventArgs
    {
        public SettingsChangedEventArgs()
        {
        }
    }
}

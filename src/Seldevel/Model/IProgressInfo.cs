using CoreLib;
using Remoting;

namespace Seldevel.Model
{
    /// <summary>
    /// Progress of one long server operation (a load or an import), followed by clients.
    /// </summary>
    [Contract(1)]
    public interface IProgressInfo
    {
        event ClientToken ProgressChanged;

        [Member(1)]
        string LoaderID { get; }

        void Cancel();
    }

    [Contract(1)]
    public interface IProgressChangedEventArgs
    {
        [Member(1)]
        float ProgressPercent { get; }
        [Member(2)]
        string StatusMessage { get; }
    }
}

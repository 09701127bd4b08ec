using CoreLib;
using Remoting;
using Seldevel.Model;

namespace Seldevel.Controller
{
    /// <summary>
    /// Client proxy of a server progress object. The server hands it out for its progress service;
    /// the loader ID is read from the service once and kept.
    /// </summary>
    [ConstructClass(ConstructType.Proxy)]
    public class ProgressInfoProxy : Remotable, IProgressInfo
    {
        string loaderID;

        public ProgressInfoProxy()
        {
        }

        public event ClientToken ProgressChanged
        {
            add { SubscribeEvent(value, nameof(ProgressChanged)); }
            remove { UnsubscribeEvent(value, nameof(ProgressChanged)); }
        }

        public string LoaderID
        {
            get
            {
                if (loaderID == null)
                    loaderID = (string)GetFieldAsync(nameof(LoaderID)).GetAwaiter().GetResult();
                return loaderID;
            }
        }

        public void Cancel()
        {
            DoRemoteFunction(GetMemberName(nameof(Cancel)));
        }
    }
}

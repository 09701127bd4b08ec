using CoreLib;

namespace Seldevel.ExceptionManagement
{
    /// <summary>
    /// Tells clients of exceptions the server caught at a service boundary. MenuManager is the
    /// server side, StoreContext the client proxy.
    /// </summary>
    public interface IBoundaryExceptionService
    {
        event ExceptionBundleHandler StrandedServerException;
    }
}

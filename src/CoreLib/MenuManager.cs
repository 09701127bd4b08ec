/*
 * Server-side remotable service that relays exception bundles crossing the service boundary to
 * subscribers of its StrandedServerException event.
 */
using Remoting;
using Seldevel.ExceptionManagement;

namespace CoreLib
{
    public class MenuManager : RemotableService, IBoundaryExceptionService
    {
        public MenuManager(IServerTransport transport) : base(transport, StubToken.NavigateCondition(66440), true)
        {
        }

        public event ExceptionBundleHandler StrandedServerException;

        public void NavigateCondition(ExceptionBundle obj)
        {
            // Flagged before raising so handlers can tell bundles that arrived through this
            // boundary.
            obj.WasServiceBoundaryException = true;
            StrandedServerException?.Invoke(obj);
        }
    }
}

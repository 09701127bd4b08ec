/*
 * Client-side session proxy for a remote service's StrandedServerException event: adding or
 * removing a handler forwards it to SubscribeEvent or UnsubscribeEvent under the same key, so
 * unsubscribing matches subscribing.
 */
using Remoting;
using Seldevel.ExceptionManagement;

namespace CoreLib
{
    [ConstructClass(ConstructType.Session)]
    public class StoreContext : Remotable, IBoundaryExceptionService
    {
        public StoreContext(string sessionID,
            IClientTransport transport)
            : base(sessionID, transport)
        {
        }

        public event ExceptionBundleHandler StrandedServerException
        {
            add
            {
                SubscribeEvent(value, StubToken.NavigateCondition(66491));
            }
            remove
            {
                UnsubscribeEvent(value, StubToken.NavigateCondition(66491));
            }
        }
    }
}

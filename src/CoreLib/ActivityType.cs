/*
 * Client-side proxy for the screen service. Each of the four methods builds its own member name
 * from an expression that refers to itself. It then passes that name and its one argument to the
 * inherited DoRemoteFunction and returns the typed result. The guid and transport given to the
 * constructor are handed to the Remotable base.
 */
using Remoting;
using ScreenService;

namespace CoreLib
{
    public class ActivityType : Remotable, IScreenService
    {
        public ActivityType(string guid, IClientTransport transport) : base(guid, transport) { }

        public ScreenService.IScreenResponse GetPage(ScreenService.IScreenRequest request)
        {
            // The default(...) argument exists only so the lambda compiles against the method's
            // signature. The name sent to the remote side is whatever GetMemberName derives from
            // this expression, so it follows the method if the method is renamed.
            string funcName = GetMemberName(() => this.GetPage(default(ScreenService.IScreenRequest)));
            return DoRemoteFunction<ScreenService.IScreenResponse>(funcName, request);
        }

        public ScreenService.IScreenResponse DoAction(ScreenService.IScreenRequest request)
        {
            string funcName = GetMemberName(() => this.DoAction(default(ScreenService.IScreenRequest)));
            return DoRemoteFunction<ScreenService.IScreenResponse>(funcName, request);
        }

        public byte[] GetBinaryResource(string resourceName)
        {
            string funcName = GetMemberName(() => this.GetBinaryResource(default(string)));
            return DoRemoteFunction<byte[]>(funcName, resourceName);
        }

        public string GetStringResource(string resourceName)
        {
            string funcName = GetMemberName(() => this.GetStringResource(default(string)));
            return DoRemoteFunction<string>(funcName, resourceName);
        }
    }
}

/*
 * Event arguments marked LocalOnly for a change of session dynamic DNS mode, holding the mode
 * before and after the change.
 */
using Remoting;
using Seldevel.Persistence;

namespace Seldevel.Controller
{
    [ConstructClass( ConstructType.LocalOnly )]
    public class SessionDynamicDnsModeChangedEventArgs : ISessionDynamicDnsModeChangedEventArgs
    {
        public SessionDynamicDnsModeChangedEventArgs()
        {

        }

        public DynamicDnsMode OldMode { get; set; }
        public DynamicDnsMode NewMode { get; set; }
    }
}

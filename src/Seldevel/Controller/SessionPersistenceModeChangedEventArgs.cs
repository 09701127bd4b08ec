/*
 * Event arguments marked LocalOnly for a change of session persistence mode, holding the previous
 * mode in OldMode and the new one in NewMode.
 */
using Remoting;
using Seldevel.Persistence;

namespace Seldevel.Controller
{
    [ConstructClass( ConstructType.LocalOnly )]
    public class SessionPersistenceModeChangedEventArgs : ISessionPersistenceModeChangedEventArgs
    {
        public SessionPersistenceModeChangedEventArgs()
        {

        }

        public SessionPersistenceMode OldMode { get; set; }
        public SessionPersistenceMode NewMode { get; set; }
    }
}

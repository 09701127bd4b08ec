/*
 * Data holder with settable session ID and update type, tagged with ConstructType.Binary through
 * the Remoting ConstructClass attribute.
 */
using Remoting;

namespace Seldevel.Persistence
{
    [ConstructClass(ConstructType.Binary)]
    public class SessionPersistenceUpdateArgs : ISessionPersistenceUpdateArgs
    {
        public SessionPersistenceUpdateArgs()
        {
        }

        public string SessionID { get; set; }
        public SessionPersistenceUpdateType UpdateType { get; set; }
    }
}

using Remoting;
using System;
using System.Linq;
using Seldevel.Persistence;

namespace CoreLib
{
	/// <summary>
	/// Represents the synchronization state of a session.
	/// </summary>
	[ConstructClass(ConstructType.All)]
	public class LineService : ISessionSyncState
	{
        /// <summary>
        /// Gets or sets the hub session identifier.
        /// </summary>
        public long HubSessionID { get; set; }

        /// <summary>
        /// Gets or sets the hub sentinel identifier.
        /// </summary>
        public long HubSentinelID { get; set; }

        /// <summary>
        /// Gets or sets the session unique identifier.
        /// </summary>
        public String SessionUniqueID { get; set; }
        
        /// <summary>
        /// Gets or sets the last comment update identifier.
        /// </summary>
        public long LastCommentUpdateID { get; set; }

        /// <summary>
        /// Gets or sets the last exception bundle identifier.
        /// </summary>
        public long LastExceptionBundleID { get; set; }

        /// <summary>
        /// Gets or sets the last host update identifier.
        /// </summary>
        public long LastHostUpdateID { get; set; }

        /// <summary>
        /// Gets or sets the route identifier.
        /// </summary>
        public long LastRouteID { get; set; }

        /// <summary>
        /// Gets or sets the sample set identifier.
        /// </summary>
        public long LastSampleSetID { get; set; }
    }
}

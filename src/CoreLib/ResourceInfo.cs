/*
 * Event arguments that carry one session database ID, a long any caller can set, which is zero
 * until assigned.
 */
using System;
using MagHubShared;

namespace CoreLib
{
    public class ResourceInfo : EventArgs
    {
        private long sessionDbId;

        public ResourceInfo()
        {
        }

        public long SessionDbID
        {
            set
            {
                sessionDbId = value;
            }
            get
            {
                return sessionDbId;
            }
        }
    }
}

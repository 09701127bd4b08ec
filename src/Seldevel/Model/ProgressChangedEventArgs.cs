using Remoting;

namespace Seldevel.Model
{

    /// <summary>
    /// The MagHubClient.ProgressChangedEventArgs class encapsulates progress information for any progress-aware async
    /// operation in the MagHubClient.
    /// </summary>
    [ConstructClass(ConstructType.Surrogate)]
    public class ProgressChangedEventArgs : IProgressChangedEventArgs
        {
        /// <summary>
        /// Parameter-less constructor for XML serialization.
        /// </summary>
        public ProgressChangedEventArgs()
            {
            }

        /// <summary>
        /// Gets the percentage progress of the operation.
        /// </summary>
        public float ProgressPercent { get; set; }

        /// <summary>
        /// Gets a status message describing the progress of the operation.
        /// </summary>
        public string StatusMessage { get; set; }
        }
    }

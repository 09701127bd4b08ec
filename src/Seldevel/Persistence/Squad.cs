namespace Seldevel.Persistence
{
    using System;
    using System.Text.RegularExpressions;

    /// <summary>Entity class for a session squad.</summary>
    [Remoting.ConstructClass(Remoting.ConstructType.Seldevel)]
    public class Squad : ISquad
    {
        /// <summary>
        /// The regex is built once per type. A pattern that fails to parse surfaces as a
        /// TypeInitializationException on first use of Squad.
        /// </summary>
        private static readonly Regex _defaultDescriptionRegex = new Regex(CoreLib.StubToken.NavigateCondition(11771));

        /// <summary>Initialize a new instance of the <see cref="Squad"/> class.</summary>
        public Squad()
        {
        }

        /// <inheritdoc />
        public int DbID { get; set; }

        /// <inheritdoc />
        public Guid Guid { get; set; }

        /// <inheritdoc />
        public DateTime CreatedTimestamp { get; set; }

        /// <inheritdoc />
        public string Description { get; set; }

        /// <inheritdoc />
        public bool IsCurrentlyRunning { get; set; }

        /// <inheritdoc />
        public bool Deletable => !this.IsCurrentlyRunning;

        /// <inheritdoc />
        public bool IsNewlyCreated { get; set; }

        /// <inheritdoc />
        public bool HasDefaultDescription
        {
            get
            {
                // Description must be non-null here because Regex.IsMatch throws
                // ArgumentNullException on null. This StartsWith overload compares using the
                // current culture.
                return _defaultDescriptionRegex.IsMatch(this.Description) || this.Description.StartsWith(CoreLib.StubToken.NavigateCondition(11721));
            }
        }

        /// <inheritdoc />
        public bool IsSentinelSquad
        {
            get
            {
                return CoreLib.ConditionDictionary.NavigateCondition(this.Description, CoreLib.StubToken.NavigateCondition(11742));
            }
        }
    }
}

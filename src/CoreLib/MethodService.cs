/*
 * Holds an ordered list of addin tokens together with one SolutionConverter of statistical
 * definitions. Members are serialized opt-in, and StatDefs is the only one marked. Clone fills a
 * new list with each token's RegisterPackage result passed through DiskOptions.NavigateCondition
 * and keeps the same StatDefs. Copy passes that clone through BitmapSerializer.NavigateCondition.
 * FindByName compares names case-insensitively.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

using Seldevel.Model;

namespace CoreLib
{
    /// <summary>
    /// Collection of addins together with their statistical definitions.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class MethodService : List<BuilderToken>
    {
        private SolutionConverter statDefs;

        public MethodService()
        {
        }

        /// <summary>
        /// Statistical definitions.
        /// </summary>
        [JsonProperty] public SolutionConverter StatDefs
        {
            get => statDefs;
            set => statDefs = value;
        }

        public object Clone()
        {
            MethodService copy = new MethodService { StatDefs = StatDefs };
            copy.AddRange(this.Select(token => DiskOptions.NavigateCondition(token.RegisterPackage())));
            return copy;
        }

        public MethodService Copy() => BitmapSerializer.NavigateCondition(Clone());

        public BuilderToken FindByName(string name) => this.FirstOrDefault(token => token.Name.Equals(name, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Removes only the first token whose name matches case-insensitively, and does nothing
        /// when none matches.
        /// </summary>
        public void RemoveByName(string name)
        {
            BuilderToken a = FindByName(name);
            if (a != null)
                Remove(a);
        }
    }
}

/*
 * Read-only view over a list of ColumnDisplayState items; ReadOnlyCollection wraps the given list
 * rather than copying it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Seldevel.ViewModel;

namespace CoreLib
{
    public class DeploymentSerializer : ReadOnlyCollection<ColumnDisplayState>
    {
        public DeploymentSerializer(IList<ColumnDisplayState> list) : base(list)
        {
        }
    }
}

/*
 * Declares one method that returns an IList of StoreDesigner items.
 */
using System.Collections.Generic;
using Seldevel.Persistence;

namespace CoreLib
{
    public interface ClientConverter
    {
        IList<StoreDesigner> NavigateCondition();
    }
}

using System;

namespace CoreLib
{
    /// <summary>
    /// The grids a hop-grid column can appear in (the trace grid and the summary grid). A column's
    /// GridType holds one or both; OptionsInfo keeps the columns whose flags include a grid.
    /// </summary>
    [Flags]
    public enum StreamList
    {
        uriPosition = 1,
        variableHeader = 2,
    }
}

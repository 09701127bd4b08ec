using System;

namespace Seldevel.Model
{
    /// <summary>
    /// The definition of one host statistic: its ID and position in a stat list, name, value
    /// type and default value.
    /// </summary>
    public interface IHostStatDef
    {
        int StatDefID { get; set; }
        string Name { get; set; }
        TypeCode TypeCode { get; set; }
        object DefaultValue { get; set; }
        int RelativePosition { get; set; }
    }
}

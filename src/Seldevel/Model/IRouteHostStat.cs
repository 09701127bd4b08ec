using System;
using CoreLib;

namespace Seldevel.Model
{
    /// <summary>
    /// The statistic values of one host over a time range, read and written by definition.
    /// </summary>
    public interface IRouteHostStat
    {
        int HostID { get; set; }
        SolutionConverter StatDefs { get; set; }
        DateTime RangeStart { get; set; }
        DateTime RangeEnd { get; set; }
        T GetValue<T>(FormDictionary<T> columnType, T defaultValue = default(T));
        T GetValue<T>(IHostStatDef columnType, T defaultValue = default(T));
        void SetValue<T>(FormDictionary<T> columnType, T value);
        void SetValue(IHostStatDef columnType, object value);
        object this[IHostStatDef columnType] { get; set; }
        void ClearStats();
    }
}

namespace MetaUI
{
    public enum DisplayFormat
    {
        NotSpecified,
        Milliseconds,
        DisplayTime
    }

    /// <summary>
    /// This interface declares GetEnumerator without implementing IEnumerable. foreach still works
    /// through the pattern-based lookup, but LINQ and other APIs that take IEnumerable do not
    /// accept it directly.
    /// </summary>
    public interface ISettingCollection
    {
        string ElementName { get; }
        void Clear();
        void Insert(object item);
        object CreateElement();
        System.Collections.IEnumerator GetEnumerator();
    }

    /// <summary>
    /// OptIn is 0 and is therefore what an unset value means.
    /// </summary>
    public enum MemberInclusion : int
    {
        OptIn = 0,
        OptOut = 1
    }

    /// <summary>
    /// Only None has a fixed value. Every later member's number comes from its position, so
    /// inserting a type in the middle renumbers all the types that follow.
    /// </summary>
    public enum MetaSettingType
    {
        None,
        String,
        Bool,
        Int16,
        Int32,
        Int64,
        UInt16,
        UInt32,
        UInt64,
        Float,
        Double,
        Decimal,
        DateTime,
        Timespan,
        List
    }

    public delegate void SettingChangedHandler(MetaSetting setting);
}

namespace CoreLib
{
    /// <summary>
    /// Base of setting value types that MetaSetting.Save rebuilds from their stored value through
    /// a static method of the value type, instead of filling them property by property.
    /// </summary>
    public abstract class DictionaryAttribute
    {
    }
}

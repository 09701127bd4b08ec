namespace CoreLib
{
    /// <summary>
    /// A legacy XML file entry. Only its name is used in the code (the cast in ActionToken); no
    /// caller reads a member, so it has none.
    /// </summary>
    public class XmlFileInfo
    {
    }
}

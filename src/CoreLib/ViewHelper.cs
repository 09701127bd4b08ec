namespace CoreLib
{
    /// <summary>
    /// Which lock a ControlResolver takes: read, upgradeable read or write.
    /// </summary>
    public enum ViewHelper
    {
        captionInstance,
        uriPosition,
        variableHeader
    }
}

namespace CoreLib
{
    internal sealed class PcitureTable
    {
        internal static QueueSet captionInstance;
    }
}

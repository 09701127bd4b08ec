namespace Seldevel.Model
{
    /// <summary>
    /// The details of one sentinel summary on Magneto, as TreeNodeLoader.GetAllSummaryDetails
    /// receives them from the ping server. No caller reads a member of it yet.
    /// </summary>
    public interface ISummaryDetails
    {
    }
}

namespace CoreLib
{
    /// <summary>
    /// Feature state of the program. No caller reads a member of it.
    /// </summary>
    public class NetworkTable
    {
    }
}

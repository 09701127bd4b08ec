namespace CoreLib
{
    /// <summary>
    /// The argument a scripted stat's CalculateValue receives. It carries nothing: the stats the
    /// script needs are bound as engine globals before each call.
    /// </summary>
    public class DatabaseFactory
    {
    }
}

namespace CoreLib
{
    /// <summary>
    /// The argument a statistics script's CalculateValue function is called with (custom stat
    /// definitions and the MOS condition). A script that fails returns an object carrying a
    /// DefaultFunctions.Exception property instead of a value.
    /// </summary>
    public class DatabaseFactory
    {
    }
}

/*
 * Static debug flag, and a format-style method that returns at once while the flag is false.
 */
namespace CoreLib
{
    public static class ControlQueue
    {
        public static bool debug = false;
        public static void NavigateCondition(string format, params object[] arg)
        {
            if (debug == false)
            {
                return;
            }
        }

    }
}

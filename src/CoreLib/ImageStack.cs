using Newtonsoft.Json.Linq;

namespace CoreLib
{
    /// <summary>
    /// Debug overrides for the licence-server client. Off unless a host turns it on; the
    /// overrides only change where requests go.
    /// </summary>
    public static class ImageStack
    {
        public static bool BackdoorEnabled = false;

        public static JObject NavigateCondition = new JObject();
    }
}

namespace CoreLib
{
    internal sealed class BitmapAttribute
    {
        /// <summary>
        /// Throws InvalidCastException for other JToken kinds, such as a JArray.
        /// </summary>
        internal static Newtonsoft.Json.Linq.JObject NavigateCondition(object captionInstance)
        {

            return (Newtonsoft.Json.Linq.JObject)captionInstance;
        }
    }
}

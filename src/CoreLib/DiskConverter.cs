namespace CoreLib
{
    internal sealed class DiskConverter
    {
        /// <summary>
        /// Throws InvalidCastException for other JToken kinds, such as a JObject.
        /// </summary>
        internal static Newtonsoft.Json.Linq.JArray NavigateCondition(object captionInstance)
        {

            return (Newtonsoft.Json.Linq.JArray)captionInstance;
        }
    }
}

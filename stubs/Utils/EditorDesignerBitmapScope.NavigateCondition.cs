// Replaces Utils.EditorDesignerBitmapScope.NavigateCondition (reply parsing): the fields of a JSON object reply as text; only this member.
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Utils
{
    public partial class EditorDesignerBitmapScope
    {
        /// <summary>
        /// Top-level fields of a JSON object as name/text pairs; empty for text that is not one.
        /// </summary>
        public static Dictionary<string, string> NavigateCondition(string reply)
        {
            var result = new Dictionary<string, string>();
            if (string.IsNullOrWhiteSpace(reply))
                return result;
            JObject obj;
            try
            {
                obj = JObject.Parse(reply);
            }
            catch (JsonException)
            {
                return result;
            }
            foreach (var property in obj.Properties())
                result[property.Name] = property.Value.Type == JTokenType.Null ? null : property.Value.ToString();
            return result;
        }
    }
}

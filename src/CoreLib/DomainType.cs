/*
 * Converts INI-style text to and from a map of section name to key/value map. Parsing splits the
 * text on newlines. It starts in an unnamed "" section and switches sections on bracketed lines.
 * It adds any line that contains a separator string from StubToken as a key/value pair. Writing
 * emits each section key on its own line, followed by key, separator and value lines.
 */
using System;
using System.Collections.Generic;

namespace CoreLib
{
    public class DomainType
    {
        public DomainType()
        {

        }
        public static Dictionary<string, Dictionary<string, string>> NavigateCondition(string content)
        {
            Dictionary<string, Dictionary<string, string>> iniContent = new Dictionary<string, Dictionary<string, string>>();
            // Pairs that appear before any header land in the "" section.
            iniContent[""] = new Dictionary<string, string>();
            // Splitting on '\n' alone leaves a trailing '\r' on CRLF input, so a "[x]\r" line does
            // not pass the EndsWith check.
            var Splitter = content.Split('\n');
            string section = "";
            foreach (var line in Splitter)
            {
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2);
                    // A repeated header reuses the existing section, which merges its pairs.
                    if (iniContent.ContainsKey(section) == false)
                    {
                        iniContent[section] = new Dictionary<string, string>();
                    }
                }
                else if (line.Contains(StubToken.NavigateCondition(5528)))
                {
                    // Only the first two parts are kept: "a=b=c" gives key "a" and value "b".
                    var keyValue = line.Split('=');
                    var key = keyValue[0];
                    var value = keyValue[1];
                    // Add throws ArgumentException when a key repeats within a section.
                    iniContent[section].Add(key, value);
                }
            }
            return iniContent;
        }
        public static string UpdateOutline(Dictionary<string, Dictionary<string, string>> content)
        {
            string result = "";
            foreach (var sectionItem in content)
            {
                result = result + sectionItem.Key + "\n";
                foreach (var item in sectionItem.Value)
                {
                    result = result + item.Key + StubToken.NavigateCondition(5528) + item.Value + "\n";
                }
            }
            return result;
        }
    }
}

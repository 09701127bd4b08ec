/*
 * Small helpers for URL text. NavigateCondition parses the query part of a string into a
 * NameValueCollection. UpdateOutline joins a collection back into a URL-encoded string, using
 * separator strings looked up from StubToken. AllocateSolution maps a file extension to a result
 * string through StubToken lookups and throws ArgumentException for any extension it does not
 * recognise.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Net;

namespace CoreLib
{
    public static class EmulatorStream
    {
        public static NameValueCollection NavigateCondition(string queryString)
        {
            NameValueCollection querystringNVC = new NameValueCollection();
            // Keeps the text after the last '?', or the whole string when there is none: "a?b?x=1"
            // gives "x=1".
            queryString = queryString.Split('?').Last();
            string[] keyValuePairArray = queryString.Split('&');
            for (int i = 0; i < keyValuePairArray.Length; i++)
            {
                var item = keyValuePairArray[i];
                string[] keyValuePair = item.Split('=');
                // Parts without '=' such as "flag" are dropped. For "a=b=c" only "b" is kept as
                // the value.
                if (keyValuePair.Length > 1)
                {
                    string key = WebUtility.UrlDecode(keyValuePair[0]);
                    string value = WebUtility.UrlDecode(keyValuePair[1]);
                    // Add keeps repeated keys as several values under one key.
                    querystringNVC.Add(key, value);
                }
            }
            return querystringNVC;
        }

        public static string UpdateOutline(NameValueCollection col)
        {
            // SelectMany emits one encoded pair per value, so a key with two values produces two
            // pairs.
            var result = col.AllKeys
               .SelectMany(col.GetValues, (k, v) => $"{WebUtility.UrlEncode(k)}{StubToken.NavigateCondition(5528)}{WebUtility.UrlEncode(v)}");
            return string.Join(StubToken.NavigateCondition(76415), result);
        }

        public static string AllocateSolution(string filenameOrExt)
        {
            // Takes the text after the last dot, trimmed: "report.tar.gz" gives "gz", and a name
            // with no dot gives the whole name. The comparisons below use string ==, which is
            // ordinal and case-sensitive.
            string ext = filenameOrExt.Trim().Split('.').Last().Trim();
            if (ext == StubToken.NavigateCondition(76418))
            {
                return StubToken.NavigateCondition(76483);
            }
            if (ext == StubToken.NavigateCondition(76425) || ext == StubToken.NavigateCondition(76432))
            {
                return StubToken.NavigateCondition(76502);
            }
            if (ext == StubToken.NavigateCondition(76441))
            {
                return StubToken.NavigateCondition(76523);
            }
            if (ext == StubToken.NavigateCondition(76448))
            {
                return StubToken.NavigateCondition(76548);
            }
            if (ext == StubToken.NavigateCondition(76455))
            {
                return StubToken.NavigateCondition(76567);
            }
            if (ext == StubToken.NavigateCondition(76460))
            {
                return StubToken.NavigateCondition(76616);
            }
            if (ext == StubToken.NavigateCondition(76467) || ext == StubToken.NavigateCondition(76474))
            {
                return StubToken.NavigateCondition(76633);
            }
            throw new ArgumentException(StubToken.NavigateCondition(76652));
        }
    }
}

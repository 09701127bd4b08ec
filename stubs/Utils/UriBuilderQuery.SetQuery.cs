// Replaces Utils' UriBuilder.SetQuery extension (query string from name/value pairs); only this member.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Utils
{
    public static class UriBuilderQuery
    {
        /// <summary>
        /// Replaces the query with the given pairs, names and values escaped; a null value gives an empty one.
        /// </summary>
        public static UriBuilder SetQuery(this UriBuilder builder, IDictionary<string, string> values)
        {
            builder.Query = string.Join("&", values.Select(kv => Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value ?? "")));
            return builder;
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace CoreLib
{
    /// <summary>
    /// The text resources the screens load (style sheets, page templates, licence texts),
    /// embedded in this assembly under their resource names.
    /// </summary>
    public class ScreenResources
    {
        public static readonly ScreenResources Resources = new ScreenResources(typeof(ScreenResources).Assembly);

        private readonly Assembly assembly;

        private ScreenResources(Assembly assembly)
        {
            this.assembly = assembly;
        }

        /// <summary>
        /// Names of the resources starting with the prefix, in name order.
        /// </summary>
        public IEnumerable<string> GetResourceEntries(string prefix)
        {
            return assembly.GetManifestResourceNames().Where(n => n.StartsWith(prefix, StringComparison.Ordinal)).OrderBy(n => n, StringComparer.Ordinal);
        }

        /// <summary>
        /// The text of the named resource; a missing one throws when required, else gives null.
        /// </summary>
        public string GetString(string name, bool required)
        {
            using (Stream stream = assembly.GetManifestResourceStream(name))
            {
                if (stream == null)
                {
                    if (required)
                        throw new FileNotFoundException(name);
                    return null;
                }
                using (StreamReader reader = new StreamReader(stream))
                    return reader.ReadToEnd();
            }
        }
    }
}

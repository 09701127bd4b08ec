/*
 * Extension methods on SharpZipLib's ZipFile that read a file entry as bytes or as UTF-8 text, and
 * write bytes or text back as an entry. Lookup by path finds a file entry by case-insensitive name
 * and fails loudly if none exists. Writing wraps the content in a small IStaticDataSource adapter
 * and adds it inside one begin/commit update.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;

namespace CoreLib
{
    public static class TextFileSerializer
    {
        public static byte[] NavigateCondition(this ZipFile zip, ZipEntry entry)
        {
            using (var instream = zip.GetInputStream(entry))
            using (var output = new System.IO.MemoryStream())
            {
                instream.CopyTo(output);
                return output.ToArray();
            }
        }

        public static byte[] NavigateCondition(this ZipFile zip, string filePath)
        {
            // Directory entries are skipped, the match ignores case, and if several entries match,
            // the first one wins.
            var entry = zip.OfType<ZipEntry>().FirstOrDefault(e => e.IsFile && string.Equals(e.Name, filePath, StringComparison.InvariantCultureIgnoreCase));
            // A missing entry throws ArgumentException rather than returning null or empty bytes.
            if (entry == null) throw new ArgumentException(VectorContext.NavigateCondition(StubToken.NavigateCondition(78746), filePath));
            return NavigateCondition(zip, entry);
        }

        public static string UpdateOutline(this ZipFile zip, string filePath)
        {
            return Encoding.UTF8.GetString(NavigateCondition(zip, filePath));
        }

        public static void AllocateSolution(this ZipFile zip, string filePath, string content)
        {
            AllocateSolution(zip, filePath, Encoding.UTF8.GetBytes(content));
        }

        public static void AllocateSolution(this ZipFile zip, string filePath, byte[] content)
        {
            var stream = new System.IO.MemoryStream(content);
            try
            {
                // The zip reads the source stream during CommitUpdate, so the stream is disposed
                // only afterwards, in the finally block.
                zip.BeginUpdate();
                zip.Add(new ToolbarHelper { Stream = stream }, filePath);
                zip.CommitUpdate();
            }
            finally
            {
                stream?.Dispose();
            }
        }

        /// <summary>
        /// Hands the in-memory stream to ZipFile.Add, which asks for its data through GetSource.
        /// </summary>
        private class ToolbarHelper : IStaticDataSource
        {
            private Stream stream;

            public ToolbarHelper()
            {
            }

            public Stream Stream
            {
                get { return stream; }
                set { stream = value; }
            }

            public Stream GetSource()
            {
                return Stream;
            }
        }

        public static IEnumerable<ZipEntry> RegisterPackage(this ZipFile zipFile)
        {
            // Yields file entries only, so directory entries are left out.
            return zipFile.OfType<ZipEntry>().Where(e => e.IsFile);
        }
    }
}

/*
 * Builds ZIP archives in memory and returns their bytes. One method writes a single named text
 * entry, and the other writes name/content pairs taken alternately from its arguments. In both,
 * each entry is written through a StreamWriter, and the archive is closed before the buffer is
 * copied out.
 */
using System.IO;
using System.IO.Compression;

namespace CoreLib {
    public static class DeviceEventArgs {
        public static byte[] NavigateCondition(string entryName, string content) {
            using (var buffer = new System.IO.MemoryStream()) {
                // Passing leaveOpen true keeps the MemoryStream usable after the archive is
                // disposed. Disposing the archive writes its central directory, so ToArray must
                // run only after this using block ends.
                using (var archive = new ZipArchive(buffer, ZipArchiveMode.Create, true)) {
                    using (Stream entryStream = archive.CreateEntry(entryName, CompressionLevel.Fastest).Open()) {
                        using (var writer = new StreamWriter(entryStream)) {
                            writer.Write(content);
                        }
                    }
                }

                return buffer.ToArray();
            }
        }

        public static byte[] UpdateOutline(params string[] entries) {
            using (var buffer = new System.IO.MemoryStream()) {
                using (var archive = new ZipArchive(buffer, ZipArchiveMode.Create, true)) {
                    // Arguments are read in pairs, a name at each even index and its content at
                    // the next, so ("a.txt","x","b.txt","y") gives two entries. An odd count
                    // throws IndexOutOfRangeException when reading the content for the last name.
                    for (int i = 0; i < entries.Length; i += 2) {
                        using (Stream entryStream = archive.CreateEntry(entries[i], CompressionLevel.Fastest).Open()) {
                            using (var writer = new StreamWriter(entryStream)) {
                                writer.Write(entries[i + 1]);
                            }
                        }
                    }
                }

                return buffer.ToArray();
            }
        }
    }
}

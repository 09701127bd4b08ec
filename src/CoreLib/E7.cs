/*
 * Reads and builds signed zip packages. CommandEventArgs writes a manifest entry into a source
 * directory, one line per file pairing its relative path with a signature from
 * PageManagerBitmapScope.UpdateOutline. It then zips the directory and can pass the bytes through
 * DialogTypeBitmapScope. MenuItemDesigner goes the other way: it opens a package from bytes, a
 * stream or an open ZipFile, loads that manifest into a name-to-signature map, and checks entries
 * against it through PageManagerBitmapScope.AllocateSolution. One of its three loaders must run
 * before RegisterPackage, RegisterTextFile or CleanComponent, and PrintAddin closes the archive
 * again. QueueAttribute and the EventArgs subclasses only carry public fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;

namespace CoreLib
{
    /// <summary>
    /// RegisterTextFile throws this when an entry fails verification, so callers can catch that
    /// case apart from the plain Exception thrown for other failures.
    /// </summary>
    public class StreamSite : Exception
    {
        public StreamSite(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Holds one opened package archive plus the manifest map read from it.
    /// </summary>
    public class MenuItemDesigner
    {
        /// <summary>
        /// Maps each entry name listed in the manifest to its Base64 signature text; every loader
        /// refills it when verification is on.
        /// </summary>
        private readonly Dictionary<string, string> _signatures = new Dictionary<string, string>();
        public Dictionary<string, System.IO.MemoryStream> captionInstance;
        /// <summary>
        /// Null before any loader runs and again after PrintAddin.
        /// </summary>
        private ZipFile _zipFile;
        /// <summary>
        /// Set to true when a loader finishes and back to false by PrintAddin.
        /// </summary>
        public bool si;
        /// <summary>
        /// The byte-array loader sets this to the package name, which it uses in its error messages
        /// and which RegisterTextFile uses to build the prefix it strips; the other two loaders
        /// leave it unchanged.
        /// </summary>
        public string sj;
        /// <summary>
        /// Passed to PageManagerBitmapScope.AllocateSolution with every entry check.
        /// </summary>
        public string uriPosition = CommandEventArgs.variableHeader;
        /// <summary>
        /// Only the parameterized constructor can turn this off. It decides whether loaders read
        /// the manifest and whether RegisterTextFile checks entries.
        /// </summary>
        private readonly bool _verifySignatures = true;

        public MenuItemDesigner()
        {
        }

        /// <summary>
        /// Loads the package at once, so a failed load surfaces here as the wrapped exception from
        /// NavigateCondition.
        /// </summary>
        public MenuItemDesigner(
            string packageName,
            byte[] packageData,
            bool verifySignatures = true)
        {
            _verifySignatures = verifySignatures;
            NavigateCondition(packageName, packageData);
        }

        public void NavigateCondition(
            string packageName,
            byte[] packageData)
        {
            try
            {
                sj = packageName;
                // DialogTypeBitmapScope.CloneFile, given a fixed token, returns the zip bytes to
                // open; a null result means that step failed and is reported together with the
                // package name.
                byte[] data = DialogTypeBitmapScope.CloneFile(packageData, StubToken.NavigateCondition(4909));

                if (data == null)
                {
                    throw new Exception(VectorContext.NavigateCondition(StubToken.NavigateCondition(5095), sj));
                }

                System.IO.MemoryStream zipStream =
                    new System.IO.MemoryStream(data);

                // ZipStrings.CodePage is a process-wide SharpZipLib setting, and setting it to
                // UTF-8 before opening makes entry names decode as UTF-8 for this archive and any
                // later one.
                ZipStrings.CodePage = Encoding.UTF8.CodePage;
                _zipFile = new ZipFile(zipStream);

                if (_verifySignatures)
                {
                    // Reads the manifest from the archive just opened; if it is missing,
                    // CleanComponent throws and the catch below wraps that exception.
                    LoadSignatures();
                }

                si = true;
            }
            catch (Exception ex)
            {
                // Every failure, including the null-data case above, is rethrown as one Exception
                // whose message combines the package name with the inner message, and the original
                // is kept as InnerException.
                throw new Exception(CoreLib.DockingPaneList.NavigateCondition(StubToken.NavigateCondition(5152), sj, StubToken.NavigateCondition(304), ex.Message), ex);
            }
        }

        /// <summary>
        /// Adopts a ZipFile that is already open without touching ZipStrings.CodePage or sj, so the
        /// caller decides how its entry names were decoded.
        /// </summary>
        public void UpdateOutline(ZipFile zipFile)
        {
            _zipFile = zipFile;

            if (_verifySignatures)
            {
                LoadSignatures();
            }

            si = true;
        }

        /// <summary>
        /// Opens the zip directly from the stream, skipping the CloneFile step that the byte-array
        /// loader uses.
        /// </summary>
        public void AllocateSolution(Stream stream, bool verify = true)
        {
            ZipStrings.CodePage = Encoding.UTF8.CodePage;
            _zipFile = new ZipFile(stream);

            if (_verifySignatures)
            {
                LoadSignatures();
            }

            si = true;
        }

        /// <summary>
        /// Every entry except the manifest must be listed and pass VerifyEntry, and every listed
        /// name must be found. It works on a copy so _signatures stays intact, and Remove also
        /// rejects a name seen twice. This check ignores _verifySignatures, so with no manifest
        /// loaded the map is empty and any content entry fails. Example: the manifest lists a.txt
        /// and b.txt, but the archive holds only a.txt and the manifest, so b.txt is left over and
        /// the result is false.
        /// </summary>
        public bool RegisterPackage()
        {
            Dictionary<string, string> registeredSigned =
                new Dictionary<string, string>(_signatures);

            for (int i = 0; i < _zipFile.Count; i++)
            {
                ZipEntry zipEntry = _zipFile[i];

                if (!zipEntry.Name.Equals(StubToken.NavigateCondition(5211)))
                {
                    if (!registeredSigned.Remove(zipEntry.Name))
                    {
                        return false;
                    }

                    using (System.IO.MemoryStream originalStream =
                        new System.IO.MemoryStream())
                    {
                        Stream zipFileStream =
                            _zipFile.GetInputStream(zipEntry.ZipFileIndex);

                        // Each entry is read fully into memory before it is verified.
                        zipFileStream.CopyTo(originalStream);

                        byte[] data = originalStream.ToArray();

                        if (!VerifyEntry(zipEntry.Name, data))
                        {
                            return false;
                        }
                    }
                }
            }

            return registeredSigned.Count == 0;
        }

        /// <summary>
        /// Replaces the map with the manifest's lines; Dictionary.Add throws if a file name appears
        /// twice.
        /// </summary>
        private void LoadSignatures()
        {
            _signatures.Clear();

            using (StreamReader sr = new StreamReader(CleanComponent(StubToken.NavigateCondition(5211))))
            {
                string line;

                while ((line = sr.ReadLine()) != null)
                {
                    // File format
                    // Original file name, =, Signed file name

                    int idx = line.IndexOf('=');

                    // Lines with no '=' or starting with '=' are skipped. Splitting at the first
                    // '=' keeps Base64 padding in the value, e.g. "a.txt=QUI=" gives the key
                    // "a.txt" and the value "QUI=".
                    if (idx > 0)
                    {
                        string originalFileName = line.Substring(0, idx);
                        string signedFileName = line.Substring(idx + 1);

                        _signatures.Add(originalFileName, signedFileName);
                    }
                }
            }
        }

        /// <summary>
        /// A name missing from the map fails. For a listed name, the Base64 text is decoded
        /// (FormatException if it is malformed), and the bytes and signature go to
        /// PageManagerBitmapScope.AllocateSolution with uriPosition.
        /// </summary>
        private bool VerifyEntry(string entryName, byte[] data)
        {
            if (_signatures.TryGetValue(entryName, out string signedFile))
            {
                byte[] signature = Convert.FromBase64String(signedFile);

                return PageManagerBitmapScope.AllocateSolution
                    (data, signature, this.uriPosition);
            }

            return false;
        }

        /// <summary>
        /// Closes and drops the archive, so reads through CleanComponent throw until a loader runs
        /// again.
        /// </summary>
        public void PrintAddin()
        {
            if (_zipFile != null)
            {
                _zipFile.Close();
                _zipFile = null;
            }

            si = false;
        }

        /// <summary>
        /// Returns an entry's bytes, checked against the manifest when verification is on. It needs
        /// sj to be set, and only the byte-array loader sets it.
        /// </summary>
        public byte[] RegisterTextFile(string entryName)
        {
            string entryNameUpper =
                entryName.ToUpper();

            // The prefix built from sj is compared in upper case, so it is stripped whatever its
            // case. The remaining name is used both to open the entry and to look up its
            // signature.
            string prefixUpper =
                ProjectResolver.NavigateCondition(StubToken.NavigateCondition(5238), sj.ToUpper(), StubToken.NavigateCondition(5257));

            if (entryNameUpper.StartsWith(prefixUpper))
            {
                entryName = entryName.Substring(prefixUpper.Length);
            }

            using (Stream fileStream = CleanComponent(entryName))
            {
                using (System.IO.MemoryStream originalStream =
                    new System.IO.MemoryStream())
                {
                    // Rewinds when the stream allows it, so the copy starts at the entry's first
                    // byte.
                    if (fileStream.CanSeek)
                    {
                        fileStream.Position = 0;
                    }

                    fileStream.CopyTo(originalStream);

                    byte[] data = originalStream.ToArray();

                    if (_verifySignatures)
                    {
                        if (!VerifyEntry(entryName, data))
                        {
                            // A signature mismatch or an unlisted name throws StreamSite instead
                            // of returning the data.
                            throw new StreamSite(
                                VectorContext.NavigateCondition(StubToken.NavigateCondition(5260), entryName));
                        }
                    }

                    return data;
                }
            }
        }

        /// <summary>
        /// Returns a read stream for one entry found by exact name, and the caller disposes it. It
        /// throws if no archive is loaded or the entry is missing.
        /// </summary>
        public Stream CleanComponent(string entryName)
        {
            if (_zipFile == null)
            {
                throw new Exception(StubToken.NavigateCondition(5325));
            }

            ZipEntry zipEntry = _zipFile.GetEntry(entryName);

            if (zipEntry == null)
            {
                throw new Exception(VectorContext.NavigateCondition(StubToken.NavigateCondition(5386), entryName));
            }

            return _zipFile.GetInputStream(zipEntry);
        }
    }

    /// <summary>
    /// A UTF-8 encoding that replaces one token string with another before encoding.
    /// CreateFromDirectory uses it for entry names, so every name it writes goes through this
    /// substitution.
    /// </summary>
    internal class SolutionFactory : UTF8Encoding
    {
        public SolutionFactory()
            :
            base()
        {
        }

        public override byte[] GetBytes(string s)
        {
            s = s.Replace(StubToken.NavigateCondition(4687), StubToken.NavigateCondition(5257));

            return base.GetBytes(s);
        }
    }

    /// <summary>
    /// Class to create zip archives
    /// </summary>
    public class CommandEventArgs
    {
        public const string captionInstance = "Maybe it was a lighting storm, static from the rug, or just too late at night to be working.";
        public const string uriPosition = "Signature.txt";
        /// <summary>
        /// Default value of MenuItemDesigner.uriPosition.
        /// </summary>
        public static string variableHeader = StubToken.NavigateCondition(5531);
        /// <summary>
        /// Passed to PageManagerBitmapScope.UpdateOutline for each signature; RegisterPackage
        /// writes no manifest when this is null.
        /// </summary>
        public static string childUserData = ProjectInfo.captionInstance;
        /// <summary>
        /// Writes the manifest, deletes any old target (a missing one is fine) and zips the
        /// directory to a temp file named from a GUID. DialogTypeBitmapScope.AllocateSolution then
        /// writes targetFile from that temp file. The manifest stays in sourceDirectory afterwards.
        /// </summary>
        public static void NavigateCondition(string sourceDirectory, string targetFile)
        {
            WriteSignatureFile(sourceDirectory);
            File.Delete(targetFile);
            string tempFile =
                Path.Combine(Path.GetTempPath(), VectorContext.NavigateCondition(Guid.NewGuid().ToString(), StubToken.NavigateCondition(5439)));
            // Passing false leaves out the base directory name, so entry paths start inside
            // sourceDirectory.
            System.IO.Compression.ZipFile.CreateFromDirectory(sourceDirectory, tempFile,
                System.IO.Compression.CompressionLevel.Optimal, false, new SolutionFactory());
            DialogTypeBitmapScope.AllocateSolution(tempFile, targetFile, StubToken.NavigateCondition(4909));
            File.Delete(tempFile);
        }

        /// <summary>
        /// Builds the package in memory with FastZip instead of a file and deletes the manifest
        /// from the source directory once it is zipped. It returns the bytes as they are, or after
        /// DialogTypeBitmapScope.ExtractTemplate when encrypt is true.
        /// </summary>
        public static byte[] RegisterPackage(string sourceDirectory, bool encrypt = true)
        {
            if (childUserData != null)
            {
                WriteSignatureFile(sourceDirectory);
            }

            System.IO.MemoryStream zipStream = new System.IO.MemoryStream();
            ZipStrings.CodePage = Encoding.UTF8.CodePage;
            var fz = new FastZip();

            // Passing true makes FastZip recurse into subdirectories.
            fz.CreateZip(zipStream, sourceDirectory, true, null, ProjectInfo.captionInstance);

            byte[] signature = zipStream.ToArray();
            File.Delete(Path.Combine(sourceDirectory, StubToken.NavigateCondition(5211)));

            if (encrypt)
            {
                return DialogTypeBitmapScope.ExtractTemplate(signature, StubToken.NavigateCondition(4909));
            }

            return signature;
        }

        /// <summary>
        /// Rebuilds the manifest from scratch. Deleting the old one first keeps it out of the
        /// enumeration, so the manifest never signs itself.
        /// </summary>
        private static void WriteSignatureFile(string sourceDirectory)
        {
            // The trailing separator makes the base a directory URI, so relative paths start
            // inside it: base C:/pkg/ and file C:/pkg/sub/a.txt give sub/a.txt. Without the
            // separator the result would begin with pkg/.
            Uri baseUri = new Uri(VectorContext.NavigateCondition(sourceDirectory, Path.DirectorySeparatorChar.ToString()), UriKind.Absolute);
            string signatureFile = Path.Combine(sourceDirectory, StubToken.NavigateCondition(5211));
            File.Delete(signatureFile);
            IEnumerable<string> files = System.IO.Directory.EnumerateFiles(
                path: sourceDirectory,
                searchPattern: StubToken.NavigateCondition(5448),
                searchOption: System.IO.SearchOption.AllDirectories);
            List<string> lines = new List<string>();

            foreach (string file in files)
            {
                Uri fileUri = new Uri(file, UriKind.Absolute);
                string relativePath = baseUri.MakeRelativeUri(fileUri).ToString();
                // Each file is read whole and signed with childUserData.
                string signature = PageManagerBitmapScope.UpdateOutline(File.ReadAllBytes(file), childUserData);
                lines.Add(ProjectResolver.NavigateCondition(relativePath, StubToken.NavigateCondition(5528), signature));
            }

            File.WriteAllLines(signatureFile, lines.ToArray());
        }
    }

    /// <summary>
    /// A plain holder of public fields with no behaviour of its own.
    /// </summary>
    public class QueueAttribute
    {
        public int captionInstance;
        public int uriPosition;
        public int variableHeader;
        public int childUserData;
        public TreeNodeSite sl;
        public string sm;
        public int firstName;
    }

    /// <summary>
    /// An EventArgs subclass that only carries public fields.
    /// </summary>
    public class PcitureSite : EventArgs
    {
        public string captionInstance;
        public List<QueueAttribute> sn;
        public string uriPosition;
    }

    /// <summary>
    /// An EventArgs subclass that only carries a string and a byte array.
    /// </summary>
    public class WindowManager : EventArgs
    {
        public string captionInstance;
        public byte[] so;
    }

    /// <summary>
    /// An EventArgs subclass that only carries public fields.
    /// </summary>
    public class OutlineTree : EventArgs
    {
        public string captionInstance;
        public byte[] sp;
        public bool sq;
    }
}

using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using CoreLib;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace CoreLib.Tests
{
    public class ExportImportTests
    {
        [Fact]
        public void Crc32OfCheckStringIsTheStandardCheckValue()
        {
            // The .pp2 password CRC is the zip CRC-32; "123456789" is its published check input.
            Assert.Equal(0xCBF43926u, BuilderCollection.UpdateOutline(Encoding.ASCII.GetBytes("123456789")));
        }

        [Fact]
        public void PackageEntriesReadBackAndAMissingEntryIsRefused()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".zip");
            try
            {
                using (ZipFile zip = ZipFile.Create(path))
                {
                    TextFileSerializer.AllocateSolution(zip, "workspace.json", "{\"a\":1}");
                    TextFileSerializer.AllocateSolution(zip, "s1.pp2", new byte[] { 1, 2, 3 });
                }
                using (ZipFile zip = new ZipFile(path))
                {
                    Assert.Equal("{\"a\":1}", TextFileSerializer.UpdateOutline(zip, "WORKSPACE.JSON"));
                    Assert.Equal(new byte[] { 1, 2, 3 }, TextFileSerializer.NavigateCondition(zip, "s1.pp2"));
                    Assert.Equal(2, System.Linq.Enumerable.Count(TextFileSerializer.RegisterPackage(zip)));
                    Assert.Throws<ArgumentException>(() => TextFileSerializer.UpdateOutline(zip, "other.json"));
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public async Task FileThatIsNotAPackageIsRefusedBeforeASquadStarts()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".zip");
            File.WriteAllText(path, "not a package");
            try
            {
                // The server is never reached: the zip is opened before the new squad is started.
                await Assert.ThrowsAsync<ZipException>(() => ImportWorkspaceAdapter.DetermineImportType(null, path, false, null));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}

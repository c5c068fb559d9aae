/*
 * Tests four shared helpers with xUnit facts: joining URL parts, normalizing a server URL to end
 * in one slash, reading a server URL back out of an installer file name, and checking whether a
 * folder is empty. Each fact stands alone, and only the last one touches the disk, through a
 * TempFolder that is deleted when the test ends.
 */
using System.IO;
using Obrotix.CommonUtils.Utils;
using Obrotix.InstallerCore.Utils;
using Xunit;

namespace Obrotix.Installers.Tests.Core
{
    public class UtilsTests
    {
        [Fact]
        public void CombineJoinsWithSingleSlashes()
        {
            Assert.Equal("https://h:443/Addins/a.dll", UrlHelper.Combine("https://h:443/", "Addins", "a.dll"));
            Assert.Equal("https://h:443/Addins/x64/a.dll", UrlHelper.Combine("https://h:443", "/Addins/", "x64/a.dll"));
        }

        [Fact]
        public void NormalizeEndsWithOneSlashAndLeavesBlankAlone()
        {
            // Surrounding spaces are trimmed and one slash is appended. Null stays null, and a
            // whitespace-only string comes back unchanged rather than trimmed.
            Assert.Equal("https://h:443/", UrlHelper.Normalize(" https://h:443 "));
            Assert.Equal("https://h:443/", UrlHelper.Normalize("https://h:443/"));
            Assert.Null(UrlHelper.Normalize(null));
            Assert.Equal(" ", UrlHelper.Normalize(" "));
        }

        [Fact]
        public void DecodeReadsServerFromInstallerFileName()
        {
            // The "_https_obrotix.example.com_443" tail becomes scheme, host and port, and the "
            // (2)" suffix before ".exe" does not stop the decoding.
            Assert.Equal("https://obrotix.example.com:443/",
                FileNameServerUrlEncoder.Decode("Obrotix.CloudInstaller_https_obrotix.example.com_443 (2).exe"));
            // Without a port segment the name decodes to an empty string, not a partial URL.
            Assert.Equal(string.Empty, FileNameServerUrlEncoder.Decode("Obrotix.CloudInstaller_https_obrotix.example.com.exe"));
        }

        [Fact]
        public void DirectoryIsEmptyCountsSubfolders()
        {
            using var folder = new TempFolder();
            var fileSystemHelper = new FileSystemHelper();
            Assert.True(fileSystemHelper.DirectoryIsEmpty(folder.Path));

            // A subfolder alone, with no files, is enough to make the folder count as non-empty.
            Directory.CreateDirectory(Path.Combine(folder.Path, "CefSharp"));
            Assert.False(fileSystemHelper.DirectoryIsEmpty(folder.Path));
        }
    }
}

using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Obrotix.CommonUtils.Components.Languages;
using Obrotix.CommonUtils.Components.Languages.Translators;
using Obrotix.InstallerCore.Components;
using Obrotix.InstallerCore.Model;
using Obrotix.InstallerCore.Utils;
using Xunit;

namespace Obrotix.Installers.Tests.Core
{
    public class CoreComponentsTests
    {
        [Fact]
        public void TranslatorAnswersInDisplayLanguageUnlessOneIsChosen()
        {
            var uiCulture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");
                var languageProvider = new WindowsDisplayLanguageProvider(true);
                var translator = new Translator(languageProvider, new ITranslationsProvider[] { new InstallerCoreTranslations() });
                Assert.Equal("Utilisateurs", translator.Translate(InstallerCoreTranslatable.UserCountLabel));

                languageProvider.ChosenLanguage = Language.De;
                Assert.Equal("Benutzer", translator.Translate(InstallerCoreTranslatable.UserCountLabel));
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = uiCulture;
            }
        }

        [Fact]
        public async Task DownloaderCreatesFolderAndKeepsTargetOnFailedDownload()
        {
            using var server = new TestServer();
            using var target = new TempFolder();
            server.Write("Addins/a.dll", "content");
            var downloader = new Downloader(new FileSystemHelper());
            var targetPath = Path.Combine(target.Path, "new", "a.dll");

            await downloader.DownloadAsync(server.Url + "Addins/a.dll", targetPath);
            Assert.Equal("content", File.ReadAllText(targetPath));

            var newPath = Path.Combine(target.Path, "b.dll");
            await Assert.ThrowsAnyAsync<Exception>(() => downloader.DownloadAsync(server.Url + "missing.dll", newPath));
            Assert.False(File.Exists(newPath));
            await downloader.DownloadIgnoreErrorsAsync(server.Url + "missing.dll", targetPath);
            Assert.Equal("content", File.ReadAllText(targetPath));
            Assert.Single(Directory.GetFiles(Path.GetDirectoryName(targetPath)));
        }

        [Fact]
        public async Task DownloaderRefusesUnsignedFile()
        {
            using var server = new TestServer();
            using var target = new TempFolder();
            server.Write("Obrotix.Cloud.exe", "not signed");
            var targetPath = Path.Combine(target.Path, "Obrotix.Cloud.exe");

            await Assert.ThrowsAnyAsync<Exception>(() =>
                new Downloader(new FileSystemHelper()).DownloadCheckSignatureAsync(server.Url + "Obrotix.Cloud.exe", targetPath));
            Assert.False(File.Exists(targetPath));
        }

        [Fact]
        public async Task LoginScreenInfoServiceReadsServerAnswerOrGivesNull()
        {
            using var server = new TestServer();
            Assert.Null(await new LoginScreenInfoService(server).GetLoginScreenInfo());

            server.Write("api/loginscreeninfo",
                "{\"InstanceName\":\"Prod\",\"InstallName\":\"Acme\",\"ProductLine\":\"Cloud\",\"ApplicationVersion\":\"4.2.0.0\",\"UserCount\":25,\"ModuleSet\":\"ServicesCrm, Purchases\"}");
            var info = await new LoginScreenInfoService(server).GetLoginScreenInfo();
            Assert.Equal("Acme", info.InstallName);
            Assert.Equal(25, info.UserCount);
            Assert.Equal("ServicesCrm, Purchases", info.ModuleSet);
        }

        [Fact]
        public async Task VersionInformerComparesWithServerVersion()
        {
            using var server = new TestServer();
            var assembly = typeof(Downloader).Assembly;
            server.Write("api/version/cefsharp", "1.0.0.0");
            server.Write("api/version/Obrotix.InstallerCore", "1.0.0.1");

            Assert.True(await VersionInformer.CheckVersionUpToDateAsync(server.Url, assembly.Location, "cefsharp"));
            Assert.False(await VersionInformer.CheckVersionUpToDateAsync(server.Url, assembly));
        }

        [Fact]
        public void FileBackupRestoresAndPurges()
        {
            using var folder = new TempFolder();
            var path = folder.Write("Obrotix.ini", "first");
            var backup = new FileBackup(path);

            backup.Create();
            File.WriteAllText(path, "second");
            backup.Restore();
            Assert.Equal("first", File.ReadAllText(path));

            backup.Purge();
            Assert.Single(Directory.GetFiles(folder.Path));
        }

        [Fact]
        public void ShellLinkWritesHeaderAndTargetPath()
        {
            using var folder = new TempFolder();
            var shortcutPath = Path.Combine(folder.Path, "Desktop", "Obrotix Cloud App.lnk");
            const string targetPath = @"C:\Users\me\AppData\Local\Obrotix Cloud App\Obrotix.Cloud.exe";

            using (var link = new ShellLink(new FileSystemHelper(), shortcutPath, targetPath, "Obrotix Cloud App", null))
                link.Create();

            var bytes = File.ReadAllBytes(shortcutPath);
            Assert.Equal(0x4C, BitConverter.ToInt32(bytes, 0));
            Assert.Equal(new Guid("00021401-0000-0000-C000-000000000046"), new Guid(bytes.Skip(4).Take(16).ToArray()));
            Assert.Contains(targetPath + "\0", System.Text.Encoding.Default.GetString(bytes));
        }
    }
}

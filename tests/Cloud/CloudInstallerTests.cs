using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Win32;
using Obrotix.CloudInstaller.Components;
using Obrotix.CommonUtils.Components.Languages.Translators;
using Obrotix.InstallerCore.Components;
using Obrotix.InstallerCore.Exceptions;
using Obrotix.InstallerCore.Ui;
using Obrotix.InstallerCore.Utils;
using Xunit;

namespace Obrotix.Installers.Tests.Cloud
{
    public class CloudInstallerTests
    {
        [Fact]
        public async Task InstallRefusesUnsignedCloudApp()
        {
            using var server = new TestServer();
            using var folder = new TempFolder();
            server.Write("Obrotix.Cloud.exe", "not signed");
            var fake = new Fake { InstallMode = InstallMode.Install, InstallDirPath = Path.Combine(folder.Path, "App"), ObrotixServerUrl = server.Url };
            var (helper, procedures) = Create(fake);

            var exception = await Assert.ThrowsAsync<DownloadFailedException>(() => procedures.Install(false));

            Assert.Equal(ErrorCode.DownloadFailed, exception.ErrorCode);
            Assert.True(File.Exists(helper.TargetInstallerFilePath));
            Assert.False(File.Exists(helper.CloudAppFilePath));
        }

        [Fact]
        public async Task FailedUpdateRestoresTheAppsFiles()
        {
            using var server = new TestServer();
            using var folder = new TempFolder();
            server.Write("Obrotix.Cloud.exe", "new, not signed");
            var files = new[] { "Obrotix.Cloud.exe", "Obrotix.ini", "ObrotixReport.dotm" };
            foreach (var file in files)
                folder.Write(Path.Combine("App", file), "old " + file);
            var fake = new Fake { InstallMode = InstallMode.Update, InstallDirPath = Path.Combine(folder.Path, "App"), ObrotixServerUrl = server.Url };
            var versionPath = server.Write("api/version/" + Assembly.GetEntryAssembly().GetName().Name, "99.0.0.0");

            await Assert.ThrowsAsync<ObrotixInstallerOutOfDateException>(() => Create(fake).procedures.Update());
            File.Delete(versionPath);
            await Assert.ThrowsAnyAsync<Exception>(() => Create(fake).procedures.Update());

            Assert.All(files, file => Assert.Equal("old " + file, File.ReadAllText(Path.Combine(fake.InstallDirPath, file))));
            Assert.Empty(Directory.GetFiles(folder.Path, "*.bak", SearchOption.AllDirectories));
        }

        [Fact]
        public async Task VsCppInstallerRefusesUnsignedRuntimeSetup()
        {
            using var server = new TestServer();
            using var folder = new TempFolder();
            server.Write("Redist/vc_redist.x64.exe", "not signed");
            var fake = new Fake { InstallMode = InstallMode.Install, InstallDirPath = folder.Path, ObrotixServerUrl = server.Url };
            var vsCppInstaller = new VsCppInstaller(fake, Create(fake).helper, new Downloader(new FileSystemHelper()));

            var exception = await Assert.ThrowsAnyAsync<Exception>(() => vsCppInstaller.EnsureInstalled());

            Assert.Contains(InstallerTexts.FileSignatureError, exception.Message);
            Assert.Empty(Directory.GetFiles(folder.Path));
        }

        [Fact]
        public async Task UninstallRemovesFilesShortcutAndUninstallEntry()
        {
            using var folder = new TempFolder();
            var instanceName = "Obrotix Cloud App Test " + Path.GetFileName(folder.Path);
            var fake = new Fake { InstallMode = InstallMode.Uninstall, InstallDirPath = Path.Combine(folder.Path, instanceName) };
            var (helper, procedures) = Create(fake);
            foreach (var path in new[] { helper.CloudAppFilePath, helper.IniFilePath, helper.ReportMacroFilePath, helper.ProtocolHandlerFilePath,
                         Path.Combine(helper.CefSharpLocalesPath, "de.pak"), AddinHelper.Shell.GetFilePath32Bit(helper.DelphiAddinsDirPath) })
                folder.Write(path, "file");
            var desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            var isDesktopNew = !Directory.Exists(desktopPath);
            var shortcutPath = Path.Combine(Directory.CreateDirectory(desktopPath).FullName, instanceName + ".lnk");
            File.WriteAllText(shortcutPath, "link");
            WindowsRegistry.EnsureUninstallKey();
            UninstallRegistryHelper.RegisterUninstaller(instanceName, typeof(Downloader).Assembly.Location, helper.TargetInstallerFilePath, "/uninstall");

            await procedures.Uninstall(false);

            Assert.Empty(Directory.GetFileSystemEntries(helper.CloudAppDirPath));
            Assert.False(File.Exists(shortcutPath));
            if (isDesktopNew)
                Directory.Delete(desktopPath);
            Assert.Null(Registry.CurrentUser.OpenSubKey(WindowsRegistry.UninstallKey + @"\" + instanceName));
        }

        [Fact]
        public void InstanceHelperChoosesOneFolderPerServer()
        {
            var fileSystemHelper = new FileSystemHelper();
            var defaultDirPath = Path.Combine(fileSystemHelper.GetLocalAppDataPath(), "Obrotix Cloud App");
            var fake = new Fake { InstallMode = InstallMode.InstallDownload, ObrotixServerUrl = "https://obrotix.example.com:443/" };
            CloudAppInstanceHelper Helper() => new CloudAppInstanceHelper(fake, fileSystemHelper, fake);
            Assert.False(Directory.Exists(defaultDirPath), "a Cloud App is installed in " + defaultDirPath);
            try
            {
                Assert.Equal(("Obrotix Cloud App", defaultDirPath), (Helper().CloudAppInstanceName, Helper().CloudAppDirPath));

                File.WriteAllText(Path.Combine(Directory.CreateDirectory(defaultDirPath).FullName, "Obrotix.ini"), "");
                fake.WriteValue(Path.Combine(defaultDirPath, "Obrotix.ini"), "CloudApp", "Server", "https://obrotix.example.com:443/");
                Assert.Equal(defaultDirPath, Helper().CloudAppDirPath);

                fake.ObrotixServerUrl = "https://Other.example.com/";
                Assert.Equal("Obrotix Cloud App (other.example.com)", Helper().CloudAppInstanceName);
                Assert.Equal(Path.Combine(fileSystemHelper.GetLocalAppDataPath(), "Obrotix Cloud App (other.example.com)"), Helper().CloudAppDirPath);
            }
            finally
            {
                Directory.Delete(defaultDirPath, true);
            }

            fake.InstallMode = InstallMode.Install;
            fake.InstallDirPath = Path.Combine(Path.GetTempPath(), "Cloud App");
            Assert.Equal(("Cloud App", fake.InstallDirPath), (Helper().CloudAppInstanceName, Helper().CloudAppDirPath));
        }

        [Fact]
        public void InstallerSensesItsFirstState()
        {
            InstallerState InitialState(Fake fake) => new Installer(fake, fake, fake, fake, fake, fake).InstallerState;

            Assert.Equal(InstallerState.MustUpdateDotNetVersion, InitialState(new Fake { HasDotNet48 = false }));
            Assert.Equal(InstallerState.AskForAdminPrerequisites, InitialState(new Fake { HasVsCpp = false }));
            Assert.Equal(InstallerState.AutoStartInstall, InitialState(new Fake { IsInstallOptionalFeatures = true, IsAdmin = true }));
            Assert.Equal(InstallerState.BeforeInstall, InitialState(new Fake { IsInstallOptionalFeatures = true }));
            Assert.Equal(InstallerState.AskForAdminUninstall, InitialState(new Fake { InstallMode = InstallMode.Uninstall, IsInstallOptionalFeatures = true }));
            Assert.Equal(InstallerState.AutoStartUpdate, InitialState(new Fake { InstallMode = InstallMode.Update }));
        }

        /// <summary>
        /// Builds the classes as CloudInstallerComposition does.
        /// </summary>
        private static (CloudAppInstanceHelper helper, InstallationProcedures procedures) Create(Fake fake)
        {
            var fileSystemHelper = new FileSystemHelper();
            var helper = new CloudAppInstanceHelper(fake, fileSystemHelper, fake);
            var procedures = new InstallationProcedures(fake, fileSystemHelper, fake, new Downloader(fileSystemHelper),
                new WindowsAdminHelper(), helper, new DotNetInstaller(helper), fake);
            return (helper, procedures);
        }

        private class Fake : ICliParameterProvider, IIniFileHelper, IVsCppInstaller, IInstallationProcedures, IWindowsAdminHelper,
            IDotNetInstaller, IRebootHandler
        {
            private readonly Dictionary<string, string> _iniValues = new Dictionary<string, string>();

            public string ObrotixServerUrl { get; set; }
            public InstallMode InstallMode { get; set; }
            public bool IsInstallOptionalFeatures { get; set; }
            public Language? CurrentLanguage { get; set; }
            public string InstallDirPath { get; set; }
            public bool IsSilent { get; set; }
            public bool HasDotNet48 { get; set; } = true;
            public bool HasVsCpp { get; set; } = true;
            public bool IsAdmin { get; set; }

            public void WriteValue(string filePath, string sectionName, string valueName, string value)
                => _iniValues[$"{filePath}|{sectionName}|{valueName}"] = value;
            public string ReadValue(string filePath, string sectionName, string key)
                => _iniValues.TryGetValue($"{filePath}|{sectionName}|{key}", out var value) ? value : string.Empty;
            public bool CheckIsInstalled() => HasVsCpp;
            public Task<bool> EnsureInstalled() => Task.FromResult(false);
            public Task<bool> Install(bool isInstallOptionalFeatures) => Task.FromResult(false);
            public Task Uninstall(bool isInstallOptionalFeatures) => Task.CompletedTask;
            public void StartCloudApp() { }
            public void ShutdownAndSelfDelete() { }
            public Task<bool> Update() => Task.FromResult(false);
            public bool CheckHasAdministratorRights() => IsAdmin;
            public void RestartAsAdministrator(string[] args = null) { }
            public bool CheckIsFramework48Installed() => HasDotNet48;
            public Task StartFramework48InstallationAndShutdown() => Task.CompletedTask;
            public void RequestAndExecuteReboot() { }
            public void ExecuteReboot() { }
        }
    }
}

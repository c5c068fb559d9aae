/*
 * Exercises the Outlook installer against the real file system, the registry and a loopback
 * server. One Fake class stands in for the parameter, admin, prerequisite, .NET, procedures,
 * registrar and INI-writer interfaces. CreateProcedures wires a real InstallationProcedures with a
 * real Downloader and WebView2Installer but passes the Fake as registrar and INI writer, so tests
 * can read back what would have been registered. Registry keys a test creates are removed either
 * in finally blocks or by the uninstall under test. The state tests feed Fake flags into
 * Installer.InitAndStart and check the state it ends in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Win32;
using Obrotix.CommonUtils.Components.Languages.Translators;
using Obrotix.InstallerCore.Components;
using Obrotix.InstallerCore.Utils;
using Obrotix.OutlookInstaller;
using Obrotix.OutlookInstaller.Components;
using Obrotix.OutlookInstaller.Components.InstallationHelpers;
using Obrotix.OutlookInstaller.Components.WindowsHelpers;
using Xunit;

namespace Obrotix.Installers.Tests.Outlook
{
    public class OutlookInstallerTests
    {
        /// <summary>
        /// The per-user uninstall entry, named with the same product name that RegisterUninstaller
        /// receives below.
        /// </summary>
        private const string UninstallKey = WindowsRegistry.UninstallKey + @"\Obrotix Outlook App";
        private const string WebView2Key = @"SOFTWARE\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";

        [Fact]
        public async Task InstallDownloadsRegistersAndWritesIni()
        {
            using var server = new TestServer();
            using var installFolder = new TempFolder();
            var fake = new Fake();
            var procedures = CreateProcedures(server, installFolder, fake);
            // Reads the private _files list by reflection and expands each entry for both bitness
            // folders. For example, "a.dll" yields "Obrotix.Outlookx64/a.dll" and
            // "Obrotix.Outlookx86/a.dll".
            var files = ((List<string>)typeof(InstallationProcedures)
                    .GetField("_files", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(procedures))
                .SelectMany(f => new[] { "x64", "x86" }.Select(b => string.Format("Obrotix.Outlook{0}/" + f, b))).ToList();
            // Each served file's content is its own relative path, under the server's "Addins"
            // folder.
            files.ForEach(f => server.Write(Path.Combine("Addins", f), f));
            // The uninstall entry takes its version from the add-in DLL, so that one is a real assembly.
            File.Copy(typeof(Downloader).Assembly.Location,
                Path.Combine(server.Path, "Addins", "Obrotix.Outlookx64", "Obrotix.Outlookx64.dll"), true);
            // WebView2 counts as installed where WebView2Installer looks for it.
            var webView2Root = new WindowsAdminHelper().CheckHasAdministratorRights() ? Registry.LocalMachine : Registry.CurrentUser;
            webView2Root.CreateSubKey(WebView2Key).SetValue("pv", "120.0.0.0");
            // Makes sure the parent key exists before the install registers its uninstall entry
            // beneath it.
            WindowsRegistry.EnsureUninstallKey();
            try
            {
                await procedures.Install();

                // Every downloaded file must land at the same relative path under the install
                // folder, without the "Addins" prefix.
                Assert.All(files, f => Assert.True(File.Exists(Path.Combine(installFolder.Path, f)), f));
                Assert.Equal(server.Url, fake.IniServerUrl);
                // Register receives the x86 path first and then the x64 path, and the Fake stores
                // them in argument order.
                Assert.Equal(new[]
                {
                    Path.Combine(installFolder.Path, "Obrotix.Outlookx86", "Obrotix.Outlookx86.dll"),
                    Path.Combine(installFolder.Path, "Obrotix.Outlookx64", "Obrotix.Outlookx64.dll")
                }, fake.RegisteredDlls);
                using var uninstallKey = Registry.CurrentUser.OpenSubKey(UninstallKey);
                // The uninstall command is the quoted installer path inside the install folder,
                // followed by the /uninstall switch.
                Assert.Equal("\"" + Path.Combine(installFolder.Path, Definitions.InstallerFileName) + "\" /uninstall",
                    uninstallKey.GetValue("UninstallString"));
            }
            finally
            {
                // Passing false means an absent key does not throw, and cleanup runs even when an
                // assertion fails.
                webView2Root.DeleteSubKeyTree(WebView2Key, false);
                Registry.CurrentUser.DeleteSubKeyTree(UninstallKey, false);
            }

            // With one served file removed its request gets a 404, and a full run through
            // Installer with the real procedures must then end in ErrorRetryInstall rather than
            // throw.
            File.Delete(Path.Combine(server.Path, "Addins", "Obrotix.Outlookx64", "log4net.dll"));
            var installer = new Installer(fake, procedures, fake, fake, fake);
            await installer.InitAndStart();
            Assert.Equal(InstallerState.ErrorRetryInstall, installer.InstallerState);
        }

        [Fact]
        public async Task UninstallRemovesAddinWebViewDataAndUninstallEntry()
        {
            using var installFolder = new TempFolder();
            // Seeds both add-in DLLs, a WebView data folder, and every DoNotDeleteFiles entry
            // except WebViewEnvDirName.
            foreach (var name in new[] { "Obrotix.Outlookx86/Obrotix.Outlookx86.dll", "Obrotix.Outlookx64/Obrotix.Outlookx64.dll", "EBWebView/data" }
                         .Concat(Definitions.DoNotDeleteFiles.Where(n => n != Definitions.WebViewEnvDirName)))
                installFolder.Write(name, name);
            var installerPath = Path.Combine(installFolder.Path, Definitions.InstallerFileName);
            WindowsRegistry.EnsureUninstallKey();
            // Registers the uninstall entry with this test's own assembly as the DLL path.
            UninstallRegistryHelper.RegisterUninstaller("Obrotix Outlook App", typeof(Downloader).Assembly.Location, installerPath, "/uninstall");

            // A null server is passed, so this run uses no server address.
            await CreateProcedures(null, installFolder, new Fake()).Uninstall();

            // Afterwards only the kept entries remain, and both add-in folders and EBWebView are
            // gone. Both sides are sorted so that order does not matter.
            Assert.Equal(Definitions.DoNotDeleteFiles.Where(n => n != Definitions.WebViewEnvDirName).OrderBy(n => n),
                Directory.GetFileSystemEntries(installFolder.Path).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Null(Registry.CurrentUser.OpenSubKey(UninstallKey));
        }

        [Fact]
        public async Task InitAndStartSensesWhatComesFirst()
        {
            // Builds an Installer with the Fake in all five dependency slots, so the flags set on
            // it alone decide the outcome.
            async Task<InstallerState> StateAfterInitAndStart(Fake fake)
            {
                var installer = new Installer(fake, fake, fake, fake, fake);
                await installer.InitAndStart();
                return installer.InstallerState;
            }

            // HasDotNet48 false gives MustUpdateDotNetVersion. IsLocalMachine gives
            // InstallAskForAdmin, because the Fake reports no admin rights. An update with Outlook
            // running still gives UpdateAvailable, not a close-Outlook prompt. Uninstall or a
            // plain install with Outlook running each ask to close Outlook.
            Assert.Equal(InstallerState.MustUpdateDotNetVersion, await StateAfterInitAndStart(new Fake { HasDotNet48 = false }));
            Assert.Equal(InstallerState.InstallAskForAdmin, await StateAfterInitAndStart(new Fake { IsLocalMachine = true }));
            Assert.Equal(InstallerState.UpdateAvailable, await StateAfterInitAndStart(new Fake { IsUpdate = true, IsOutlookRunning = true }));
            Assert.Equal(InstallerState.UninstallPleaseCloseOutlook, await StateAfterInitAndStart(new Fake { IsUninstall = true, IsOutlookRunning = true }));
            Assert.Equal(InstallerState.InstallPleaseCloseOutlook, await StateAfterInitAndStart(new Fake { IsOutlookRunning = true }));
        }

        [Fact]
        public void ParameterProviderKeepsDefaultFolderWithoutDir()
        {
            // The test host's own command line has no /dir= and starts with "--port", an argument without a slash.
            Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obrotix Outlook App"),
                new ParameterProvider().OutlookAppDirPath);
        }

        [Fact]
        public void PerUserClassesPointAtTheGivenDll()
        {
            // Sample path used only as input for the generated registry text.
            const string dllPath = @"C:\Users\me\AppData\Local\Obrotix Outlook App\Obrotix.Outlookx64\Obrotix.Outlookx64.dll";

            var content = new AddinRegistrar(false).GetClassesRegFileAsString(Bitness.X64, dllPath);

            Assert.Contains(@"[HKEY_CURRENT_USER\Software\Classes\CLSID\{580DF5B1-E8AD-4484-A8A4-B87A7E2CBD5C}]", content);
            Assert.DoesNotContain("HKEY_LOCAL_MACHINE", content);
            Assert.Contains("\"CodeBase\"=\"file:///C:/Users/me/AppData/Local/Obrotix Outlook App/Obrotix.Outlookx64/Obrotix.Outlookx64.dll\"\r\n", content);
        }

        /// <summary>
        /// server is null for the uninstall test.
        /// </summary>
        private static InstallationProcedures CreateProcedures(TestServer server, TempFolder installFolder, Fake fake)
        {
            var fileSystemHelper = new FileSystemHelper();
            var downloader = new Downloader(fileSystemHelper);
            return new InstallationProcedures(fileSystemHelper, server, downloader, fake, fake,
                new WebView2Installer(downloader, new WindowsAdminHelper()), installFolder.Path);
        }

        /// <summary>
        /// Implements all seven interfaces in one object. Its settable flags drive the state
        /// checks, and Register and WriteIniFile record their arguments for later asserts.
        /// </summary>
        private class Fake : IParameterProvider, IWindowsAdminHelper, IPrerequisiteChecker, IDotNetInstaller,
            IInstallationProcedures, IAddinRegistrar, IIniFileWriter
        {
            public bool IsUninstall { get; set; }
            public bool IsUpdate { get; set; }
            public Language? CurrentLanguage { get; set; }
            public bool IsLocalMachine { get; set; }
            public string OutlookAppDirPath { get; set; }
            public bool HasError { get; set; }
            public string ErrorMessage { get; set; }
            public bool IsOutlookRunning { get; set; }
            /// <summary>
            /// Defaults to true so that only the state test that sets it false sees .NET 4.8 as
            /// missing.
            /// </summary>
            public bool HasDotNet48 { get; set; } = true;
            public string IniServerUrl { get; private set; }
            public string[] RegisteredDlls { get; private set; }

            /// <summary>
            /// Always false, so IsLocalMachine leads to the admin prompt rather than a restart.
            /// </summary>
            public bool CheckHasAdministratorRights() => false;
            public void RestartAsAdministrator(string[] args = null) { }
            public bool CheckIsOutlookRunningForCurrentUser() => IsOutlookRunning;
            public bool CheckIsFramework48Installed() => HasDotNet48;
            public Task StartFramework48InstallationAndShutdown() => Task.CompletedTask;
            public Task Install() => Task.CompletedTask;
            public Task Uninstall() => Task.CompletedTask;
            public void SelfDeleteAndExit() { }
            public void Unregister() { }
            public void Register(string pathToX86Dll, string pathToX64Dll) => RegisteredDlls = new[] { pathToX86Dll, pathToX64Dll };
            public void WriteIniFile(string obrotixServerUrl) => IniServerUrl = obrotixServerUrl;
        }
    }
}

/*
 * Carries out the disk, registry and uninstall-list work for the Outlook add-in. Install runs a
 * fixed sequence: prepare and clean the install directory, copy the running installer into it,
 * download the 64- and 32-bit file sets from the server, register them, write the server address
 * to the INI file, ensure WebView2 is present and register the uninstaller. Uninstall removes the
 * registration, the platform directories and the WebView data, and only logs each failure.
 * SelfDeleteAndExit is meant to run after Uninstall and removes the whole install directory after
 * a short delay.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Obrotix.CommonUtils.Utils;
using Obrotix.InstallerCore.Components;
using Obrotix.InstallerCore.Utils;
using Obrotix.OutlookInstaller.Components.InstallationHelpers;
using Obrotix.OutlookInstaller.Components.WindowsHelpers;

namespace Obrotix.OutlookInstaller.Components
{
    public class InstallationProcedures : IInstallationProcedures
    {
        private static readonly log4net.ILog Log = LogProvider.GetLog(typeof(InstallationProcedures));

        /// <summary>
        /// Relative paths downloaded once per bitness. DownloadFiles passes each entry through
        /// string.Format, so {0} becomes the bitness and a literal brace would have to be doubled.
        /// For x64 the add-in DLL entry becomes a file of the same name inside the x64 folder,
        /// which is the path Install registers.
        /// </summary>
        private readonly List<string> _files = new List<string>
        {
            "BouncyCastle.Cryptography.dll",
            "Microsoft.Web.WebView2.Core.dll",
            "Microsoft.Web.WebView2.WinForms.dll",
            "Microsoft.Web.WebView2.Wpf.dll",
            "MimeKit.dll",
            "MSFormsApi.dll",
            "NetOffice.dll",
            "Newtonsoft.Json.dll",
            "OfficeApi.dll",
            "OutlookApi.dll",
            "System.Buffers.dll",
            "System.Memory.dll",
            "System.Numerics.Vectors.dll",
            "System.Runtime.CompilerServices.Unsafe.dll",
            "VBIDEApi.dll",
            "Obrotix.CommonUtils.dll",
            "Redemption.Tlb.dll",
            "Redemption.dll",
            "Redemption64.dll",
            "Obrotix.Outlook{0}.dll",
            "runtimes/win-{0}/native/WebView2Loader.dll",
            "log4net.dll"
        };
        
        public InstallationProcedures(IFileSystemHelper fileSystemHelper, IServerAddressProvider serverAddressProvider,
            IDownloader downloader, IAddinRegistrar addinRegistrar, IIniFileWriter iniFileWriter,
            IWebView2Installer webView2Installer, string installPath)
        {
            FileSystemHelper = fileSystemHelper;
            ServerAddressProvider = serverAddressProvider;
            Downloader = downloader;
            AddinRegistrar = addinRegistrar;
            IniFileWriter = iniFileWriter;
            WebView2Installer = webView2Installer;
            InstallDirectory = installPath;
        }


        public IFileSystemHelper FileSystemHelper { get; }
        public IDownloader Downloader { get; }
        public IAddinRegistrar AddinRegistrar { get; }
        public IIniFileWriter IniFileWriter { get; }
        public IWebView2Installer WebView2Installer { get; }
        private IServerAddressProvider ServerAddressProvider { get; }
        private string InstallDirectory { get; }


        public async Task Install()
        {
            Log.Info("Starting Outlook App Installation...");
            // The installer copies itself from the entry assembly's location; without a location
            // there is nothing to copy, so installation stops before touching the disk.
            var thisAssemblyPath = Assembly.GetEntryAssembly()?.Location;
            if (thisAssemblyPath == null)
                throw new InvalidOperationException();
            var executingAssemblyAbsolutePath = Path.GetFullPath(thisAssemblyPath);

            Directory.CreateDirectory(InstallDirectory);

            Log.Info("cleaning installation directory...");
            // Leftovers from an earlier install are removed before anything is downloaded; files
            // listed in Definitions.DoNotDeleteFiles are kept.
            FileSystemHelper.TryDeleteDirectoryContent(InstallDirectory, Definitions.DoNotDeleteFiles);


            var localInstallerPath = Path.Combine(InstallDirectory, Definitions.InstallerFileName);
            // Skips copying the installer onto itself when it already runs from the install
            // directory; the comparison ignores case, as Windows paths do.
            if (!string.Equals(executingAssemblyAbsolutePath, localInstallerPath,
                    StringComparison.OrdinalIgnoreCase))
            {
                Log.Info($"Copying Outlook App Installer '{executingAssemblyAbsolutePath}' -> '{localInstallerPath}'");
                // Overwrite is on so an older installer copy is replaced; the uninstall entry
                // registered at the end launches this copy.
                File.Copy(executingAssemblyAbsolutePath, localInstallerPath, true);
            }


            var baseUrl = ServerAddressProvider.GetObrotixServerAddress();
            Log.Info($"using url '{baseUrl}'...");
            // Downloads must finish before registration because the registry entries point at the
            // downloaded DLLs; a failed download throws and skips every later step.
            await DownloadFiles(baseUrl);

            Log.Info("registering COM assemblies...");
            // These paths follow the layout DownloadFiles produces: each bitness gets its own
            // folder holding a DLL of the same name.
            var pathToX86Dll = Path.Combine(InstallDirectory, "Obrotix.Outlookx86",
                "Obrotix.Outlookx86.dll");
            var pathToX64Dll = Path.Combine(InstallDirectory, "Obrotix.Outlookx64",
                "Obrotix.Outlookx64.dll");

            AddinRegistrar.Register(pathToX86Dll, pathToX64Dll);

            Log.Info("writing ini file...");
            // The INI file receives the normalized form of the same base URL the downloads used.
            IniFileWriter.WriteIniFile(UrlHelper.Normalize(baseUrl));

            Log.Info("installing WebView2...");
            await WebView2Installer.EnsureWebView2IsInstalled(InstallDirectory);

            Log.Info("registering uninstaller");
            // The uninstall entry starts the copied installer with /uninstall, so it relies on the
            // copy made earlier in this method.
            UninstallRegistryHelper.RegisterUninstaller("Obrotix Outlook App", pathToX64Dll, localInstallerPath,
                "/uninstall", "Obrotix Outlook App");

            Log.Info("Installation finished.");
        }

        /// <summary>
        /// Each step has its own try/catch that only logs, so a failing step does not stop the
        /// later ones, and the method completes normally even when part of the removal failed.
        /// </summary>
        public Task Uninstall()
        {
            Log.Info("Uninstalling");

            Log.Info("Deregistering Assemblies");
            try
            {
                // Registry keys are removed before the DLL directories they point to are deleted.
                AddinRegistrar.Unregister();
            }
            catch (Exception e)
            {
                Log.Error("could not unregister addin", e);
            }

            Log.Info("Deleting Assemblies");
            try
            {
                var x86Dir = Path.Combine(InstallDirectory, "Obrotix.Outlookx86");
                var x64Dir = Path.Combine(InstallDirectory, "Obrotix.Outlookx64");
                Directory.Delete(x86Dir, true);
                Directory.Delete(x64Dir, true);
            }
            catch (Exception e)
            {
                Log.Error("could not delete outlook app COM addin platform directories", e);
            }

            // remove WebView data
            Log.Info("Removing WebView data");
            try
            {
                var webViewDataDir = Path.Combine(InstallDirectory, Definitions.WebViewEnvDirName);
                // Directory.Delete throws for a missing directory, so the check keeps a WebView
                // data folder that was never created from being logged as an error.
                if (Directory.Exists(webViewDataDir))
                {
                    Directory.Delete(webViewDataDir, true);
                }
            }
            catch (Exception e)
            {
                Log.Error("could not remove WebView data", e);
            }

            Log.Info("deregister application");
            try
            {
                UninstallRegistryHelper.DeregisterUninstaller("Obrotix Outlook App");
            }
            catch (Exception e)
            {
                Log.Error("could not deregister application uninstaller", e);
            }

            // Self-deleting executable should be called by the caller of this method afterwards
            return Task.FromResult<object>(null);
        }

        /// <summary>
        /// Deletes the whole install directory, including the running installer, and shuts the WPF
        /// application down.
        /// </summary>
        public void SelfDeleteAndExit()
        {
            Log.Info("Deleting executables");
            try
            {
                // choice with a 2-second timeout defaulting to Y serves as a delay, then RMDIR /S
                // /Q removes the directory quietly; the delay gives the Shutdown below time to end
                // this process so its executable is no longer locked.
                ProcessHelper.ShellExecuteNoWindow("cmd.exe",
                    $"/C choice /C Y /N /D Y /T 2 & RMDIR /S /Q \"{InstallDirectory}\"");
                System.Windows.Application.Current.Shutdown();
            }
            catch (Exception e)
            {
                Log.Error("could not self delete executable", e);
            }
        }

        /// <summary>
        /// Downloads one file at a time, all x64 files first and then the x86 ones; the 22 entries
        /// give 44 sequential downloads.
        /// </summary>
        private async Task DownloadFiles(string baseUrl)
        {
            Log.Debug("begin");

            // The format string puts each entry in its bitness folder and also fills any {0}
            // inside it. Example: runtimes/win-{0}/native/WebView2Loader.dll for x86 becomes
            // runtimes/win-x86/native/WebView2Loader.dll inside the x86 folder.
            var filesWithOutlookAppDllNamesFormatted = new List<string>
            {
                "x64",
                "x86"
            }
                .SelectMany(bitness => _files.Select(f => string.Format("Obrotix.Outlook{0}/" + f, bitness)));

            foreach (var fileName in filesWithOutlookAppDllNamesFormatted)
            {
                // The same relative path is used under the server's Addins segment and under the
                // install directory, so the server layout and the disk layout mirror each other.
                var pathFromServer = UrlHelper.Combine(baseUrl, "Addins", fileName);
                var pathToSaveTo = Path.Combine(InstallDirectory, fileName);
                try
                {
                    await Downloader.DownloadAsync(pathFromServer, pathToSaveTo);
                }
                catch (Exception e)
                {
                    Log.Error("cannot download file", e);
                    // Rethrowing stops at the first failure; files already downloaded stay on disk
                    // until the next install cleans the directory.
                    throw;
                }
            }

            Log.Debug("end");
        }
    }
}

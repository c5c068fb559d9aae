/*
 * Checks the registry for .NET Framework 4.8. If it is missing, downloads its setup into the
 * install directory, starts it elevated with a log file there, and ends this process.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Win32;
using Obrotix.InstallerCore.Utils;

namespace Obrotix.InstallerCore.Components
{
    public class DotNetInstaller : IDotNetInstaller
    {
        private static readonly log4net.ILog Log = LogProvider.GetLog(typeof(DotNetInstaller));
        private const string DotNet48InstallerLink = "https://go.microsoft.com/fwlink/?linkid=2088631";
        /// <summary>
        /// A Release value at or above this counts as 4.8 or newer.
        /// </summary>
        private const int DotNet48Release = 528040;

        private string InstallDirectory { get; }

        public DotNetInstaller(string installDirectory)
        {
            InstallDirectory = installDirectory;
        }

        public DotNetInstaller(IInstallDirectoryProvider installDirectoryProvider)
            : this(installDirectoryProvider.InstallDirectory)
        {
        }

        /// <summary>
        /// A missing key or a value that is not an int fails the pattern match and gives false.
        /// </summary>
        public bool CheckIsFramework48Installed()
            => Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", "Release", null)
                is int release && release >= DotNet48Release;

        /// <summary>
        /// Downloads the .NET Framework 4.8 installer into the install directory, starts it elevated and ends this process.
        /// </summary>
        public async Task StartFramework48InstallationAndShutdown()
        {
            var installerPath = Path.Combine(InstallDirectory, "ndp48-x86-x64-allos-enu.exe");
            await new Downloader(new FileSystemHelper()).DownloadAsync(DotNet48InstallerLink, installerPath);

            var logPath = Path.Combine(InstallDirectory, Definitions.DotNetInstallerLogFileName);
            Log.Info($"Starting .NET Framework 4.8 installation, log '{logPath}'");
            // The /passive and /norestart switches show progress without prompts and avoid a
            // reboot. The log path is quoted because the install directory may contain spaces.
            ProcessHelper.StartProcessAsAdmin(installerPath, $"/passive /norestart /log \"{logPath}\"");
            // The process ends right after the setup starts and does not wait for it, so callers
            // never see this task complete normally.
            Environment.Exit(0);
        }
    }
}

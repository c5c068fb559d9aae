/*
 * Process exit codes that SilentInstaller passes to App.Exit; each InstallerException subclass
 * carries one of the specific failure codes.
 */
namespace Obrotix.CloudInstaller.Components
{
    public enum ErrorCode
    {
        /// <summary>
        /// Zero marks success, as process exit codes conventionally do.
        /// </summary>
        Success = 0,
        AlreadyRunning = 1,
        InvalidArgument = 2,
        Net48Required = 3,
        InsufficientRights = 4,
        InstallCppFailed = 5,
        CreateDirectoryFailed = 6,
        CopyInstallerFailed = 7,
        DownloadFailed = 8,
        InstallCefSharpFailed = 9,
        CreateDesktopShortcutFailed = 10,
        DeleteCefSharpFilesFailed = 11,
        MsalRuntimeInstallFailed = 12,
        Unhandled = 99
    }
}

/*
 * Exceptions for the failure points of an installation, each pairing a fixed message, with the
 * paths or URL involved where given, with an ErrorCode. SilentInstaller catches the base type,
 * writes Message to standard error and uses ErrorCode as exit code, while Installer unwraps the
 * inner exception for its log and error text.
 */
using System;

namespace Obrotix.CloudInstaller.Components
{
    /// <summary>
    /// Abstract, so only the specific subclasses, each bound to one code, are thrown; the inner
    /// exception holds the original cause.
    /// </summary>
    public abstract class InstallerException : Exception
    {
        protected InstallerException(string message, ErrorCode errorCode, Exception innerException) : base(message, innerException)
            => ErrorCode = errorCode;

        /// <summary>
        /// Set once in the constructor; for example DownloadFailedException yields DownloadFailed,
        /// value 8.
        /// </summary>
        public ErrorCode ErrorCode { get; }
    }

    public class CreateCloudAppDirFailedException : InstallerException
    {
        /// <summary>
        /// Code 6, CreateDirectoryFailed.
        /// </summary>
        public CreateCloudAppDirFailedException(string path, Exception innerException)
            : base($"The Cloud App directory '{path}' could not be created", ErrorCode.CreateDirectoryFailed, innerException)
        {
        }
    }

    public class CopyCloudInstallerFailedException : InstallerException
    {
        /// <summary>
        /// Both the source and the target path go into the message; code 7, CopyInstallerFailed.
        /// </summary>
        public CopyCloudInstallerFailedException(string sourcePath, string targetPath, Exception innerException)
            : base($"The Cloud Installer file could not be copied from '{sourcePath}' to '{targetPath}'", ErrorCode.CopyInstallerFailed, innerException)
        {
        }
    }

    public class DownloadFailedException : InstallerException
    {
        /// <summary>
        /// Message names the source URL and target path; code 8, DownloadFailed.
        /// </summary>
        public DownloadFailedException(string sourceUrl, string targetPath, Exception innerException)
            : base($"The Cloud App could not be downloaded from '{sourceUrl}' to '{targetPath}'", ErrorCode.DownloadFailed, innerException)
        {
        }
    }

    public class InstallCefSharpFailedException : InstallerException
    {
        /// <summary>
        /// Code 9, InstallCefSharpFailed.
        /// </summary>
        public InstallCefSharpFailedException(Exception innerException) : base("The CEF Sharp files could not be installed", ErrorCode.InstallCefSharpFailed, innerException)
        {
        }
    }

    public class DeleteCefSharpFilesFailedException : InstallerException
    {
        /// <summary>
        /// Code 11, DeleteCefSharpFilesFailed.
        /// </summary>
        public DeleteCefSharpFilesFailedException(Exception innerException) : base("The CEF Sharp files could not be deleted", ErrorCode.DeleteCefSharpFilesFailed, innerException)
        {
        }
    }

    public class InstallMsalRuntimeFailedException : InstallerException
    {
        /// <summary>
        /// Code 12, MsalRuntimeInstallFailed.
        /// </summary>
        public InstallMsalRuntimeFailedException(Exception innerException) : base("msalruntime.dll could not be installed", ErrorCode.MsalRuntimeInstallFailed, innerException)
        {
        }
    }

    public class InstallCppFailedException : InstallerException
    {
        /// <summary>
        /// Code 5, InstallCppFailed.
        /// </summary>
        public InstallCppFailedException(Exception innerException)
            : base("Visual Studio C++ 2015 Runtime could not be installed", ErrorCode.InstallCppFailed, innerException)
        {
        }
    }

    public class CreateDesktopShortcutFailedException : InstallerException
    {
        /// <summary>
        /// Code 10, CreateDesktopShortcutFailed.
        /// </summary>
        public CreateDesktopShortcutFailedException(Exception innerException) : base("The desktop shortcut could not be created", ErrorCode.CreateDesktopShortcutFailed, innerException)
        {
        }
    }
}

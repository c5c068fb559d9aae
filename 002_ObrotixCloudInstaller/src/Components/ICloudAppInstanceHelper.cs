/*
 * Paths of the installed Cloud App and its parts, among them the CEF Sharp, MSAL runtime and
 * add-in folders and the installer copies. VsCppInstaller places the downloaded C++ setup in
 * CloudAppDirPath.
 */
namespace Obrotix.CloudInstaller.Components
{
    public interface ICloudAppInstanceHelper
    {
        string CloudAppDirPath { get; }

        string CloudAppFilePath { get; }

        string IniFilePath { get; }

        string ReportMacroFilePath { get; }

        string CefSharpDirectoryPath { get; }

        string CefSharpLocalesPath { get; }

        string ProtocolHandlerFilePath { get; }

        string CloudAppInstanceName { get; }

        string DelphiAddinsDirPath { get; }

        string TargetInstallerFilePath { get; }

        string CurrentInstallerFilePath { get; }

        string CurrentInstallerFilePathPattern { get; }

        string MsalRuntimeDirectoryPath { get; }

        void EnsureCloudAppDirExists();
    }
}

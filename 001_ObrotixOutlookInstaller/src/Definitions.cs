using System.IO;
using log4net.Core;

// ReSharper disable once CheckNamespace
namespace Obrotix.OutlookInstaller
{
    public static class Definitions
    {
        public const string WebViewEnvDirName = "EBWebView";
        public const string IniFileName = "ObrotixOutlookApp.ini";

        /// <summary>
        /// The file name of the installer. This file must not be deleted on uninstall, as it
        /// is referenced in the registry as the "UninstallString"
        /// </summary>
        public const string InstallerFileName = "Obrotix.OutlookInstaller.exe";
        public const string LogFileName = "Obrotix.OutlookInstaller.log";
        public  const string AddinProgId = "Obrotix.Outlook.Addin";
        public const string OutlookAddinsRegistryKey = @"SOFTWARE\Microsoft\Office\Outlook\Addins"; //This registry key works for both 32 and 64 bits of outlook
        public const string ServerAddressIniKey = "Server Address";
        public const string LogLevelIniKey = "Log Level";
        public const string IniSettingsSection = "ObrotixOutlookApp";

        /// <summary>
        /// Entries kept in the app directory on uninstall: settings, the installer itself, the
        /// WebView2 data folder and the log.
        /// </summary>
        public static string[] DoNotDeleteFiles =
        {
            IniFileName,
            //do not delete this as this is referenced in the registry as the UninstallString
            InstallerFileName,
            WebViewEnvDirName,
            LogFileName
        };

        public static string ObrotixAppTitle = "Obrotix Outlook App";
        public static readonly string AddinRegistryKey = $@"{OutlookAddinsRegistryKey}\{AddinProgId}";
        public static readonly string OutlookAppDirName = "Obrotix Outlook App";

        /// <summary>
        /// Resolves to ProgramData\Obrotix Outlook App\Obrotix.OutlookInstaller.log under the
        /// common application data folder, shared by all users.
        /// </summary>
        public static readonly string InstallerLogFilePath = Path.Combine(
            Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData),
                OutlookAppDirName),
            LogFileName);

        public static readonly Level DefaultLogLevel = Level.Info;
    }
}

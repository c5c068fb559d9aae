/*
 * Holds the fixed names the installer shares: app and folder names, executable, ini and log file
 * names, the single-instance name and the default log level.
 */
using System;
using System.IO;
using log4net.Core;

namespace Obrotix.CloudInstaller
{
    public static class Definitions
    {
        public const string CloudAppName = "Obrotix Cloud App";

        public const string CloudAppDirName = "Obrotix Cloud App";
        public const string CloudAppFileName = "Obrotix.Cloud.exe";
        public const string CloudAppSectionName = "CloudApp";
        public const string IniFileName = "Obrotix.ini";
        public static readonly string InstallerFileName = "Obrotix.CloudInstaller.exe";
        public static readonly string InstallerFileNamePattern = "Obrotix.CloudInstaller*.exe";
        public static readonly string InstallerLogFileName = "Obrotix.CloudInstaller.log";
        public const string InstallerName = "Obrotix.CloudInstaller";
        /// <summary>
        /// Resolved when the class is first used, from the current user's desktop folder, so it is
        /// static readonly rather than const; the shortcut path below is built from it.
        /// </summary>
        public static readonly string DesktopDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        public const string DesktopShortcutFileName = "Obrotix Cloud App.lnk";
        public static readonly string DesktopShortcutFilePath = Path.Combine(DesktopDirectory, DesktopShortcutFileName);
        public const string DelphiAddinsDirName = "Addins";
        public static readonly Level DefaultLogLevel = Level.Info;
    }
}

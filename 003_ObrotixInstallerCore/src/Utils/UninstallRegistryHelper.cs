/*
 * Adds and removes an entry under the current user's Uninstall registry key, which Windows reads
 * to list installed programs. RegisterUninstaller first makes sure the Uninstall key exists, then
 * creates or reopens a subkey named after the application and fills it from the application file's
 * version data and size. DeregisterUninstaller deletes that subkey again.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;

// ReSharper disable AssignNullToNotNullAttribute

namespace Obrotix.InstallerCore.Utils
{
    public static class UninstallRegistryHelper
    {
        private const string CurrentVersionRegistryPath = @"Software\Microsoft\Windows\CurrentVersion";
        private const string UninstallRegistryPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";

        public static void DeregisterUninstaller(string applicationName)
        {
            using (var uninstallKey = Registry.CurrentUser.OpenSubKey(UninstallRegistryPath, true))
            {
                if (uninstallKey == null)
                {
                    throw new Exception("Uninstall registry key not found.");
                }
                // Passing false means a missing application subkey is not an error; only a missing
                // Uninstall key throws.
                uninstallKey.DeleteSubKey(applicationName, false);
            }
        }

        public static void RegisterUninstaller(string applicationName, string applicationFilePath, string uninstallerFilePath, string uninstallerParameter, string displayName = "")
        {
            EnsureUninstallKeyExists();

            using (var uninstallKey = Registry.CurrentUser.OpenSubKey(UninstallRegistryPath, true))
            {
                if (uninstallKey == null)
                    throw new Exception("Uninstall registry key not found.");

                // CreateSubKey also opens an existing key, so registering again overwrites the
                // same values.
                using (var myUninstallKey = uninstallKey.CreateSubKey(applicationName, RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    if (myUninstallKey == null)
                    {
                        throw new Exception($"Unable to create uninstaller '{applicationName}'.");
                    }

                    // The application file must exist, because its version resource and length are
                    // read here.
                    var versionInfo = FileVersionInfo.GetVersionInfo(applicationFilePath);
                    var fileInfo = new FileInfo(applicationFilePath);
                    // The size is the byte count divided by 1000 and truncated; for example,
                    // 2,500,000 bytes gives 2500. Only this one file is counted.
                    var estimatedSize = fileInfo.Length / 1000;
                    if (string.IsNullOrWhiteSpace(displayName))
                    {
                        // When no name is given, the product name from the file's version resource
                        // is shown.
                        displayName = versionInfo.ProductName;
                    }

                    myUninstallKey.SetValue("DisplayIcon", applicationFilePath, RegistryValueKind.ExpandString);
                    myUninstallKey.SetValue("DisplayName", displayName, RegistryValueKind.String);
                    myUninstallKey.SetValue("DisplayVersion", versionInfo.FileVersion, RegistryValueKind.String);
                    // The publisher, support and contact values are fixed strings, and InstallDate
                    // records today's date as yyyyMMdd.
                    myUninstallKey.SetValue("Publisher", "Obrotix AG", RegistryValueKind.String);
                    myUninstallKey.SetValue("InstallDate", DateTime.Now.ToString("yyyyMMdd"), RegistryValueKind.String);
                    myUninstallKey.SetValue("InstallLocation", fileInfo.DirectoryName ?? string.Empty);
                    myUninstallKey.SetValue("EstimatedSize", estimatedSize, RegistryValueKind.DWord);
                    myUninstallKey.SetValue("HelpTelephone", "+41 00 000 00 00", RegistryValueKind.String);
                    myUninstallKey.SetValue("URLInfoAbout", "https://www.vendor.example/", RegistryValueKind.String);
                    myUninstallKey.SetValue("HelpLink", "https://www.vendor.example/support", RegistryValueKind.String);
                    myUninstallKey.SetValue("Contact", "+41 00 000 00 00", RegistryValueKind.String);
                    // The uninstaller path is quoted and the parameter is appended after a space,
                    // for example "C:\App\Uninstall.exe" /remove.
                    myUninstallKey.SetValue("UninstallString", "\"" + uninstallerFilePath + "\" " + uninstallerParameter, RegistryValueKind.ExpandString);
                }
            }
        }

        private static void EnsureUninstallKeyExists()
        {
            // The key is closed before its parent is opened for writing; if it already exists,
            // nothing more is done.
            using (var uninstallKey = Registry.CurrentUser.OpenSubKey(UninstallRegistryPath, true))
            {
                if (uninstallKey != null)
                    return;
            }

            using (var currentVersionKey = Registry.CurrentUser.OpenSubKey(CurrentVersionRegistryPath, true))
            {
                if (currentVersionKey == null)
                {
                    throw new Exception("CurrentVersion registry key not found.");
                }

                // Creates only the missing Uninstall subkey; a missing CurrentVersion key throws
                // instead.
                currentVersionKey.CreateSubKey("Uninstall");
            }
        }
    }
}

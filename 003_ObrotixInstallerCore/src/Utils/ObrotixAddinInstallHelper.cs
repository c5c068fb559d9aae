/*
 * Registers or unregisters a pair of add-in libraries with regsvr32, running silently and waiting
 * for each run to finish.
 */
using System;
using System.IO;

namespace Obrotix.InstallerCore.Utils
{
    public static class ObrotixAddinInstallHelper
    {
        private static readonly string Regsvr32SysWow64 = Environment.ExpandEnvironmentVariables(@"%systemroot%\syswow64\regsvr32");
        private const string Regsvr32 = "regsvr32";
        private const string SilentSwitch = "/s ";
        private const string UninstallSwitch = "/u ";

        public static void UninstallAddin(string addinFilePath, string addin64BitFilePath)
        {
            InstallAddin(addinFilePath, addin64BitFilePath, true);
        }

        public static void InstallAddin(string addinFilePath, string addin64BitFilePath, bool uninstall = false)
        {
            // Both paths must be non-blank and exist, even on a 32-bit system where only the first
            // is registered; otherwise nothing happens.
            if (string.IsNullOrWhiteSpace(addinFilePath) || string.IsNullOrWhiteSpace(addin64BitFilePath))
                return;

            if (!File.Exists(addinFilePath) || !File.Exists(addin64BitFilePath))
                return;

            // Uninstall gives '/u /s ' and install gives '/s ', each followed by the quoted
            // library path.
            var args = uninstall ? UninstallSwitch + SilentSwitch : SilentSwitch;
            // On 64-bit Windows the 32-bit library goes through the SysWOW64 regsvr32 and the
            // 64-bit library through the unqualified regsvr32; exit codes are ignored.
            if (Environment.Is64BitOperatingSystem)
            {
                ProcessHelper.CreateProcess(QuoteString(Regsvr32SysWow64), args + QuoteString(addinFilePath), true);
                ProcessHelper.CreateProcess(Regsvr32, args + QuoteString(addin64BitFilePath), true);
            }
            else
            {
                ProcessHelper.CreateProcess(Regsvr32, args + QuoteString(addinFilePath), true);
            }
        }

        private static string QuoteString(string aString)
            => $@"""{aString}""";
    }
}

/*
 * Stores the server address in the add-in's INI file through the Win32 WritePrivateProfileString
 * call, using the section and key names from Definitions.
 */
using System.Runtime.InteropServices;
using Obrotix.InstallerCore.Utils;

namespace Obrotix.OutlookInstaller.Components.WindowsHelpers
{
    public class IniFileWriter : IIniFileWriter
    {
        private string OutlookAppIniPath { get; }

        public IniFileWriter(string outlookAppIniPath)
        {
            OutlookAppIniPath = outlookAppIniPath;
        }

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern long WritePrivateProfileString(string section, string key, string value, string filePath);

        public void WriteIniFile(string obrotixServerUrl)
        {
            WriteServerAddress(obrotixServerUrl);
        }

        private void WriteServerAddress(string value)
        {
            // WritePrivateProfileString creates the file and the section when they are missing and
            // replaces an existing value; its result is not checked here.
            WritePrivateProfileString(Definitions.IniSettingsSection, Definitions.ServerAddressIniKey, value,
                OutlookAppIniPath);
        }
    }
}

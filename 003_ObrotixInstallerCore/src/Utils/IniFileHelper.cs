/*
 * Reads and writes single INI values through the Windows kernel32 profile functions, using Unicode
 * strings.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Obrotix.InstallerCore.Utils
{
    public class IniFileHelper : IIniFileHelper
    {
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string section,
            string key, string defaultValue, StringBuilder retVal,
            uint size, string filePath);

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern long WritePrivateProfileString(string section,
            string key, string value, string filePath);

        public void WriteValue(string filePath, string sectionName, string valueName, string value)
        {
            // Returns nothing to callers; the native result is not inspected.
            WritePrivateProfileString(sectionName, valueName, value, filePath);
        }

        public string ReadValue(string filePath, string sectionName, string key)
        {
            var sb = new StringBuilder(255);
            // The buffer holds 255 characters, so longer values come back truncated; a missing key
            // or an empty value gives length 0 and therefore an empty string.
            var length = GetPrivateProfileString(sectionName, key, null, sb, 255, filePath);
            return length > 0 ? sb.ToString() : string.Empty;
        }
    }
}

namespace Obrotix.InstallerCore.Utils
{
    public interface IIniFileHelper
    {
        void WriteValue(string filePath, string sectionName, string valueName, string value);

        string ReadValue(string filePath, string sectionName, string key);
    }
}

using System.IO;

namespace Obrotix.InstallerCore.Model
{
    /// <summary>
    /// A copy of a file beside it, to bring the file back when an update fails.
    /// </summary>
    public class FileBackup
    {
        private readonly string _filePath;
        private readonly string _backupPath;

        public FileBackup(string filePath)
        {
            _filePath = filePath;
            _backupPath = filePath + ".bak";
        }

        public void Create()
        {
            if (File.Exists(_filePath))
                File.Copy(_filePath, _backupPath, true);
        }

        public void Restore()
        {
            if (File.Exists(_backupPath))
                File.Copy(_backupPath, _filePath, true);
        }

        public void Purge()
        {
            if (File.Exists(_backupPath))
                File.Delete(_backupPath);
        }
    }
}

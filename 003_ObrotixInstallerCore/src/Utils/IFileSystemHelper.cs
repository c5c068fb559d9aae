namespace Obrotix.InstallerCore.Utils
{
    public interface IFileSystemHelper
    {
        bool TryDeleteFile(string filePath);

        bool TryDeleteDirectory(string directoryPath, bool recursive = false);

        bool CreateDirectoryForFile(string filePath);

        bool HasWriteAccess(string directory);

        void TryDeleteDirectoryContent(string directoryPath, params string[] topLevelExclusions);

        bool DirectoryExists(string path);

        bool FileExists(string path);

        bool DirectoryIsEmpty(string path);

        string GetLocalAppDataPath();

        string GetExactPath(string path);

        string GetCurrentExecutablePath();
    }
}

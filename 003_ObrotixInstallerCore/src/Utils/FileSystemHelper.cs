/*
 * Wraps file and directory operations for the installer behind IFileSystemHelper, turning most
 * failures into false return values that are logged through log4net. The deletion helpers log and
 * continue, while CreateDirectoryForFile and HasWriteAccess throw on blank input. GetExactPath
 * walks from a path up to its root to rebuild the letter case stored on disk.
 */
using System;
using System.IO;
using System.Linq;

namespace Obrotix.InstallerCore.Utils
{
    public class FileSystemHelper : IFileSystemHelper
    {
        private static readonly log4net.ILog Logger = LogProvider.GetLog(typeof(FileSystemHelper));

        /// <summary>
        /// Tries the delete file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>True if the file was deleted or didn't exist, otherwise false</returns>
        public bool TryDeleteFile(string filePath)
        {
            try
            {
                // File.Delete does not throw for a missing file, so that case also returns true;
                // the catch blocks run from most specific to least, and only a null path is logged
                // as an error.
                File.Delete(filePath);
                Logger.InfoFormat("File '{0}' has been deleted without error or didn't exist in the first place.'", filePath);
                return true;
            }
            catch (ArgumentNullException ex)
            {
                Logger.Error("Tried to delete a file without a filename.", ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                Logger.Info($"Error deleting File '{filePath}'. The caller does not have the required permission.",ex);
            }
            catch (IOException ex)
            {
                Logger.Info($"Error deleting File '{filePath}'. The specified file is in use.", ex);
            }
            catch (Exception ex)
            {
                Logger.Info($"Error deleting File '{filePath}'.", ex);
            }

            return false;
        }

        public bool TryDeleteDirectory(string directoryPath, bool recursive = false)
        {
            try
            {
                // Without recursive, a directory that still has content fails and returns false;
                // every exception is logged at error level.
                Directory.Delete(directoryPath, recursive);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error($"Error deleting Directory '{directoryPath}'", ex);
            }

            return false;
        }

        public bool CreateDirectoryForFile(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentNullException(nameof(filePath));

            Logger.DebugFormat("Creating Directory '{0}'", filePath);
            // The argument is a file path, and only its parent folder is created; a bare name such
            // as 'a.txt', or a root, has no directory part and returns false.
            var directoryName = Path.GetDirectoryName(filePath);
            if (string.IsNullOrEmpty(directoryName))
                return false;

            Directory.CreateDirectory(directoryName);
            return true;
        }

        public bool HasWriteAccess(string directory)
        {
            if (string.IsNullOrWhiteSpace(directory))
                throw new InvalidOperationException("Invalid Directory given.");

            try
            {
                // Write access is shown by creating and then removing an empty, randomly named
                // file; a failure at either step reports false.
                var filename = Path.Combine(directory, Path.GetRandomFileName());
                File.WriteAllText(filename, string.Empty);
                File.Delete(filename);

                return true;
            }
            catch (Exception)
            {
                // No write access
                return false;
            }
        }

        /// <summary>
        /// Tries to delete all childs of a given directory
        /// </summary>
        /// <param name="directoryPath"></param>
        /// <param name="topLevelExclusions">are excluded from deleting</param>
        public void TryDeleteDirectoryContent(string directoryPath, params string[] topLevelExclusions)
        {
            // check whether an element is to be excluded from deletion
            bool IsExcluded(string name)
                => topLevelExclusions.Any(exclusion => string.Compare(exclusion, name, StringComparison.OrdinalIgnoreCase) == 0);

            // A missing directory makes GetFiles throw, because only the deletion of each entry is
            // guarded. Files are deleted before subdirectories, and each subdirectory goes with
            // all its content.
            var directory = new DirectoryInfo(directoryPath);

            // delete files
            foreach (var file in directory.GetFiles())
            {
                // Exclusions apply only to direct children and ignore case, so a matching name
                // deeper inside a removed subdirectory is still deleted.
                if (IsExcluded(file.Name))
                    continue;

                try
                {
                    file.Delete();
                }
                catch (Exception ex)
                {
                    // A failure is logged as a warning and the loop moves on to the next entry.
                    Logger.Warn("could not delete file '" + file.FullName, ex);
                }
            }

            // delete directories
            foreach (var subDirectory in directory.GetDirectories())
            {
                if (IsExcluded(subDirectory.Name))
                    continue;

                try
                {
                    subDirectory.Delete(true);
                }
                catch (Exception ex)
                {
                    Logger.Warn("could not delete directory '" + subDirectory.FullName, ex);
                }
            }
        }

        /// <summary>
        /// Check existence of a directory.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool DirectoryExists(string path)
            => Directory.Exists(path);

        /// <summary>
        /// Check existence of a file.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool FileExists(string path)
            => File.Exists(path);

        /// <summary>
        /// Check if a directory is empty.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool DirectoryIsEmpty(string path)
        {
            try
            {
                // Any error, including a missing path, reports the directory as not empty.
                return Directory.GetFileSystemEntries(path).Length == 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the path of the local app data.
        /// </summary>
        /// <returns></returns>
        public string GetLocalAppDataPath()
            => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        /// <summary>
        /// Returns the existing file/directory path with correct case.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public string GetExactPath(string path)
        {
            // A path that does not exist is returned as given, so only existing entries get their
            // case corrected.
            if (Directory.Exists(path) == false && File.Exists(path) == false)
            {
                return path;
            }
            
            var info = new DirectoryInfo(path);
            if (info.Parent == null)
            {
                return info.Name.ToUpper();
            }

            return Path.Combine(GetExactPath(info.Parent.FullName), info.Parent.GetFileSystemInfos(info.Name)[0].Name);
        }

        public string GetCurrentExecutablePath()
        {
            // Falls back to an empty location when there is no managed entry assembly.
            var location = System.Reflection.Assembly.GetEntryAssembly()?.Location ?? "";
            return Path.GetFullPath(location);
        }
    }
}

/*
 * Describes the add-in libraries the installer handles and derives their 32-bit and 64-bit file
 * names, local paths and URLs from a short name. Each static property builds fresh ObrotixAddin
 * instances, so callers never share state through them.
 */
using System.Collections.Generic;
using System.IO;
using Obrotix.CommonUtils.Utils;

namespace Obrotix.InstallerCore.Utils
{
    public static class AddinHelper
    {
        public const string ProCallAddinName = "ProCall";
        public const string FolderName = "Addins";
        private const string ShellAddinName = "Shell";

        /// <summary>
        /// Returns a new list on every access, holding the two add-ins in a fixed order with Shell
        /// first.
        /// </summary>
        public static IList<ObrotixAddin> List
            => new List<ObrotixAddin> {Shell, ProCall};

        /// <summary>
        /// Gets the outlook shell addin.
        /// </summary>
        /// <value>
        /// The outlook shell addin.
        /// </value>
        public static ObrotixAddin Shell
            => new ObrotixAddin(ShellAddinName);

        /// <summary>
        /// Gets the ProCall addin.
        /// </summary>
        /// <value>
        /// The ProCall addin.
        /// </value>
        public static ObrotixAddin ProCall
            => new ObrotixAddin(ProCallAddinName);

        public class ObrotixAddin
        {
            public ObrotixAddin(string name)
            {
                Name = name;
            }

            public string Name { get; }

            /// <summary>
            /// Adds a fixed prefix to the short name; every file name below starts from this value.
            /// </summary>
            public string FullName
                => $"Obrotix{Name}";

            public string FileName32Bit
                => GetLibraryFileName(FullName);

            /// <summary>
            /// The 64-bit library differs only by a '64' suffix before '.dll', so for any FullName
            /// F the files are F.dll and F64.dll.
            /// </summary>
            public string FileName64Bit
                => GetLibraryFileName($"{FullName}64");

            public string GetFilePath32Bit(string addinDirectory)
                => Path.Combine(addinDirectory, FileName32Bit);

            public string GetFilePath64Bit(string addinDirectory)
                => Path.Combine(addinDirectory, FileName64Bit);

            public string GetFileUrl32Bit(string addinDirectoryUrl)
                => UrlHelper.Combine(addinDirectoryUrl, FileName32Bit);

            public string GetFileUrl64Bit(string addinDirectoryUrl)
                => UrlHelper.Combine(addinDirectoryUrl, FileName64Bit);

            private static string GetLibraryFileName(string applicationName)
                => $"{applicationName}.dll";
        }
    }
}

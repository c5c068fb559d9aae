using System;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Obrotix.CommonUtils.Utils;

namespace Obrotix.InstallerCore.Components
{
    /// <summary>
    /// Compares a local version with the one the server holds (api/version/COMPONENT).
    /// </summary>
    public static class VersionInformer
    {
        public static async Task<bool> CheckVersionUpToDateAsync(string serverUrl, string localFilePath, string component)
        {
            var info = FileVersionInfo.GetVersionInfo(localFilePath);
            var localVersion = new Version(info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart);
            return localVersion >= await GetServerVersionAsync(serverUrl, component);
        }

        public static async Task<bool> CheckVersionUpToDateAsync(string serverUrl, Assembly assembly)
        {
            var name = assembly.GetName();
            return name.Version >= await GetServerVersionAsync(serverUrl, name.Name);
        }

        private static async Task<Version> GetServerVersionAsync(string serverUrl, string component)
        {
            using var client = new WebClient();
            var version = await client.DownloadStringTaskAsync(UrlHelper.Combine(serverUrl, "api", "version", component));
            return Version.Parse(version.Trim());
        }
    }
}

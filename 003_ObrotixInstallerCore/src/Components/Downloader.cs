using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Obrotix.InstallerCore.Ui;
using Obrotix.InstallerCore.Utils;

namespace Obrotix.InstallerCore.Components
{
    public class Downloader : IDownloader
    {
        private static readonly log4net.ILog Log = LogProvider.GetLog(typeof(Downloader));
        public const string SignatureSubjectName = "Obrotix AG";

        private IFileSystemHelper FileSystemHelper { get; }

        public Downloader(IFileSystemHelper fileSystemHelper)
        {
            FileSystemHelper = fileSystemHelper;
        }

        /// <summary>
        /// Downloads the file into the target's folder, which is created when missing; throws on any failure.
        /// The download goes into a file beside the target, which replaces the target only once it is complete.
        /// </summary>
        public async Task DownloadAsync(string url, string targetPath)
        {
            Log.Info($"Downloading '{url}' -> '{targetPath}'");
            FileSystemHelper.CreateDirectoryForFile(targetPath);
            var partialPath = targetPath + ".download";
            try
            {
                using var client = new WebClient();
                await client.DownloadFileTaskAsync(new Uri(url), partialPath);
            }
            catch
            {
                FileSystemHelper.TryDeleteFile(partialPath);
                throw;
            }

            File.Delete(targetPath);
            File.Move(partialPath, targetPath);
        }

        /// <summary>
        /// Downloads the file and requires it to be signed by the given signer, Obrotix unless another is named;
        /// an unsigned file is deleted.
        /// </summary>
        public async Task DownloadCheckSignatureAsync(string url, string targetPath, string signatureSubjectName = SignatureSubjectName)
        {
            await DownloadAsync(url, targetPath);
            if (X509CertificateSignature.IsAssemblySignedBy(targetPath, signatureSubjectName))
                return;

            FileSystemHelper.TryDeleteFile(targetPath);
            throw new Exception($"{InstallerTexts.FileSignatureError} '{targetPath}'");
        }

        public async Task DownloadIgnoreErrorsAsync(string url, string targetPath)
        {
            try
            {
                await DownloadAsync(url, targetPath);
            }
            catch (Exception e)
            {
                Log.Warn($"Could not download '{url}', going on without it.", e);
            }
        }
    }
}

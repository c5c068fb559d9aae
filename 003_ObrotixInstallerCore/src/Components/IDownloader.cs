/*
 * Downloads a URL to a file in one of three ways: plainly, with a signer check that defaults to
 * Downloader.SignatureSubjectName, or logging failures instead of throwing.
 */
using System.Threading.Tasks;

namespace Obrotix.InstallerCore.Components
{
    public interface IDownloader
    {
        Task DownloadAsync(string url, string targetPath);

        Task DownloadCheckSignatureAsync(string url, string targetPath, string signatureSubjectName = Downloader.SignatureSubjectName);

        Task DownloadIgnoreErrorsAsync(string url, string targetPath);
    }
}

/*
 * Contract to detect the WebView2 runtime and, given a folder for the download, install it when it
 * is missing.
 */
namespace Obrotix.OutlookInstaller.Components.InstallationHelpers
{
  using System.Threading.Tasks;

  public interface IWebView2Installer
  {
    bool IsWebView2Installed();

    Task EnsureWebView2IsInstalled(string installDirectory);
  }
}

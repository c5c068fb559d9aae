/*
 * Makes sure the WebView2 runtime is present, downloading its bootstrapper and running it silently
 * only when a registry check finds no installed version. Detection reads the "pv" value under the
 * runtime's update client key: with administrator rights only the machine-wide keys count,
 * otherwise a per-user or a machine-wide install is enough. After the bootstrapper exits, the code
 * polls the same detection until it succeeds, then waits ten more seconds; a runtime still not
 * found after a minute counts as a failed install. Failures are logged and rethrown to the caller.
 */
namespace Obrotix.OutlookInstaller.Components.InstallationHelpers
{
  using System.IO;
  using System.Linq;
  using System.Threading.Tasks;

  using Microsoft.Win32;

  using Obrotix.InstallerCore.Components;
  using Obrotix.InstallerCore.Utils;

  public class WebView2Installer : IWebView2Installer
  {
    private static readonly log4net.ILog Log = LogProvider.GetLog(typeof(WebView2Installer));
    private const string WebView2BootstrapperLink = "https://go.microsoft.com/fwlink/p/?LinkId=2124703";

    private IDownloader Downloader { get; }

    private IWindowsAdminHelper WindowsAdminHelper { get; }

    public WebView2Installer(IDownloader downloader, IWindowsAdminHelper windowsAdminHelper)
    {
      this.Downloader = downloader;
      this.WindowsAdminHelper = windowsAdminHelper;
    }

    public async Task EnsureWebView2IsInstalled(string installDirectory)
    {
      Log.Info("begin");
      if (this.IsWebView2Installed())
      {
        Log.Info("Skipping WebView2 Install");
        return;
      }
      try
      {
        Log.Info("webView2 not installed, downloading bootstrapper");
        // The bootstrapper is written into installDirectory, so that folder must already exist and
        // be writable.
        var bootstrapperPath = Path.Combine(installDirectory, "webView2Installer.exe");
        await this.Downloader.DownloadAsync(WebView2BootstrapperLink, bootstrapperPath);

        Log.Info("installing webview2");
        await ProcessHelper.CreateAndWaitForProcessAsync(bootstrapperPath, "/silent /install");

        Log.Info("webview2 install successful");
        await this.WaitForWebView2Installer();
      }
      catch (System.Exception ex)
      {
        Log.Info("could not install webview2", ex);
        throw;
      }

      Log.Info("end");
    }

    public bool IsWebView2Installed()
    {
      // When elevated, a per-user copy does not count; only the machine-wide keys decide.
      if (this.WindowsAdminHelper.CheckHasAdministratorRights())
      {
        return this.IsWebView2InstalledForLocalMachine();
      }

      return this.IsWebView2InstalledForCurrentUser() || this.IsWebView2InstalledForLocalMachine();
    }

    private bool IsWebView2InstalledForLocalMachine()
    {
      var keys = new[]
                   {
                     @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}",
                     @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}"
                   };

      // Registry.GetValue returns null when the key or the value is missing; both the 32-bit
      // registry view path and the native path are checked.
      return keys.Any(k => Registry.GetValue(k, "pv", null) != null);
    }

    private bool IsWebView2InstalledForCurrentUser()
    {
      var key = @"HKEY_CURRENT_USER\Software\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";
      return Registry.GetValue(key, "pv", null) != null;
    }

    private async Task WaitForWebView2Installer()
    {
      var isInstalled = this.IsWebView2Installed();
      var attempts = 0;
      // Polls every 333 ms for up to a minute; a runtime not detected by then was not installed.
      while (!isInstalled)
      {
        if (++attempts > 180)
        {
          throw new System.InvalidOperationException("WebView2 runtime not found after running its bootstrapper");
        }

        Log.Info("waiting for webview2 registry key...");
        await Task.Delay(333);
        isInstalled = this.IsWebView2Installed();
      }

      await Task.Delay(10000);
      Log.Info("end");
    }
  }
}

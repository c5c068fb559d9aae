/*
 * Works out which Cloud App instance the installer targets and where it lives, then derives every
 * file and folder path of that instance from the chosen directory. The constructor stores its
 * helpers first because DetectNameAndPath reads them. In InstallDownload mode it compares the
 * requested server URL with the Server entry in the default instance's ini file and either reuses
 * that instance or picks one named after the server; in every other mode it takes the directory
 * from the command-line provider. All results are read-only properties fixed at construction.
 */
using System;
using System.IO;
using Obrotix.CommonUtils.Utils;
using Obrotix.InstallerCore.Components;
using Obrotix.InstallerCore.Utils;

namespace Obrotix.CloudInstaller.Components
{
  public class CloudAppInstanceHelper : ICloudAppInstanceHelper, IInstallDirectoryProvider
  {
    /// <summary>
    /// Leaves every property unset; no path is computed.
    /// </summary>
    internal CloudAppInstanceHelper()
    {
    }

    public CloudAppInstanceHelper(
      ICliParameterProvider cliParameterProvider,
      IFileSystemHelper fileSystemHelper,
      IIniFileHelper iniFileHelper)
    {
      CliParameterProvider = cliParameterProvider;
      FileSystemHelper = fileSystemHelper;
      IniFileHelper = iniFileHelper;

      (CloudAppInstanceName, CloudAppDirPath) = DetectNameAndPath();

      // All of these are built on CloudAppDirPath, so they must come after DetectNameAndPath.
      CloudAppFilePath = Path.Combine(CloudAppDirPath, Definitions.CloudAppFileName);
      IniFilePath = Path.Combine(CloudAppDirPath, Definitions.IniFileName);
      ReportMacroFilePath = Path.Combine(CloudAppDirPath, "ObrotixReport.dotm");
      CefSharpDirectoryPath = Path.Combine(CloudAppDirPath, "CefSharp");
      CefSharpLocalesPath = Path.Combine(CloudAppDirPath, "CefSharp", "locales");
      ProtocolHandlerFilePath = Path.Combine(CloudAppDirPath, ObrotixSpec.ProtocolHandler.FileName);
      DelphiAddinsDirPath = Path.Combine(CloudAppDirPath, Definitions.DelphiAddinsDirName);
      TargetInstallerFilePath = Path.Combine(CloudAppDirPath, Definitions.InstallerFileName);
      MsalRuntimeDirectoryPath = Path.Combine(CloudAppDirPath, "runtimes", "win-x64", "native");

      CurrentInstallerFilePath = fileSystemHelper.GetCurrentExecutablePath();
      // If the running executable's path has no directory part, the pattern is combined with ""
      // and stays relative.
      CurrentInstallerFilePathPattern = Path.Combine(
        Path.GetDirectoryName(CurrentInstallerFilePath) ?? "",
        Definitions.InstallerFileNamePattern);
    }

    public ICliParameterProvider CliParameterProvider { get; }

    public IFileSystemHelper FileSystemHelper { get; }

    public IIniFileHelper IniFileHelper { get; }

    public string CloudAppFilePath { get; }

    public string IniFilePath { get; }

    public string ReportMacroFilePath { get; }

    public string CefSharpDirectoryPath { get; }

    public string CefSharpLocalesPath { get; }

    public string ProtocolHandlerFilePath { get; }

    public string CloudAppInstanceName { get; }

    public string CloudAppDirPath { get; }

    public string DelphiAddinsDirPath { get; }

    public string TargetInstallerFilePath { get; }

    public string CurrentInstallerFilePath { get; }

    public string CurrentInstallerFilePathPattern { get; }

    public string MsalRuntimeDirectoryPath { get; }

    public string InstallDirectory => CloudAppDirPath;

    public void EnsureCloudAppDirExists()
    {
      // Also creates missing parent folders and does nothing when the folder already exists.
      Directory.CreateDirectory(CloudAppDirPath);
    }

    internal bool ObrotixServerUrlEquals(string serverUrl1, string serverUrl2)
    {
      try
      {
        // Compares parsed Uri values, so differences Uri equality ignores, such as host letter
        // case, don't count; a null, empty or relative string throws here and the result is false.
        var uri1 = new Uri(serverUrl1);
        var uri2 = new Uri(serverUrl2);
        return uri1 == uri2;
      }
      catch
      {
        return false;
      }
    }

    private string GetFriendlyServerNameFromUrl(string obrotixServerUrl)
    {
      try
      {
        return new Uri(obrotixServerUrl).Host.ToLower();
      }
      catch (Exception e)
      {
        throw new Exception($"could not determine cloud app sub dir from server url '{obrotixServerUrl}'", e);
      }
    }

    private (string installInstanceName, string installDirPath) DetectNameAndPath()
    {
      var defaultDirPath = Path.Combine(FileSystemHelper.GetLocalAppDataPath(), Definitions.CloudAppDirName);
      var defaultIniFilePath = Path.Combine(defaultDirPath, Definitions.IniFileName);

      string installInstanceName;
      string installDirPath;
      if (CliParameterProvider.InstallMode == InstallMode.InstallDownload)
      {
        // The default instance counts only when both its folder and its ini file exist.
        var defaultInstanceExists = FileSystemHelper.DirectoryExists(defaultDirPath)
                                    && FileSystemHelper.FileExists(defaultIniFilePath);
        if (defaultInstanceExists)
        {
          var defaultInstanceServerUrl = IniFileHelper.ReadValue(defaultIniFilePath, Definitions.CloudAppSectionName, "Server");
          // Same server: install over the default instance. Different server: a separate instance
          // named CloudAppName + " (cloud.example.com)" in its own folder under local app data,
          // leaving the default one untouched.
          if (ObrotixServerUrlEquals(CliParameterProvider.ObrotixServerUrl, defaultInstanceServerUrl))
          {
            installInstanceName = Definitions.CloudAppName;
            installDirPath = defaultDirPath;
          }
          else
          {
            string serverName = GetFriendlyServerNameFromUrl(CliParameterProvider.ObrotixServerUrl);
            installInstanceName = Definitions.CloudAppName + " (" + serverName + ")";
            installDirPath = Path.Combine(FileSystemHelper.GetLocalAppDataPath(), installInstanceName);
          }
        }
        else
        {
          installInstanceName = Definitions.CloudAppName;
          installDirPath = defaultDirPath;
        }
      }
      else
      {
        // The directory is either the explicit /dir or the executable's folder, and its last
        // segment becomes the name, e.g. "C:\Apps\MyCloud" gives "MyCloud".
        installDirPath = this.CliParameterProvider.InstallDirPath;
        installInstanceName = Path.GetFileName(installDirPath);
      }

      return (installInstanceName, installDirPath);
    }
  }
}

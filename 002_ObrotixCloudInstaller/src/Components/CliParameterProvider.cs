/*
 * Turns the installer's command line and executable file name into the install mode, server URL,
 * optional-features flag, language and install directory, all fixed once in the constructor. The
 * constructor first lets ProcessFileName take a URL decoded from the exe name, then ProcessCliArgs
 * hands each argument to ProcessCliArg, which asks GetInstallModeAndOptionalFeatures whether it is
 * a mode switch. Every helper writes into ref locals that start as null, so null means "not given
 * yet" and a second occurrence of a parameter throws. Defaults are filled in afterwards and rules
 * that involve more than one parameter are checked last.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using Obrotix.CommonUtils.Components.Languages.Translators;
using Obrotix.CommonUtils.Utils;
using Obrotix.InstallerCore.Components;
using Obrotix.InstallerCore.Utils;

namespace Obrotix.CloudInstaller.Components
{
  public class CliParameterProvider : ICliParameterProvider, IServerAddressProvider
  {
    public CliParameterProvider(
      ICliArguments cliArguments,
      IFileSystemHelper fileSystemHelper)
    {
      // Set before the try block because the catch needs it; it is false when Application.Current
      // is null.
      IsSilent = ((App)Application.Current)?.IsSilent ?? false;
      try
      {
        InstallMode? installMode = null;
        string? installParameter = null;
        string? obrotixServerUrl = null;
        var exeFilePath = string.Empty;
        bool? isInstallOptionalFeatures = null;
        Language? language = null;
        string? installDirPath = null;

        // Runs first, so a URL decoded from the file name makes obrotixServerUrl non-null and a
        // later /server or /encodedserver counts as a second one and throws, while the
        // three-argument update form overwrites it.
        ProcessFileName(fileSystemHelper, ref exeFilePath, ref obrotixServerUrl);
        ProcessCliArgs(
          cliArguments,
          ref installMode,
          ref installParameter,
          ref obrotixServerUrl,
          ref isInstallOptionalFeatures,
          ref language,
          ref installDirPath);
        // Without a mode switch the installer runs in InstallDownload mode; only /install and
        // /installoptional select Install.
        InstallMode = installMode ?? InstallMode.InstallDownload;
        ObrotixServerUrl = UrlHelper.Normalize(obrotixServerUrl);
        IsInstallOptionalFeatures = isInstallOptionalFeatures ?? false;
        CurrentLanguage = language;
        InstallDirPath = installDirPath ?? Path.GetDirectoryName(exeFilePath)!;
        // In Install mode the URL can come only from the file name, /server or /encodedserver, so
        // a blank result stops here; the message box is skipped in silent mode.
        if (InstallMode == InstallMode.Install && string.IsNullOrWhiteSpace(ObrotixServerUrl))
        {
          if (!IsSilent)
          {
            MessageBox.Show(
              "Please specify a server URL for manual install", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
          }

          throw new InvalidArgumentException(
            "Parameters '/install' and '/installoptional' must be specified with '/server' or '/encodedserver'");
        }

        // installParameter holds the lowercase switch text from GetInstallModeAndOptionalFeatures,
        // so this exact match also covers "/INSTALL".
        var isSilentCloudAppInstallation = installParameter is "/install" or "/installoptional";

        // Tests the local rather than InstallDirPath, which already holds the exe-directory
        // fallback, so only an explicit /dir is restricted.
        if (installDirPath != null && !isSilentCloudAppInstallation)
        {
          throw new InvalidArgumentException(
            "Parameter '/dir' may be used only with the parameters '/install' or '/installoptional'");
        }
      }
      catch (InvalidArgumentException e)
      {
        // In silent mode, we have no window and no Main method to catch the exception => Error handling need to be done here
        if (IsSilent)
        {
          // Only InvalidArgumentException reaches this handler; any other exception leaves the
          // constructor untouched.
          Console.Error.WriteLine(e.Message);
          App.Exit(ErrorCode.InvalidArgument);
        }

        throw;
      }
    }
    
    private void ProcessCliArgs(
      ICliArguments cliArguments,
      ref InstallMode? installMode,
      ref string? installParameter,
      ref string? obrotixServerUrl,
      ref bool? isInstallOptionalFeatures,
      ref Language? language,
      ref string? installDirPath)
    {
      // Skip(1) drops the leading element, which is never parsed as a parameter; an empty
      // remainder leaves every default in place.
      var args = cliArguments.GetCommandLineArgs().Skip(1).ToList();

      if (args.Count == 3 && string.Equals(args[0], "/update", StringComparison.OrdinalIgnoreCase)
          && string.Equals(args[1], "Obrotix.Cloud", StringComparison.OrdinalIgnoreCase)
          && !args[2].StartsWith("/"))
      {
        installMode = InstallMode.Update;
        obrotixServerUrl = args[2];
      }
      else
      {
        foreach (string arg in args)
        {
          ProcessCliArg(
            arg,
            ref installMode,
            ref installParameter,
            ref obrotixServerUrl,
            ref isInstallOptionalFeatures,
            ref language,
            ref installDirPath);
        }
      }
    }

    private void ProcessFileName(
      IFileSystemHelper fileSystemHelper,
      ref string exeFilePath,
      ref string? obrotixServerUrl)
    {
      try
      {
        // Every exception is swallowed, so the file-name URL is optional, and exeFilePath stays
        // empty if the path lookup fails.
        exeFilePath = fileSystemHelper.GetExactPath(Assembly.GetEntryAssembly()?.Location);
        string url = FileNameServerUrlEncoder.Decode(Path.GetFileName(exeFilePath));
        if (!string.IsNullOrWhiteSpace(url))
        {
          obrotixServerUrl = url;
        }
      }
      catch (Exception)
      {
      }
    }

    private void ProcessCliArg(
      string arg,
      ref InstallMode? installMode,
      ref string? installParameter,
      ref string? obrotixServerUrl,
      ref bool? isInstallOptionalFeatures,
      ref Language? language,
      ref string? installDirPath)
    {
      // A non-mode argument comes back as three nulls, which the test below relies on.
      var (newInstallMode, newIsInstallOptionalFeatures, newInstallParameter) = GetInstallModeAndOptionalFeatures(arg);

      // install parameter
      if (newInstallMode != null)
      {
        // installMode and isInstallOptionalFeatures are only ever set together here, so either one
        // being non-null means a mode switch was already seen, e.g. "/install /update" throws on
        // "/update".
        if (installMode != null || isInstallOptionalFeatures != null)
        {
          throw new InvalidArgumentException(
            "Must not have more than one cli parameter of '/optional' '/install' '/installoptional' '/update' '/uninstall' '/uninstalloptional");
        }

        installMode = newInstallMode;
        isInstallOptionalFeatures = newIsInstallOptionalFeatures;
        installParameter = newInstallParameter;
        return;
      }

      // server parameter
      var serverParameterMatch = Regex.Match(arg, @"^/server=(.*)$", RegexOptions.IgnoreCase);
      // The capture is everything after "=" and may be empty; "/server=" stores "", which is
      // non-null and so still blocks a second server argument.
      if (serverParameterMatch.Success)
      {
        if (obrotixServerUrl != null)
        {
          throw new InvalidArgumentException(
            "Must not have more than one cli parameter of '/server' or '/encodedserver'");
        }

        obrotixServerUrl = serverParameterMatch.Groups[1].Value;
        return;
      }

      // server parameter (encoded version)
      var encodedServerParameterMatch = Regex.Match(arg, @"^/encodedserver=(.*)$", RegexOptions.IgnoreCase);
      // Shares the single URL slot with /server; the value goes through the same decoder that is
      // applied to the exe file name.
      if (encodedServerParameterMatch.Success)
      {
        if (obrotixServerUrl != null)
        {
          throw new InvalidArgumentException(
            "Must not have more than one cli parameter of '/server' or '/encodedserver'");
        }

        obrotixServerUrl = FileNameServerUrlEncoder.Decode(encodedServerParameterMatch.Groups[1].Value);
        return;
      }

      // lang parameter
      var langParameterMatch = Regex.Match(arg, @"^/lang=(.*)$", RegexOptions.IgnoreCase);
      // Accepts only en, de, fr and it, in any letter case; any other value, empty included,
      // throws below.
      if (langParameterMatch.Success)
      {
        if (language != null)
        {
          throw new InvalidArgumentException("Must not have more than one cli parameter of '/lang'");
        }

        var langValue = langParameterMatch.Groups[1].Value;
        if (string.Equals(langValue, "en", StringComparison.OrdinalIgnoreCase))
        {
          language = Language.En;
          return;
        }
        if (string.Equals(langValue, "de", StringComparison.OrdinalIgnoreCase))
        {
          language = Language.De;
          return;
        }
        if (string.Equals(langValue, "fr", StringComparison.OrdinalIgnoreCase))
        {
          language = Language.Fr;
          return;
        }
        if (string.Equals(langValue, "it", StringComparison.OrdinalIgnoreCase))
        {
          language = Language.It;
          return;
        }

        throw new InvalidArgumentException($"Invalid language code '{langValue}'");
      }

      var dirParameterMatch = Regex.Match(arg, @"^/dir=(.*)", RegexOptions.IgnoreCase);
      if (dirParameterMatch.Success)
      {
        if (installDirPath != null)
        {
          throw new InvalidArgumentException("Must not have more than one cli parameter of '/dir'");
        }

        // A relative value is resolved by Path.GetFullPath against the current directory, e.g.
        // "/dir=Apps" becomes "<current dir>\Apps".
        string installDirPathArg = dirParameterMatch.Groups[1].Value;
        try
        {
          if (string.IsNullOrEmpty(installDirPathArg))
          {
            // Thrown so that the catch turns an empty value and any GetFullPath failure into the
            // same message.
            throw new Exception();
          }

          installDirPath = Path.GetFullPath(installDirPathArg);
        }
        catch
        {
          throw new InvalidArgumentException("A valid path must be specified when using '/dir'");
        }
      }
      else if (!string.Equals(arg, "/silent", StringComparison.OrdinalIgnoreCase)
               && !string.Equals(arg, "/norestart", StringComparison.OrdinalIgnoreCase))
      {
        // "/silent" and "/norestart" are accepted but record nothing here; anything else,
        // including a bare value without a switch, is rejected.
        throw new InvalidArgumentException($"Invalid command line argument '{arg}'");
      }
    }

    private static (InstallMode? installMode, bool? optionalFeatures, string? parameter) GetInstallModeAndOptionalFeatures(string arg)
    {
      // "install and install all" mode
      if (string.Equals(arg, "/optional", StringComparison.OrdinalIgnoreCase))
      {
        return (InstallMode.InstallDownload, true, "/optional");
      }

      // "simple install" mode
      if (string.Equals(arg, "/install", StringComparison.OrdinalIgnoreCase))
      {
        return (InstallMode.Install, false, "/install");
      }

      // "full install" mode
      if (string.Equals(arg, "/installoptional", StringComparison.OrdinalIgnoreCase))
      {
        return (InstallMode.Install, true, "/installoptional");
      }

      // "update" mode
      if (string.Equals(arg, "/update", StringComparison.OrdinalIgnoreCase))
      {
        return (InstallMode.Update, false, "/update");
      }

      // "simple uninstall" mode
      if (string.Equals(arg, "/uninstall", StringComparison.OrdinalIgnoreCase))
      {
        return (InstallMode.Uninstall, false, "/uninstall");
      }

      // "full uninstall" mode
      if (string.Equals(arg, "/uninstalloptional", StringComparison.OrdinalIgnoreCase))
      {
        return (InstallMode.Uninstall, true, "/uninstalloptional");
      }

      // The default of this nullable tuple is three nulls, meaning "not a mode switch".
      return default;
    }

    public string ObrotixServerUrl { get; }

    public InstallMode InstallMode { get; }

    public bool IsInstallOptionalFeatures { get; }

    public Language? CurrentLanguage { get; }

    public string InstallDirPath { get; }

    public bool IsSilent { get; }

    public string GetObrotixServerAddress() => ObrotixServerUrl;

    /// <summary>
    /// Private, so the constructor's catch handles only the validation errors raised in this class.
    /// </summary>
    private class InvalidArgumentException : ArgumentException
    {
      public InvalidArgumentException(string message) : base(message)
      {
      }
    }
  }
}

/*
 * Reads the process command line once, in the constructor, into read-only properties for mode,
 * silence, language, install scope, server URL and target folder, then fills in defaults. When no
 * /server option gives a URL, one is decoded from the executable's own file name, and the URL is
 * normalized in either case. When no /dir option is given, the folder defaults to a fixed
 * subfolder of Program Files with /localmachine, or of the per-user local application data folder
 * otherwise. Invalid arguments never throw out of the constructor: they set HasError and
 * ErrorMessage instead, and the defaults are still applied afterwards.
 */
namespace Obrotix.OutlookInstaller.Components.WindowsHelpers
{
  using System;
  using System.IO;
  using System.Linq;
  using System.Text.RegularExpressions;

  using Obrotix.CommonUtils.Components.Languages.Translators;
  using Obrotix.CommonUtils.Utils;
  using Obrotix.InstallerCore.Components;
  using Obrotix.InstallerCore.Utils;

  public class ParameterProvider : IParameterProvider, IServerAddressProvider
  {
    public string ObrotixServerUrl { get; private set; }

    public bool IsUninstall { get; private set; }

    public bool IsUpdate { get; private set; }

    /// <summary>
    /// Stays null when no /lang option is given, so callers can tell "not chosen" apart from a
    /// chosen language.
    /// </summary>
    public Language? CurrentLanguage { get; private set; }

    public bool IsSilent { get; private set; }

    public bool IsLocalMachine { get; private set; }

    public string OutlookAppDirPath { get; private set; }

    /// <summary>
    /// Holds the message of the first failed check only, because parsing stops at that point.
    /// </summary>
    public string ErrorMessage { get; private set; }

    public bool HasError { get; private set; }

    public ParameterProvider()
    {
      // Parsing must run first, because the defaults below apply only when parsing left the URL or
      // folder empty, and IsLocalMachine picks the default root.
      this.ProcessCommandLineParameters();

      if (string.IsNullOrWhiteSpace(this.ObrotixServerUrl))
      {
        this.ObrotixServerUrl = GetServerUrlFromFileName();
      }

      this.ObrotixServerUrl = UrlHelper.Normalize(this.ObrotixServerUrl);

      if (string.IsNullOrWhiteSpace(this.OutlookAppDirPath))
      {
        this.OutlookAppDirPath = Environment.GetFolderPath(this.IsLocalMachine ? Environment.SpecialFolder.ProgramFiles : Environment.SpecialFolder.LocalApplicationData);
        this.OutlookAppDirPath = Path.Combine(this.OutlookAppDirPath, Definitions.OutlookAppDirName);
      }
    }

    private static string GetServerUrlFromFileName()
    {
      // Element 0 of GetCommandLineArgs is the program path, so only its file name part is
      // decoded.
      var fileName = Path.GetFileName(Environment.GetCommandLineArgs()[0]);
      return FileNameServerUrlEncoder.Decode(fileName);
    }

    private void ProcessCommandLineParameters()
    {
      try
      {
        var install = false;
        string lang = null;
        string installDir = null;
        var installDirPos = -1;
        // Skip(1) drops the program path, and each remaining argument is paired with its
        // zero-based index so that folder pieces following /dir can be recognized by position.
        var cliParams = Environment.GetCommandLineArgs().Skip(1).Select((argument, index) => (argument, index));
        foreach (var param in cliParams)
        {
          // Switches match case-insensitively, arguments matching no pattern are ignored, and
          // repeating a switch just sets the same flag again.
          if (string.Equals(param.argument, "/install", StringComparison.InvariantCultureIgnoreCase))
          {
            install = true;
          }
          else if (string.Equals(param.argument, "/update", StringComparison.InvariantCultureIgnoreCase))
          {
            this.IsUpdate = true;
          }
          else if (string.Equals(param.argument, "/uninstall", StringComparison.InvariantCultureIgnoreCase))
          {
            this.IsUninstall = true;
          }
          else if (string.Equals(param.argument, "/silent", StringComparison.InvariantCultureIgnoreCase))
          {
            this.IsSilent = true;
          }
          else if (string.Equals(param.argument, "/localmachine", StringComparison.OrdinalIgnoreCase))
          {
            this.IsLocalMachine = true;
          }
          else
          {
            // Everything after the equals sign is the code, and only en, de, fr and it set
            // CurrentLanguage; any other code is left for the check after the loop.
            var langMatch = Regex.Match(param.argument, "^/lang=(.*)$", RegexOptions.IgnoreCase);
            if (langMatch.Success)
            {
              lang = langMatch.Groups[1].Value;
              if (string.Equals(lang, "en", StringComparison.InvariantCultureIgnoreCase))
              {
                this.CurrentLanguage = Language.En;
              }
              else if (string.Equals(lang, "de", StringComparison.InvariantCultureIgnoreCase))
              {
                this.CurrentLanguage = Language.De;
              }
              else if (string.Equals(lang, "fr", StringComparison.InvariantCultureIgnoreCase))
              {
                this.CurrentLanguage = Language.Fr;
              }
              else if (string.Equals(lang, "it", StringComparison.InvariantCultureIgnoreCase))
              {
                this.CurrentLanguage = Language.It;
              }
            }
            else
            {
              var serverMatch = Regex.Match(param.argument, "^/server=(.*)$", RegexOptions.IgnoreCase);
              if (serverMatch.Success)
              {
                this.ObrotixServerUrl = serverMatch.Groups[1].Value;
              }
              else
              {
                var installDirMatch = Regex.Match(param.argument, "^/dir=(.*)$", RegexOptions.IgnoreCase);
                if (installDirMatch.Success)
                {
                  // The index is recorded so that unquoted pieces directly after this argument can
                  // be joined onto the path.
                  installDir = installDirMatch.Groups[1].Value;
                  installDirPos = param.index;
                }
                else
                {
                  // Example: "/dir=C:\My" at index 0 and "Apps" at index 1 give "C:\My Apps" and
                  // move installDirPos to 1, so a further piece at index 2 would be appended as
                  // well.
                  if (installDirPos >= 0 && !param.argument.StartsWith("/") && param.index == installDirPos + 1)
                  {
                    installDirPos = param.index;
                    installDir += " " + param.argument;
                  }
                }
              }
            }
          }
        }

        // Combining /install with /update is accepted; only pairing either of them with /uninstall
        // is rejected.
        if ((install || this.IsUpdate) && this.IsUninstall)
        {
          throw new ArgumentException("must not have more than one cli parameter of '/update' '/install' '/uninstall'");
        }

        // A non-empty code that set no language means it matched none of the known codes.
        if (!string.IsNullOrWhiteSpace(lang))
        {
          if (!this.CurrentLanguage.HasValue)
          {
            throw new ArgumentException("invalid language code '" + lang + "'");
          }
        }

        // The folder is created here during parsing, so a path that can't be created is reported
        // as an argument error, with the original exception kept as the inner exception.
        if (!string.IsNullOrWhiteSpace(installDir))
        {
          if (!Directory.Exists(installDir))
          {
            try
            {
              Directory.CreateDirectory(installDir);
            }
            catch (Exception ex)
            {
              throw new ArgumentException("Could not create directory '" + installDir + "' ", ex);
            }
          }

          this.OutlookAppDirPath = installDir;
        }
      }
      catch (ArgumentException ex)
      {
        this.HasError = true;
        this.ErrorMessage = ex.Message;
      }
    }

    /// <summary>
    /// Returns the URL exactly as normalized in the constructor.
    /// </summary>
    public string GetObrotixServerAddress()
    {
      return this.ObrotixServerUrl;
    }
  }
}

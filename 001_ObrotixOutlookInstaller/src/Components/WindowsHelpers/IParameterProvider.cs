/*
 * Read-only view of the parsed command-line options the installer needs: mode flags, language,
 * install scope and folder, plus any parsing error.
 */
namespace Obrotix.OutlookInstaller.Components.WindowsHelpers
{
  using Obrotix.CommonUtils.Components.Languages.Translators;

  public interface IParameterProvider
  {
    bool IsUninstall { get; }

    bool IsUpdate { get; }

    Language? CurrentLanguage { get; }

    bool IsLocalMachine { get; }

    string OutlookAppDirPath { get; }

    bool HasError { get; }

    string ErrorMessage { get; }
  }
}

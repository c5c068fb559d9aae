/*
 * Declares the interactive installer's contract: its current InstallerState and error text, an
 * event raised when they change, and async operations to start, advance and cancel it. The file
 * also defines the state values, the keys for the texts the installer shows in each language, and
 * the procedures that install, uninstall and delete the installer itself.
 */
namespace Obrotix.OutlookInstaller.Components
{
  using System;

  using System.Threading.Tasks;

  public interface IInstaller
  {
    event EventHandler<EventArgs> InstallerStateChanged;

    InstallerState InstallerState { get; }

    string? CurrentErrorText { get; }

    Task ConductNextStep();

    Task ConductCancel();

    Task InitAndStart();
  }

  public enum InstallerState
  {
    /// <summary>
    /// As the first member it has value zero, so it is what an unassigned InstallerState holds.
    /// </summary>
    Invalid,
    MustUpdateDotNetVersion,
    UpdateAvailable,
    InstallPleaseCloseOutlook,
    InstallAskForAdmin,
    Installing,
    ErrorRetryInstall,
    InstallSuccess,
    UninstallPleaseCloseOutlook,
    Uninstalling,
    ErrorRetryUninstall,
    UninstallSuccess
  }

  public enum OutlookInstallerTranslatable
  {
    OutlookAppNeedsDotNet48NeedsAdmin,
    InstallButtonText,
    CancelButtonText,
    CloseButtonText,
    InstallTitleText,
    AdminRightsNeeded,
    UpdateAvailableStartsWhenOutlookClosed,
    OutlookRunningCloseOrRestart,
    StartInstallCloseOutlook,
    InstallationRunningPleaseWait,
    InstallErrorOccurredTryAgainOrContactAdmin,
    InstallSuccessText,
    UninstallButtonText,
    UninstallTitleText,
    UpdateTitleText,
    StartUninstallCloseOutlook,
    UninstallationRunningPleaseWait,
    UninstallErrorOccurredTryAgainOrContactAdmin,
    UninstallSuccessText
  }

  public interface IInstallationProcedures
  {
    Task Install();

    Task Uninstall();

    void SelfDeleteAndExit();
  }
}

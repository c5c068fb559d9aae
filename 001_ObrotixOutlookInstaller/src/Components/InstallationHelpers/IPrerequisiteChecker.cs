/*
 * Contract for checking whether the mail client runs in this user's session.
 */
namespace Obrotix.OutlookInstaller.Components.InstallationHelpers
{
  public interface IPrerequisiteChecker
  {
    bool CheckIsOutlookRunningForCurrentUser();
  }
}

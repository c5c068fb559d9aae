/*
 * Reports whether a process named OUTLOOK runs in the installer's own Windows session, so
 * processes belonging to other sessions on the machine are ignored.
 */
namespace Obrotix.OutlookInstaller.Components.InstallationHelpers
{
  using System.Diagnostics;
  using System.Linq;

  public class PrerequisiteChecker : IPrerequisiteChecker
  {
    public bool CheckIsOutlookRunningForCurrentUser()
    {
      var currentSessionID = Process.GetCurrentProcess().SessionId;
      return Process.GetProcessesByName("OUTLOOK").Any(p => p.SessionId == currentSessionID);
    }
  }
}

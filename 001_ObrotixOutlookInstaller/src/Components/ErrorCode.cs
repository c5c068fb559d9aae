/*
 * Result codes the installer tells apart; zero means success and 99 stands for unhandled failures.
 */
namespace Obrotix.OutlookInstaller.Components
{
  public enum ErrorCode
  {
    Success = 0,
    AlreadyRunning = 1,
    InvalidArgument = 2,
    Net48Required = 3,
    InsufficientRights = 4,
    OutlookStillRunning = 5,
    Unhandled = 99
  }
}

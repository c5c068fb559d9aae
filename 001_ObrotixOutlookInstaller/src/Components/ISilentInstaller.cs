/*
 * Synchronous install and uninstall entry points with no return value or state.
 */
namespace Obrotix.OutlookInstaller.Components
{
  public interface ISilentInstaller
  {
    void Install();
    void UnInstall();
  }
}

/*
 * Checks for administrator rights and restarts elevated, optionally with arguments.
 */
namespace Obrotix.InstallerCore.Components
{
    public interface IWindowsAdminHelper
    {
        bool CheckHasAdministratorRights();

        void RestartAsAdministrator(string[] args = null);
    }
}

/*
 * Work steps used by Installer and SilentInstaller; Install and Update return true when Windows
 * must restart, which callers answer with a reboot.
 */
using System.Threading.Tasks;

namespace Obrotix.CloudInstaller.Components
{
    public interface IInstallationProcedures
    {
        Task<bool> Install(bool isInstallOptionalFeatures);
        
        Task Uninstall(bool isInstallOptionalFeatures);

        void StartCloudApp();

        void ShutdownAndSelfDelete();

        Task<bool> Update();
    }
}

/*
 * Contracts for the .NET Framework check and setup, and for the folder the setup is downloaded
 * into.
 */
using System.Threading.Tasks;

namespace Obrotix.InstallerCore.Components
{
    public interface IDotNetInstaller
    {
        bool CheckIsFramework48Installed();

        Task StartFramework48InstallationAndShutdown();
    }

    public interface IInstallDirectoryProvider
    {
        string InstallDirectory { get; }
    }
}

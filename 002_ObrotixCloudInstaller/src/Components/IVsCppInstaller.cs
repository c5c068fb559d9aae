/*
 * Checks for the Visual C++ runtime and installs it when missing.
 */
using System.Threading.Tasks;

namespace Obrotix.CloudInstaller.Components
{
    public interface IVsCppInstaller
    {
        bool CheckIsInstalled();

        Task<bool> EnsureInstalled();
    }
}

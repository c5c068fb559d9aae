/*
 * Entry point for an installation run without user interface.
 */
namespace Obrotix.CloudInstaller.Components
{
    public interface ISilentInstaller
    {
        void Run();
    }
}

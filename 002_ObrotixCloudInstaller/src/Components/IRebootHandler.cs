/*
 * Restarts Windows, either after asking the user or immediately.
 */
namespace Obrotix.CloudInstaller.Components
{
    public interface IRebootHandler
    {
        void RequestAndExecuteReboot();

        void ExecuteReboot();
    }
}

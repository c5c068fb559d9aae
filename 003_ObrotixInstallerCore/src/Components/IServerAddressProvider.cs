/*
 * Gives the server base address that LoginScreenInfoService builds its request URL on.
 */
namespace Obrotix.InstallerCore.Components
{
    public interface IServerAddressProvider
    {
        string GetObrotixServerAddress();
    }
}

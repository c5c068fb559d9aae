namespace Obrotix.CloudInstaller.Components
{
    public enum InstallMode
    {
        /// <summary>
        /// Same as Install, but the CloudApp is downloaded from the server.
        /// </summary>
        InstallDownload,
        Install,
        Update,
        Uninstall
    }
}

/*
 * States of the interactive installer, grouped into prerequisites, install, uninstall and update;
 * Installer moves between them through SetState.
 */
namespace Obrotix.CloudInstaller.Components
{
    public enum InstallerState
    {
        /// <summary>
        /// Default value of the state property until SenseInitialState assigns a real state.
        /// </summary>
        Invalid,
        MustUpdateDotNetVersion,
        AskForAdminPrerequisites,

        AutoStartInstall,
        BeforeInstall,
        Installing,
        ErrorRetryInstall,
        InstallSuccess,

        AutoStartUninstall,
        AskForAdminUninstall,
        PleaseCloseCloudAppUninstall,
        Uninstalling,
        ErrorRetryUninstall,
        UninstallSuccess,

        AutoStartUpdate,
        Updating,
        ErrorRetryUpdate
    }
}

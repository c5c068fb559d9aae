/*
 * Drives the interactive installer as a state machine. InitAndStart picks the first state from the
 * environment and the parameters, and ConductNextStep performs the action tied to the current
 * state, usually moving on to another state. Every change goes through SetState, which stores the
 * state and optional error text and raises InstallerStateChanged. The real work is delegated to
 * InstallationProcedures, and its exceptions become retryable error states instead of propagating.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Obrotix.InstallerCore.Components;
using Obrotix.InstallerCore.Utils;
using Obrotix.OutlookInstaller.Components.InstallationHelpers;
using Obrotix.OutlookInstaller.Components.WindowsHelpers;

namespace Obrotix.OutlookInstaller.Components
{
    public class Installer : IInstaller
    {
        private static readonly log4net.ILog Log = LogProvider.GetLog(typeof(Installer));

        public Installer(IParameterProvider parameterProvider, IInstallationProcedures installationProcedures,
            IWindowsAdminHelper windowsAdminHelper, IPrerequisiteChecker prerequisiteChecker,
            IDotNetInstaller dotNetInstaller)
        {
            ParameterProvider = parameterProvider;
            InstallationProcedures = installationProcedures;
            WindowsAdminHelper = windowsAdminHelper;
            PrerequisiteChecker = prerequisiteChecker;
            DotNetInstaller = dotNetInstaller;
        }


        public event EventHandler<EventArgs> InstallerStateChanged;
        public IParameterProvider ParameterProvider { get; }
        public IInstallationProcedures InstallationProcedures { get; }
        public IWindowsAdminHelper WindowsAdminHelper { get; }
        public IPrerequisiteChecker PrerequisiteChecker { get; }
        public IDotNetInstaller DotNetInstaller { get; }
        

        public InstallerState InstallerState { get; private set; }
        public string CurrentErrorText { get; private set; }

        /// <summary>
        /// Checks run in priority order: a missing .NET Framework 4.8 wins over everything, then a
        /// local-machine install without admin rights, then update and uninstall mode, and only
        /// then a running Outlook. An update therefore stops at UpdateAvailable without checking
        /// Outlook, and ConductNextStep installs it later.
        /// </summary>
        public async Task InitAndStart()
        {
            if (!DotNetInstaller.CheckIsFramework48Installed())
            {
                SetState(InstallerState.MustUpdateDotNetVersion);
            }
            else if (ParameterProvider.IsLocalMachine && !WindowsAdminHelper.CheckHasAdministratorRights())
            {
                SetState(InstallerState.InstallAskForAdmin);
            }
            else if (ParameterProvider.IsUpdate)
            {
                SetState(InstallerState.UpdateAvailable);
            }
            else if (ParameterProvider.IsUninstall)
            {
                // Uninstall also waits for Outlook to close; otherwise it starts at once, with no
                // further step from the user.
                if (PrerequisiteChecker.CheckIsOutlookRunningForCurrentUser())
                {
                    SetState(InstallerState.UninstallPleaseCloseOutlook);
                }
                else
                {
                    await ConductUninstall();
                }
            }
            else if (PrerequisiteChecker.CheckIsOutlookRunningForCurrentUser())
            {
                SetState(InstallerState.InstallPleaseCloseOutlook);
            }
            else
            {
                await ConductInstall();
            }
        }


        /// <summary>
        /// A state with no action here, such as Installing or Uninstalling, throws
        /// NotImplementedException, so this must not be called while work is running.
        /// </summary>
        public async Task ConductNextStep()
        {
            Log.Debug("begin");

            if (InstallerState == InstallerState.MustUpdateDotNetVersion)
            {
                await DotNetInstaller.StartFramework48InstallationAndShutdown();
            }
            else if (InstallerState == InstallerState.InstallSuccess)
            {
                Application.Current.Shutdown();
            }
            else if (InstallerState == InstallerState.InstallAskForAdmin)
            {
                WindowsAdminHelper.RestartAsAdministrator(null);
            }
            else if (InstallerState == InstallerState.InstallPleaseCloseOutlook
                     || InstallerState == InstallerState.UpdateAvailable
                     || InstallerState == InstallerState.ErrorRetryInstall)
            {
                // Retrying after Outlook was closed, after an update prompt or after a failure
                // always runs the same full install.
                await ConductInstall();
            }
            else if (InstallerState == InstallerState.UninstallSuccess)
            {
                // Uninstall leaves the installer and the rest of the install directory on disk;
                // this final step removes them and ends the process.
                InstallationProcedures.SelfDeleteAndExit();
            }
            else if (InstallerState == InstallerState.UninstallPleaseCloseOutlook
                     || InstallerState == InstallerState.ErrorRetryUninstall)
            {
                await ConductUninstall();
            }
            else
            {
                throw new NotImplementedException();
            }

            Log.Debug("end");
        }


        public Task ConductCancel()
        {
            // Cancel closes the WPF application at once, whatever the state; the returned task is
            // already completed.
            Application.Current.Shutdown();
            return Task.FromResult(true);
        }

        /// <summary>
        /// Setting the state the installer already has changes nothing: no event is raised and
        /// CurrentErrorText keeps its old value. Any other state replaces the error text, and a
        /// call without errorText clears it to null.
        /// </summary>
        private void SetState(InstallerState installerState, string errorText = null)
        {
            if (InstallerState == installerState)
            {
                return;
            }

            InstallerState = installerState;
            CurrentErrorText = errorText;
            InstallerStateChanged?.Invoke(this, EventArgs.Empty);
        }

        private async Task ConductUninstall()
        {
            Log.Debug("begin");
            try
            {
                SetState(InstallerState.Uninstalling);

                await InstallationProcedures.Uninstall();

                SetState(InstallerState.UninstallSuccess);
            }
            catch (Exception e)
            {
                // e.ToString() keeps the exception type and stack trace as well as the message in
                // CurrentErrorText.
                SetState(InstallerState.ErrorRetryUninstall, e.ToString());
            }

            Log.Debug("end");
        }

        private async Task ConductInstall()
        {
            try
            {
                // Installing is set before the work starts so listeners see progress; a second
                // state change follows on success or on failure.
                SetState(InstallerState.Installing);

                await InstallationProcedures.Install();

                SetState(InstallerState.InstallSuccess);
            }
            catch (Exception e)
            {
                SetState(InstallerState.ErrorRetryInstall, e.ToString());
            }
        }
    }
}

/*
 * Drives the interactive installer as a state machine. The constructor senses the starting
 * InstallerState from the command-line mode, the .NET 4.8 and C++ runtime checks and administrator
 * rights; callers then invoke TriggerAutoStart for the automatic states and ConductNextStep for
 * each further step. A step runs install, uninstall or update through IInstallationProcedures,
 * restarts the process elevated when prerequisites or optional features need admin rights, or
 * shuts the WPF application down. Every state change goes through SetState, which stores an
 * optional error text and raises InstallerStateChanged.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Obrotix.CommonUtils.Utils;
using Obrotix.InstallerCore.Components;
using Obrotix.InstallerCore.Utils;
using log4net;

namespace Obrotix.CloudInstaller.Components
{
    public class Installer : IInstaller
    {
        private static readonly ILog Log = LogProvider.GetLog(typeof(Installer));

        /// <summary>
        /// SenseInitialState runs last because it reads the dependencies assigned above; an unknown
        /// InstallMode makes the constructor throw ArgumentException.
        /// </summary>
        public Installer(ICliParameterProvider cliParameterProvider, IInstallationProcedures installationProcedures, IWindowsAdminHelper windowsAdminHelper, IDotNetInstaller dotNetInstaller, IVsCppInstaller vsCppInstaller, IRebootHandler rebootHandler)
        {
            CliParameterProvider = cliParameterProvider;
            InstallationProcedures = installationProcedures;
            WindowsAdminHelper = windowsAdminHelper;
            DotNetInstaller = dotNetInstaller;
            VsCppInstaller = vsCppInstaller;
            RebootHandler = rebootHandler;
            SenseInitialState();
        }

        /// <summary>
        /// Raised only when the state actually changes, with empty event args; handlers read
        /// InstallerState and CurrentErrorText.
        /// </summary>
        public event EventHandler<EventArgs> InstallerStateChanged;

        public ICliParameterProvider CliParameterProvider { get; }

        public IInstallationProcedures InstallationProcedures { get; }

        public IWindowsAdminHelper WindowsAdminHelper { get; }

        public IDotNetInstaller DotNetInstaller { get; }

        /// <summary>
        /// Starts from the command-line value and can be changed through
        /// SetIsInstallOptionalFeatures; each install or uninstall passes the value current at that
        /// moment.
        /// </summary>
        public bool IsInstallOptionalFeatures { get; private set; }

        public InstallerState InstallerState { get; private set; }

        /// <summary>
        /// Null unless the last state change passed an error text; a failed uninstall passes none.
        /// </summary>
        public string CurrentErrorText { get; private set; }

        private IVsCppInstaller VsCppInstaller { get; }

        private IRebootHandler RebootHandler { get; }

        /// <summary>
        /// Only processes in the caller's Windows session count, so an instance run by another
        /// logged-on user does not block the uninstall. Process names carry no extension, hence
        /// ".exe" is removed from the file name before the lookup.
        /// </summary>
        public static bool IsObrotixCloudAppRunning()
        {
            var currentSessionId = Process.GetCurrentProcess().SessionId;
            var instances = Process.GetProcessesByName(Definitions.CloudAppFileName.Replace(".exe", ""));
            return instances.Any(p => p.SessionId == currentSessionId);
        }

        public void SetIsInstallOptionalFeatures(bool isInstallOptionalFeatures)
        {
            IsInstallOptionalFeatures = isInstallOptionalFeatures;
        }

        /// <summary>
        /// The state checks below are separate ifs, not else branches: once a block changes the
        /// state, later blocks react to it within the same call. For example BeforeInstall
        /// installs, turns into InstallSuccess, and the InstallSuccess block then starts the Cloud
        /// App and shuts down, all in one call.
        /// </summary>
        public async Task ConductNextStep()
        {
            // The checks below still run if this call returns.
            if (InstallerState == InstallerState.MustUpdateDotNetVersion)
            {
                await DotNetInstaller.StartFramework48InstallationAndShutdown();
            }

            // Elevation is needed when the C++ runtime is absent and the process lacks admin
            // rights; only install and update modes act on it.
            bool mustRestartWithAdmin = VsCppInstaller.CheckIsInstalled() == false && !WindowsAdminHelper.CheckHasAdministratorRights();
            bool isInstallMode = CliParameterProvider.InstallMode is InstallMode.Install or InstallMode.InstallDownload or InstallMode.Update;
            if (isInstallMode && mustRestartWithAdmin)
            {
                WindowsAdminHelper.RestartAsAdministrator();
            }

            // Optional features need admin rights, so the process restarts elevated with a
            // rewritten first argument. Leading mode switches are dropped, matched
            // case-insensitively, then one switch is put in front. Example: arguments "app.exe
            // /install /x" in Install mode become "/installoptional /x"; in InstallDownload mode
            // the new first argument is "/optional". Only leading switches are removed, later ones
            // stay.
            if (InstallerState == InstallerState.BeforeInstall && IsInstallOptionalFeatures && !WindowsAdminHelper.CheckHasAdministratorRights())
            {
                var commandLineArgs = Environment.GetCommandLineArgs().Skip(1)
                    .SkipWhile(a =>
                        string.Equals(a, "/optional", StringComparison.OrdinalIgnoreCase)
                        || string.Equals(a, "/install", StringComparison.OrdinalIgnoreCase)
                        || string.Equals(a, "/installoptional", StringComparison.OrdinalIgnoreCase));
                var newFirstArg = CliParameterProvider.InstallMode == InstallMode.Install
                    ? "/installoptional"
                    : "/optional";
                commandLineArgs = new[] { newFirstArg }.Concat(commandLineArgs);
                WindowsAdminHelper.RestartAsAdministrator(commandLineArgs.ToArray());
            }

            // ErrorRetryInstall lets the same step retry a failed install.
            if (InstallerState is InstallerState.BeforeInstall or InstallerState.ErrorRetryInstall)
            {
                await ConductInstall();
            }

            if (InstallerState == InstallerState.InstallSuccess)
            {
                InstallationProcedures.StartCloudApp();
                Application.Current.Shutdown();
            }

            // The user was asked to close running apps; proceeding either diverts to elevation
            // when optional features are selected without admin rights, or uninstalls at once.
            if (InstallerState == InstallerState.PleaseCloseCloudAppUninstall)
            {
                if (IsInstallOptionalFeatures && !WindowsAdminHelper.CheckHasAdministratorRights())
                {
                    SetState(InstallerState.AskForAdminUninstall);
                }
                else
                {
                    await ConductUninstall();
                }
            }

            // Appends /uninstalloptional to the current arguments unless present; when it is
            // already there, null is passed instead of a list. The return keeps the later blocks
            // from running in this call.
            if (InstallerState == InstallerState.AskForAdminUninstall)
            {
                string[] commandLineArgs = null;
                if (!Environment.GetCommandLineArgs().Any(x => string.Equals(x, "/uninstalloptional", StringComparison.OrdinalIgnoreCase)))
                {
                    commandLineArgs = Environment.GetCommandLineArgs().Skip(1).Concat(new[] { "/uninstalloptional" }).ToArray();
                }

                WindowsAdminHelper.RestartAsAdministrator(commandLineArgs);
                return;
            }

            // After a successful retry the UninstallSuccess block below runs in the same call.
            if (InstallerState == InstallerState.ErrorRetryUninstall)
            {
                await ConductUninstall();
            }

            if (InstallerState == InstallerState.UninstallSuccess)
            {
                InstallationProcedures.ShutdownAndSelfDelete();
            }

            // Same sequence as the AutoStartUpdate branch of TriggerAutoStart: a reboot request
            // replaces starting the app, and the application exits with code 0 in both cases. A
            // failure moves from Updating back to ErrorRetryUpdate with the full exception text.
            if (InstallerState == InstallerState.ErrorRetryUpdate)
            {
                try
                {
                    SetState(InstallerState.Updating);
                    var isRebootRequired = await InstallationProcedures.Update();
                    if (isRebootRequired)
                    {
                        RequestReboot();
                    }
                    else
                    {
                        InstallationProcedures.StartCloudApp();
                    }

                    Application.Current.Shutdown(0);
                }
                catch (Exception ex)
                {
                    Log.Error("auto update failed", ex);
                    SetState(InstallerState.ErrorRetryUpdate, ex.ToString());
                }
            }
        }

        /// <summary>
        /// Shuts down without undoing anything; returns a completed task so callers can await it
        /// like the other steps.
        /// </summary>
        public Task ConductCancel()
        {
            Application.Current.Shutdown();
            return Task.FromResult(true);
        }

        /// <summary>
        /// Acts only in the three AutoStart states chosen by SenseInitialState and does nothing
        /// otherwise. After an automatic install the state is InstallSuccess, so starting the Cloud
        /// App is left to ConductNextStep.
        /// </summary>
        public async Task TriggerAutoStart()
        {
            if (InstallerState == InstallerState.AutoStartInstall)
            {
                await ConductInstall();
            }
            else if (InstallerState == InstallerState.AutoStartUpdate)
            {
                try
                {
                    SetState(InstallerState.Updating);
                    var isRebootRequired = await InstallationProcedures.Update();
                    if (isRebootRequired)
                    {
                        RequestReboot();
                    }
                    else
                    {
                        InstallationProcedures.StartCloudApp();
                    }

                    Application.Current.Shutdown(0);
                }
                catch (Exception ex)
                {
                    Log.Error("auto update failed", ex);
                    SetState(InstallerState.ErrorRetryUpdate, ex.ToString());
                }
            }
            else if (InstallerState == InstallerState.AutoStartUninstall)
            {
                await ConductUninstall();
            }
        }

        /// <summary>
        /// When a reboot is required the user is asked and the application shuts down without
        /// entering InstallSuccess. An InstallerException is replaced by its inner exception for
        /// logging and the error text; that inner exception can be null, hence the ?. and a
        /// possibly null text.
        /// </summary>
        private async Task ConductInstall()
        {
            try
            {
                SetState(InstallerState.Installing);
                var isRebootRequired = await InstallationProcedures.Install(IsInstallOptionalFeatures);

                if (isRebootRequired)
                {
                    RequestReboot();
                    Application.Current.Shutdown();
                    return;
                }

                SetState(InstallerState.InstallSuccess);
            }
            catch (Exception ex)
            {
                if (ex is InstallerException installerException)
                {
                    ex = installerException.InnerException;
                }

                Log.Error("could not install cloud app", ex);
                SetState(InstallerState.ErrorRetryInstall, ex?.ToString());
            }
        }

        /// <summary>
        /// Any exception leads to ErrorRetryUninstall without error text.
        /// </summary>
        private async Task ConductUninstall()
        {
            try
            {
                SetState(InstallerState.Uninstalling);
                await InstallationProcedures.Uninstall(IsInstallOptionalFeatures);
                SetState(InstallerState.UninstallSuccess);
            }
            catch (Exception ex)
            {
                Log.Error("could not uninstall cloud app", ex);
                SetState(InstallerState.ErrorRetryUninstall);
            }
        }

        /// <summary>
        /// The .NET 4.8 check comes first and overrides every mode. In install modes a missing C++
        /// runtime without admin rights asks for elevation, optional features with admin rights
        /// start automatically, as after an elevated restart, and otherwise the installer waits in
        /// BeforeInstall. Uninstall checks a running app first, then optional features without
        /// admin rights, else starts automatically. Update starts automatically unless the runtime
        /// needs elevation.
        /// </summary>
        private void SenseInitialState()
        {
            IsInstallOptionalFeatures = CliParameterProvider.IsInstallOptionalFeatures;

            if (!DotNetInstaller.CheckIsFramework48Installed())
            {
                SetState(InstallerState.MustUpdateDotNetVersion);
            }
            else
            {
                if (CliParameterProvider.InstallMode is InstallMode.Install or InstallMode.InstallDownload)
                {
                    if (!VsCppInstaller.CheckIsInstalled() && !WindowsAdminHelper.CheckHasAdministratorRights())
                    {
                        SetState(InstallerState.AskForAdminPrerequisites);
                    }
                    else if (IsInstallOptionalFeatures && WindowsAdminHelper.CheckHasAdministratorRights())
                    {
                        SetState(InstallerState.AutoStartInstall);
                    }
                    else
                    {
                        SetState(InstallerState.BeforeInstall);
                    }
                }
                else if (CliParameterProvider.InstallMode == InstallMode.Uninstall)
                {
                    if (IsObrotixCloudAppRunning())
                    {
                        SetState(InstallerState.PleaseCloseCloudAppUninstall);
                        return;
                    }

                    if (IsInstallOptionalFeatures && !WindowsAdminHelper.CheckHasAdministratorRights())
                    {
                        SetState(InstallerState.AskForAdminUninstall);
                        return;
                    }

                    SetState(InstallerState.AutoStartUninstall);
                }
                else if (CliParameterProvider.InstallMode == InstallMode.Update)
                {
                    if (!VsCppInstaller.CheckIsInstalled() && !WindowsAdminHelper.CheckHasAdministratorRights())
                    {
                        SetState(InstallerState.AskForAdminPrerequisites);
                    }
                    else
                    {
                        SetState(InstallerState.AutoStartUpdate);
                    }
                }
                else
                {
                    throw new ArgumentException("invalid install mode");
                }
            }
        }

        private void RequestReboot()
        {
            RebootHandler.RequestAndExecuteReboot();
        }

        /// <summary>
        /// Setting the current state again is ignored completely, so neither the error text nor the
        /// event changes. Otherwise the error text is always replaced, with null when none is
        /// passed.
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
    }
}

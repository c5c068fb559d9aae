/*
 * Runs install or uninstall without UI, reports to the console and ends the process through
 * App.Exit with an ErrorCode. Each entry point first checks prerequisites: .NET 4.8 and admin
 * rights for install, admin rights only for uninstall, and then whether Outlook is running. A
 * failed check writes a message to standard error; otherwise the method calls the shared
 * InstallationProcedures. The log gets the full exception, while the console gets only its
 * message.
 */
using System;
using Obrotix.InstallerCore.Components;
using Obrotix.InstallerCore.Utils;
using Obrotix.OutlookInstaller.Components.InstallationHelpers;
using Obrotix.OutlookInstaller.Components.WindowsHelpers;
using static System.Console;

namespace Obrotix.OutlookInstaller.Components
{
    public class SilentInstaller : ISilentInstaller
    {
        private static readonly log4net.ILog Log = LogProvider.GetLog(typeof(SilentInstaller));

        public IParameterProvider ParameterProvider { get; }
        public IInstallationProcedures InstallationProcedures { get; }
        public IWindowsAdminHelper WindowsAdminHelper { get; }
        public IPrerequisiteChecker PrerequisiteChecker { get; }
        public IDotNetInstaller DotNetInstaller { get; }

        public SilentInstaller(IParameterProvider parameterProvider, IInstallationProcedures installationProcedures,
            IWindowsAdminHelper windowsAdminHelper, IPrerequisiteChecker prerequisiteChecker,
            IDotNetInstaller dotNetInstaller)
        {
            ParameterProvider = parameterProvider;
            InstallationProcedures = installationProcedures;
            WindowsAdminHelper = windowsAdminHelper;
            PrerequisiteChecker = prerequisiteChecker;
            DotNetInstaller = dotNetInstaller;
        }

        /// <summary>
        /// async void, so the caller cannot await it; the result reaches the outside only through
        /// the exit code given to App.Exit.
        /// </summary>
        public async void Install()
        {
            // Each failed check has its own exit code: Net48Required, InsufficientRights or
            // OutlookStillRunning.
            if (!DotNetInstaller.CheckIsFramework48Installed())
            {
                await Error.WriteLineAsync(".NET Framework 4.8 is required to run the installer");
                App.Exit(ErrorCode.Net48Required);
            }
            else if (ParameterProvider.IsLocalMachine && !WindowsAdminHelper.CheckHasAdministratorRights())
            {
                await Error.WriteLineAsync(
                    "For local machine installation the Obrotix.OutlookInstaller needs to be run as administrator.");
                App.Exit(ErrorCode.InsufficientRights);
            }

            if (PrerequisiteChecker.CheckIsOutlookRunningForCurrentUser())
            {
                await Error.WriteLineAsync(
                    "Outlook is still running. The installation can only be started once all Outlook windows have been closed. Please close Outlook and restart the Obrotix Outlook App installation.");
                App.Exit(ErrorCode.OutlookStillRunning);
            }

            // Only the installation itself is inside the try, so an exception from the checks
            // above does not become ErrorCode.Unhandled.
            try
            {
                await InstallationProcedures.Install();
                Log.Info("Outlook App installed successfully");
                System.Console.WriteLine("Outlook App installed successfully");
                App.Exit(ErrorCode.Success);
            }
            catch (Exception e)
            {
                Log.Error("Outlook App could not be installed", e);
                // Standard error gets just the exception message and standard output a fixed
                // failure line; the stack trace goes only to the log.
                await Error.WriteLineAsync(e.Message);
                System.Console.WriteLine("Outlook App could not be installed");
                App.Exit(ErrorCode.Unhandled);
            }
        }

        /// <summary>
        /// Unlike Install, this does not check for .NET 4.8, and its checks sit inside the try, so
        /// an exception from them exits with ErrorCode.Unhandled.
        /// </summary>
        public async void UnInstall()
        {
            try
            {
                if (ParameterProvider.IsLocalMachine && !WindowsAdminHelper.CheckHasAdministratorRights())
                {
                    await Error.WriteLineAsync(
                        "For local machine uninstallation the Obrotix.OutlookInstaller needs to be run as administrator.");
                    App.Exit(ErrorCode.InsufficientRights);
                }

                if (PrerequisiteChecker.CheckIsOutlookRunningForCurrentUser())
                {
                    await Error.WriteLineAsync(
                        "Outlook is still running. The uninstallation can only be started once all Outlook windows have been closed. Please close Outlook and restart the Obrotix Outlook App installation.");
                    App.Exit(ErrorCode.OutlookStillRunning);
                }

                // With the InstallationProcedures class in this document, Uninstall only logs
                // failures of its single steps, so reaching the success line does not mean every
                // step succeeded.
                await InstallationProcedures.Uninstall();
                Log.Info("Outlook App uninstalled successfully");
                System.Console.WriteLine("Outlook App uninstalled successfully");
                App.Exit(ErrorCode.Success);
            }
            catch (Exception e)
            {
                Log.Error("Outlook App could not be uninstalled", e);
                await Error.WriteLineAsync(e.Message);
                System.Console.WriteLine("Outlook App could not be uninstalled");
                App.Exit(ErrorCode.Unhandled);
            }
        }
    }
}

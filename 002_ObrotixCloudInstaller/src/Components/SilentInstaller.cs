/*
 * Runs an installation without user interface, writing problems to standard error and ending the
 * process with an ErrorCode as exit code. Prerequisites are checked first, then
 * IInstallationProcedures.Install runs, and a required reboot is executed without asking.
 */
using System;
using log4net;
using Obrotix.InstallerCore.Components;
using Obrotix.InstallerCore.Utils;

namespace Obrotix.CloudInstaller.Components
{
    public class SilentInstaller : ISilentInstaller
    {
        private static readonly ILog Log = LogProvider.GetLog(typeof(SilentInstaller));

        public SilentInstaller(ICliParameterProvider cliParameterProvider, IInstallationProcedures installationProcedures, IWindowsAdminHelper windowsAdminHelper, IDotNetInstaller dotNetInstaller, IVsCppInstaller vsCppInstaller, IRebootHandler rebootHandler)
        {
            CliParameterProvider = cliParameterProvider;
            InstallationProcedures = installationProcedures;
            WindowsAdminHelper = windowsAdminHelper;
            DotNetInstaller = dotNetInstaller;
            VsCppInstaller = vsCppInstaller;
            RebootHandler = rebootHandler;
        }

        private ICliParameterProvider CliParameterProvider { get; }

        private IInstallationProcedures InstallationProcedures { get; }

        private IWindowsAdminHelper WindowsAdminHelper { get; }

        private IDotNetInstaller DotNetInstaller { get; }

        private IVsCppInstaller VsCppInstaller { get; }
        
        private IRebootHandler RebootHandler { get; }

        /// <summary>
        /// Declared async void, so the caller receives no task to await, and exceptions other than
        /// InstallerException are not caught here.
        /// </summary>
        public async void Run()
        {
            if (!DotNetInstaller.CheckIsFramework48Installed())
            {
                Console.Error.WriteLine(".NET Framework 4.8 is required to run the installer");
                App.Exit(ErrorCode.Net48Required);
            }
            // Without admin rights, a missing C++ runtime or a request for optional features ends
            // with InsufficientRights; with admin rights both are allowed.
            if (!WindowsAdminHelper.CheckHasAdministratorRights())
            {
                if (!VsCppInstaller.CheckIsInstalled())
                {
                    Console.Error.WriteLine("Administrator rights are required to install the C++ Runtime");
                    App.Exit(ErrorCode.InsufficientRights);
                }
                if (CliParameterProvider.IsInstallOptionalFeatures)
                {
                    Console.Error.WriteLine("Administrator rights are required to install optional features");
                    App.Exit(ErrorCode.InsufficientRights);
                }
            }

            try
            {
                // Installs whatever InstallMode the command line names.
                var isRebootRequired = await InstallationProcedures.Install(CliParameterProvider.IsInstallOptionalFeatures);
                Log.Info("Cloud App installed successfully");
                if (isRebootRequired)
                {
                    // No prompt here: ExecuteReboot restarts unless both /silent and /norestart
                    // were passed.
                    RebootHandler.ExecuteReboot();
                }

                App.Exit(ErrorCode.Success);
            }
            catch (InstallerException ex)
            {
                Log.Error("Cloud App could not be installed", ex);
                Console.Error.WriteLine(ex.Message);
                // The exception's code becomes the exit code, e.g. a failed download ends the
                // process with 8.
                App.Exit(ex.ErrorCode);
            }
        }
    }
}

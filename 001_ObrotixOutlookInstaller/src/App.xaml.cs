/*
 * Starts the installer process and chooses between a console-driven silent run and an interactive
 * window. The static constructor runs first. It hooks resolution of embedded assemblies and sets
 * the HTTP protocol before any other type is touched. OnStartup then sets up logging, parses the
 * command line, reports bad arguments, refuses a second instance, builds the shared composition,
 * and either runs the silent install or uninstall or shows the window. Every early exit goes
 * through Exit, which releases an attached console before ending the process with an ErrorCode.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using log4net;
using Obrotix.InstallerCore.Utils;
using Obrotix.OutlookInstaller.Components;
using Obrotix.OutlookInstaller.Components.WindowsHelpers;
using Obrotix.OutlookInstaller.ViewModels;
using Obrotix.OutlookInstaller.Views;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace Obrotix.OutlookInstaller
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    [SuppressMessage("ReSharper", "LocalizableElement")]
    public partial class App
    {
        /// <summary>
        /// Stays null until all startup checks in OnStartup have passed.
        /// </summary>
        private OutlookInstallerComposition _composition;
        /// <summary>
        /// Passing -1 to AttachConsole attaches to the console of the parent process.
        /// </summary>
        private const int ATTACH_PARENT_PROCESS = -1;
        /// <summary>
        /// Set only in silent mode, from the result of AttachConsole; Exit reads it through the
        /// current App.
        /// </summary>
        private bool _isConsoleAttached;

        [DllImport("kernel32.dll")]
        static extern bool AttachConsole(int dwProcessId);

        [DllImport("kernel32.dll")]
        static extern bool FreeConsole();

        /// <summary>
        /// Assigned in OnStartup, so it is null before logging is initialized; the silent-mode
        /// handler guards against that with the null-conditional call.
        /// </summary>
        private static ILog Log { get; set; }

        static App()
        {
            // Must come before any code needs a type from an embedded assembly, so it sits in the
            // static constructor.
            PackedAssemblyResolver.Init();

            ServicePointManager.Expect100Continue = true;
            // Limits ServicePointManager-based HTTP connections in this process to TLS 1.2.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Interactive mode only logs; the runtime still ends the process after an unhandled
        /// exception.
        /// </summary>
        private static void OnUnhandledException(object sender, System.UnhandledExceptionEventArgs e)
        {
            Log.Error("Unhandled exception", e.ExceptionObject as Exception);
        }

        /// <summary>
        /// Silent mode ends the process with ErrorCode.Unhandled, so a calling script sees a
        /// distinct exit code.
        /// </summary>
        private static void OnUnhandledExceptionForSilentMode(object sender, System.UnhandledExceptionEventArgs e)
        {
            Log?.Error("Unhandled exception", e.ExceptionObject as Exception);

            Exit(ErrorCode.Unhandled);
        }


        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Must run before GetLog; the log goes to the shared ProgramData path from
            // Definitions.
            LogProvider.Initialize(Definitions.InstallerLogFilePath, Definitions.DefaultLogLevel);

            Log = LogProvider.GetLog(typeof(App));
            Log.Info("OutlookInstaller started with command line:");
            Log.Info(Environment.CommandLine);

            var parameterProvider = new ParameterProvider();

            Log.Info("OutlookInstaller parameterProvider initialized.");

            if (parameterProvider.IsSilent)
            {
                _isConsoleAttached = AttachConsole(ATTACH_PARENT_PROCESS);
                AppDomain.CurrentDomain.UnhandledException += OnUnhandledExceptionForSilentMode;


                if (parameterProvider.HasError)
                {
                    Console.Error.WriteLine(parameterProvider.ErrorMessage);
                    // Exit never returns, so nothing after an argument error runs.
                    Exit(ErrorCode.InvalidArgument);
                }
            }
            else
            {
                AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

                if (parameterProvider.HasError)
                {
                    MessageBox.Show(parameterProvider.ErrorMessage, "Obrotix Outlook App Installer", MessageBoxButton.OK,
                        MessageBoxImage.Error);
                    Exit(ErrorCode.InvalidArgument);
                }
            }

            // Runs after parameter checks, so invalid arguments are reported even while another
            // instance is running. Waits up to 3500 ms for another instance to end.
            if (ApplicationUtils.CheckInstanceRunning("Obrotix.OutlookInstaller", 3500))
            {
                const string errorMsg = "The Obrotix Outlook App Installer must not be started more than once";
                if (parameterProvider.IsSilent)
                {
                    Console.Error.WriteLine(errorMsg);
                }
                else
                {
                    MessageBox.Show(errorMsg, "Obrotix Outlook App Installer", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                // Reached in either mode after the error has been shown on the console or in a
                // dialog.
                Exit(ErrorCode.AlreadyRunning);
            }

            // Built only after arguments are valid and no other instance is running.
            _composition = new OutlookInstallerComposition(parameterProvider);

            if (parameterProvider.IsSilent)
            {
                if (parameterProvider.IsUninstall)
                {
                    _composition.SilentInstaller.UnInstall();
                }
                else
                {
                    _composition.SilentInstaller.Install();
                }
            }
            else
            {
                Log.Info("OutlookInstaller init and start...");

                // Called before the view model is created, which receives the same Installer
                // instance.
                _composition.Installer.InitAndStart();

                var viewModel = new OutlookInstallerViewModel(_composition.ParameterProvider, _composition.Translator, 
                    _composition.PrerequisiteChecker, _composition.LoginScreenInfoService, _composition.Installer);
                var window = new OutlookInstallerWindow { DataContext = viewModel};
                window.Show();
            }

        }

        public static void Exit(ErrorCode code)
        {
            // Assumes the running Application is this App.
            if (((App)Current)._isConsoleAttached)
            {
                FreeConsole();
                SendKeys.SendWait("{ENTER}");
            }

            // Ends the process at once with the enum value as its exit code.
            Environment.Exit((int) code);
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Windows;
using JetBrains.Annotations;
using log4net;
using Obrotix.CloudInstaller.Components;
using Obrotix.CloudInstaller.ViewModels;
using Obrotix.CloudInstaller.Views;
using Obrotix.InstallerCore.Utils;
using Application = System.Windows.Application;

namespace Obrotix.CloudInstaller
{
    public class App : Application
    {
        private const int ATTACH_PARENT_PROCESS = -1;

        #region Unmanaged Code

        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        static extern bool AttachConsole(int dwProcessId);

        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        static extern bool FreeConsole();

        #endregion

        [UsedImplicitly]
        private static ILog Log { get; set; }

        [UsedImplicitly]
        CloudInstallerComposition _cloudInstallerComposition;

        private bool _isConsoleAttached;

        public bool IsSilent { get; }

        static App()
        {
            PackedAssemblyResolver.Init();
        }

        public App()
        {
            IsSilent = Environment.GetCommandLineArgs()
                .Skip(1)
                .Any(a => string.Equals(a, "/silent", StringComparison.OrdinalIgnoreCase));

            if (IsSilent)
            {
                _isConsoleAttached = AttachConsole(ATTACH_PARENT_PROCESS);
            }
        }

        #region Event handling

        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Log.Error("Unhandled exception", e.ExceptionObject as Exception);
        }

        private static void OnUnhandledExceptionForSilentMode(object sender, UnhandledExceptionEventArgs e)
        {
            Log?.Error("Unhandled exception", e.ExceptionObject as Exception);
            Exit(ErrorCode.Unhandled);
        }

        #endregion

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            if (IsSilent)
            {
                AppDomain.CurrentDomain.UnhandledException += OnUnhandledExceptionForSilentMode;
            }

            if (ApplicationUtils.CheckInstanceRunning(Definitions.InstallerName, 3500))
            {
                var message = "The Obrotix Cloud App Installer must not be run twice";
                
                if (IsSilent)
                {
                    Console.Error.WriteLine(message);
                }
                else
                {
                    MessageBox.Show(message, "Obrotix Cloud App Installer", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                Exit(ErrorCode.AlreadyRunning);
            }

            _cloudInstallerComposition = new CloudInstallerComposition();

            // LogProvider takes a file path, so we combine the LocalAppDataPath with the installer log's file name here.
            var installerLogFilePath = Path.Combine(_cloudInstallerComposition.FileSystemHelper.GetLocalAppDataPath(), Definitions.CloudAppDirName, Definitions.InstallerLogFileName);
            LogProvider.Initialize(installerLogFilePath, Definitions.DefaultLogLevel);

            Log = LogProvider.GetLog(GetType());

            if (!IsSilent)
            {
                AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            }

            Log.Info("startup args '" + string.Join(" ", e.Args) + "'");

            if (IsSilent)
            {
                _cloudInstallerComposition.SilentInstaller.Run();
            }
            else
            {
                _cloudInstallerComposition.Installer.TriggerAutoStart();

                var vm = new CloudInstallerViewModel(
                    _cloudInstallerComposition.Translator,
                    _cloudInstallerComposition.LoginScreenInfoService,
                    _cloudInstallerComposition.Installer,
                    _cloudInstallerComposition.CliParameterProvider);
                var mainWindow = new MainWindow { DataContext = vm };
                mainWindow.Show();
            }
        }

        public static void Exit(ErrorCode code)
        {
            if (((App)Current)._isConsoleAttached)
            {
                FreeConsole();
                System.Windows.Forms.SendKeys.SendWait("{ENTER}");
            }

            Environment.Exit((int)code);
        }

        /// <summary>
        /// Application entry point.
        /// </summary>
        [STAThread]
        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "9.0.23.0")]
        public static void Main()
        {
            var app = new App();
            app.Run();
        }
    }
}

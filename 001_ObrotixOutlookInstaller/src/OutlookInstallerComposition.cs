/*
 * Builds the installer's object graph from the parsed command-line parameters. Each helper is
 * created after the helpers it depends on and is handed to its consumers, then exposed as a
 * read-only interface-typed property. Installer and SilentInstaller receive the same
 * InstallationProcedures, admin helper, prerequisite checker and .NET installer, and App uses only
 * one of them. The parameter object also serves as the server-address provider.
 */
using Obrotix.CommonUtils.Components.Languages;
using Obrotix.CommonUtils.Components.Languages.Translators;
using Obrotix.InstallerCore.Components;
using Obrotix.InstallerCore.Utils;
using Obrotix.OutlookInstaller.Components;
using Obrotix.OutlookInstaller.Components.InstallationHelpers;
using Obrotix.OutlookInstaller.Components.WindowsHelpers;

// ReSharper disable once CheckNamespace
namespace Obrotix.OutlookInstaller
{
    public class OutlookInstallerComposition
    {
        public OutlookInstallerComposition(ParameterProvider cliParameterProvider)
        {
            ParameterProvider = cliParameterProvider;
            FileSystemHelper = new FileSystemHelper();
            // The display language comes from the command line rather than being detected.
            LanguageProvider = new WindowsDisplayLanguageProvider(true) { ChosenLanguage = ParameterProvider.CurrentLanguage };
            // Translations from the core installer and from this installer are combined in one
            // translator.
            Translator = new Translator(LanguageProvider,
                new ITranslationsProvider[]
                {
                    new InstallerCoreTranslations(),
                    new OutlookInstallerTranslations()
                });

            WindowsAdminHelper = new WindowsAdminHelper();
            // Same object as ParameterProvider, so the server address comes from the command line.
            ServerAddressProvider = cliParameterProvider;

            Downloader = new Downloader(FileSystemHelper);
            PrerequisiteChecker = new PrerequisiteChecker();
            // Receives the IsLocalMachine flag parsed from the command line.
            AddinRegistrar = new AddinRegistrar(ParameterProvider.IsLocalMachine);
            // The settings file is written inside the add-in directory given on the command line,
            // as ObrotixOutlookApp.ini.
            IniFileWriter = new IniFileWriter(System.IO.Path.Combine(ParameterProvider.OutlookAppDirPath, Definitions.IniFileName));
            WebView2Installer =
                new WebView2Installer(Downloader, WindowsAdminHelper);

            // Gathers the file, download, registration, settings and WebView2 steps plus the
            // target directory into one object.
            InstallationProcedures = new InstallationProcedures(FileSystemHelper, 
                ServerAddressProvider, 
                Downloader,AddinRegistrar, 
                IniFileWriter,
                WebView2Installer, 
                ParameterProvider.OutlookAppDirPath);

            DotNetInstaller = new DotNetInstaller(ParameterProvider.OutlookAppDirPath);

            Installer = new Installer(ParameterProvider,
                InstallationProcedures,
                WindowsAdminHelper,
                PrerequisiteChecker,
                DotNetInstaller
                );

            // Shares every dependency with Installer, so both modes run the same procedures.
            SilentInstaller = new SilentInstaller(ParameterProvider, 
                InstallationProcedures, 
                WindowsAdminHelper,
                PrerequisiteChecker,
                DotNetInstaller);
            // Reads the server address from the same command-line provider.
            LoginScreenInfoService = new LoginScreenInfoService(ServerAddressProvider);
        }

        public IParameterProvider ParameterProvider { get; }
        public IFileSystemHelper FileSystemHelper { get; }
        public ILanguageProvider LanguageProvider { get; }
        public ITranslator Translator { get; }
        public IWindowsAdminHelper WindowsAdminHelper { get; }
        public IServerAddressProvider ServerAddressProvider { get; }
        public IDownloader Downloader { get; }
        public IPrerequisiteChecker PrerequisiteChecker { get; }
        public IAddinRegistrar AddinRegistrar { get; }
        public IIniFileWriter IniFileWriter { get; }
        public IWebView2Installer WebView2Installer { get; }
        public IInstallationProcedures InstallationProcedures { get; }
        public ILoginScreenInfoService LoginScreenInfoService { get; }

        public IDotNetInstaller DotNetInstaller { get; }
        public IInstaller Installer { get; }
        public ISilentInstaller SilentInstaller { get; }
    }
}

/*
 * Builds the installer's object graph by hand, once, at construction. Each service is created in
 * dependency order and exposed as a read-only property, so every consumer shares the same
 * instances. Command-line parsing comes first because the language choice, server address and
 * instance helper all read from it. Translation, downloads and installation procedures are layered
 * on top of it, and the interactive Installer and the SilentInstaller are built last from the same
 * collaborators.
 */
using Obrotix.CloudInstaller.Components;
using Obrotix.CommonUtils.Components.Languages;
using Obrotix.CommonUtils.Components.Languages.Translators;
using Obrotix.InstallerCore.Components;
using Obrotix.InstallerCore.Utils;

using IInstaller = Obrotix.CloudInstaller.Components.IInstaller;
using Installer = Obrotix.CloudInstaller.Components.Installer;

namespace Obrotix.CloudInstaller
{
    public class CloudInstallerComposition
    {
        public ICliParameterProvider CliParameterProvider { get; }
        public IFileSystemHelper FileSystemHelper { get; }
        public IIniFileHelper IniFileHelper { get; }
        public ILanguageProvider LanguageProvider { get; }
        public ITranslator Translator { get; }
       
        public IRebootHandler RebootHandler { get; }
        public IWindowsAdminHelper WindowsAdminHelper { get; }
        public IServerAddressProvider ServerAddressProvider { get; }
        public IDownloader Downloader { get; }
        public ILoginScreenInfoService LoginScreenInfoService { get; }
        public IInstallationProcedures InstallationProcedures { get; }
        public ICloudAppInstanceHelper CloudAppInstanceHelper { get; }
        public IDotNetInstaller DotNetInstaller { get; }

        public IInstaller Installer { get; }
        public ISilentInstaller SilentInstaller { get; }
        public IVsCppInstaller VsCppInstaller { get; }

        public CloudInstallerComposition()
        {
            // Created first because the CLI parameter provider and the downloader both take it as
            // a dependency.
            FileSystemHelper = new FileSystemHelper();

            var cliArguments = new CliArguments();
            var cliParameterProvider = new CliParameterProvider(cliArguments, FileSystemHelper);

            // The same CliParameterProvider object is also exposed as ServerAddressProvider below,
            // so command-line values and the server address come from one source.
            CliParameterProvider = cliParameterProvider;
            IniFileHelper = new IniFileHelper();
            // The language chosen on the command line is set on the display-language provider,
            // which is why CliParameterProvider must already be assigned here.
            LanguageProvider = new WindowsDisplayLanguageProvider(true) { ChosenLanguage = CliParameterProvider.CurrentLanguage };
            Translator = new Translator(
                LanguageProvider,
                new ITranslationsProvider[]
                {
                    new InstallerCoreTranslations(),
                    new CloudInstallerTranslations(),
                });
            RebootHandler = new RebootHandler(Translator);
            WindowsAdminHelper = new WindowsAdminHelper();
            ServerAddressProvider = cliParameterProvider;
            Downloader = new Downloader(FileSystemHelper);
            LoginScreenInfoService = new LoginScreenInfoService(ServerAddressProvider);
            // Kept in a local of the concrete type because DotNetInstaller is given this local,
            // while VsCppInstaller and InstallationProcedures receive the interface property.
            var cloudAppInstanceHelper = new CloudAppInstanceHelper(CliParameterProvider, FileSystemHelper, IniFileHelper);
            CloudAppInstanceHelper = cloudAppInstanceHelper;
            DotNetInstaller = new DotNetInstaller(cloudAppInstanceHelper);
            VsCppInstaller = new VsCppInstaller(CliParameterProvider, CloudAppInstanceHelper, Downloader);
            InstallationProcedures = new InstallationProcedures(
                CliParameterProvider,
                FileSystemHelper,
                IniFileHelper,
                Downloader,
                WindowsAdminHelper,
                CloudAppInstanceHelper,
                DotNetInstaller,
                VsCppInstaller
            );
            // Both installers get identical collaborators, so interactive and silent runs share
            // the same procedures, reboot handler and runtime installers.
            Installer = new Installer(CliParameterProvider, InstallationProcedures, WindowsAdminHelper, DotNetInstaller, VsCppInstaller, RebootHandler);
            SilentInstaller = new SilentInstaller(CliParameterProvider, InstallationProcedures, WindowsAdminHelper, DotNetInstaller, VsCppInstaller, RebootHandler);
        }
    }
}

/*
 * Backs the installer window by fetching licence details from the login screen info service and
 * mirroring the installer's state into texts, button states and visibilities for binding. The
 * constructor wires the two commands and starts the licence polling without awaiting it. It then
 * subscribes to InstallerStateChanged and applies the installer's current state, so the window is
 * filled before any change event arrives. Every state change goes through SetInstallerState, which
 * takes the title and button text from the command-line install mode and every other display value
 * from the installer state. The install button only forwards to Installer.ConductNextStep, so this
 * view model never branches on state when the user clicks.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obrotix.AboutFrame;
using Obrotix.CloudInstaller.Components;
using Obrotix.CommonUtils.Components.Languages;
using Obrotix.CommonUtils.Components.Languages.Translators;
using Obrotix.InstallerCore.Components;
using Obrotix.InstallerCore.Ui;

namespace Obrotix.CloudInstaller.ViewModels
{
    /// <summary>
    /// Implements ILicenseInfo through the licence properties below; those values stay null or zero
    /// until the server has returned a non-null answer.
    /// </summary>
    class CloudInstallerViewModel : ViewModelBase, ILicenseInfo
    {
        #region Fields

        string _titleText;
        string _infoText;
        string _errorText;
        /// <summary>
        /// Module flags; each becomes true only when its exact module name appears in the server's
        /// comma-separated module set.
        /// </summary>
        bool _hasModuleBudgetPhases;
        bool _hasModuleBusinessIntelligence;
        bool _hasModuleServicesCrm;
        bool _hasModulePurchases;
        bool _hasModuleResourcePlanning;
        string _installName;
        string _instanceName;
        string _productLine;
        int _userCount;
        string _version;
        string _installButtonText;

        /// <summary>
        /// Last state applied by SetInstallerState; it is written only through SetAndNotify there,
        /// and that call's result decides whether the display is rebuilt.
        /// </summary>
        InstallerState _installerState;

        #endregion

        #region Construction and Destruction

        public CloudInstallerViewModel(
            ITranslator translator, 
            ILoginScreenInfoService loginScreenInfoService,
            IInstaller installer,
            ICliParameterProvider cliParameterProvider)
        {
            Translator = translator;
            LoginScreenInfoService = loginScreenInfoService;
            Installer = installer;
            CliParameterProvider = cliParameterProvider;
            InstallOrCloseCommand = new DelegateCommand(InstallOrClose);
            CancelCommand = new DelegateCommand(OnCancel);

            // Not awaited: the polling runs up to its first await here and continues afterwards,
            // so construction never waits for the server.
            UpdateLicenseInfoFromServer();

            // Subscribing before reading the current state means a change made after this point
            // still reaches OnInstallerStateChanged.
            Installer.InstallerStateChanged += OnInstallerStateChanged;
            SetInstallerState(Installer.InstallerState, Installer.CurrentErrorText);
            // InstallOptionalFeatures is writable only for Install and InstallDownload; for
            // Uninstall and Update it stays read-only.
            IsInstallOptionalFeaturesWritable = CliParameterProvider.InstallMode == InstallMode.Install ||
                                                CliParameterProvider.InstallMode == InstallMode.InstallDownload;

            // Static labels are translated once here; unlike the state-dependent texts, they are
            // never refreshed later.
            LicenseLabel = Translator.Translate(InstallerCoreTranslatable.LicenseLabel);
            ProductLineLabel = Translator.Translate(InstallerCoreTranslatable.ProductLineLabel);
            VersionLabel = Translator.Translate(InstallerCoreTranslatable.VersionLabel);
            UserCountLabel = Translator.Translate(InstallerCoreTranslatable.UserCountLabel);
            ModulesLabel = Translator.Translate(InstallerCoreTranslatable.ModulesLabel);
            ModuleServicesCrmText = Translator.Translate(InstallerCoreTranslatable.ModuleServicesCrmText);
            ModuleBudgetPhasesText = Translator.Translate(InstallerCoreTranslatable.ModuleBudgetPhasesText);
            ModuleBusinessIntelligenceText = Translator.Translate(InstallerCoreTranslatable.ModuleBusinessIntelligenceText);
            ModulePurchasesText = Translator.Translate(InstallerCoreTranslatable.ModulePurchasesText);
            ModuleResourcePlanningText = Translator.Translate(InstallerCoreTranslatable.ModuleResourcePlanningText);
        }

        #endregion

        #region InstallerViewModel Members

        public ITranslator Translator { get; }

        public IInstaller Installer { get; }

        public ICliParameterProvider CliParameterProvider { get; }

        public ICommand InstallOrCloseCommand { get; }

        public ICommand CancelCommand { get; }

        /// <summary>
        /// Constant true, so the licence details are offered in every state, even before the server
        /// has answered.
        /// </summary>
        public bool IsLicenseInfoVisible => true;

        public string LicenseLabel { get; }


        public bool IsInstallOptionalFeaturesWritable { get; }
        public string ProductLineLabel { get; }
        public string VersionLabel { get; }
        public string UserCountLabel { get; }
        public string ModulesLabel { get; }
        public string ModuleServicesCrmText { get; }
        public string ModuleBudgetPhasesText { get; }
        public string ModuleBusinessIntelligenceText { get; }
        public string ModulePurchasesText { get; }
        public string ModuleResourcePlanningText { get; }

        /// <summary>
        /// Read-only view of the last applied state; changes to it are announced by SetAndNotify
        /// inside SetInstallerState.
        /// </summary>
        public InstallerState InstallerState => _installerState;

        #endregion 

        #region Display Properties and Commands

        /// <summary>
        /// UpdateLicenseInfoFromServer reads this property again on every poll, so a replaced
        /// service is used from the next attempt onward.
        /// </summary>
        public ILoginScreenInfoService LoginScreenInfoService { get; set; }

        /// <summary>
        /// Licence properties have private notifying setters, and only UpdateLicenseInfoFromServer
        /// writes them, once.
        /// </summary>
        public string InstallName
        {
            get => _installName;
            private set => SetAndNotify(ref _installName, value, nameof(InstallName));
        }

        public string ProductLine
        {
            get => _productLine;
            private set => SetAndNotify(ref _productLine, value, nameof(ProductLine));
        }

        public string Version
        {
            get => _version;
            private set => SetAndNotify(ref _version, value, nameof(Version));
        }

        public int UserCount
        {
            get => _userCount;
            private set => SetAndNotify(ref _userCount, value, nameof(UserCount));
        }

        public string InstanceName
        {
            get => _instanceName;
            private set => SetAndNotify(ref _instanceName, value, nameof(InstanceName));
        }

        public bool HasModuleServicesCrm
        {
            get => _hasModuleServicesCrm;
            private set => SetAndNotify(ref _hasModuleServicesCrm, value, nameof(HasModuleServicesCrm));
        }

        public bool HasModuleBudgetPhases
        {
            get => _hasModuleBudgetPhases;
            private set => SetAndNotify(ref _hasModuleBudgetPhases, value, nameof(HasModuleBudgetPhases));
        }

        public bool HasModuleBusinessIntelligence
        {
            get => _hasModuleBusinessIntelligence;
            private set => SetAndNotify(ref _hasModuleBusinessIntelligence, value, nameof(HasModuleBusinessIntelligence));
        }

        public bool HasModulePurchases
        {
            get => _hasModulePurchases;
            private set => SetAndNotify(ref _hasModulePurchases, value, nameof(HasModulePurchases));
        }

        public bool HasModuleResourcePlanning
        {
            get => _hasModuleResourcePlanning;
            private set => SetAndNotify(ref _hasModuleResourcePlanning, value, nameof(HasModuleResourcePlanning));
        }

        /// <summary>
        /// Set in every state branch; an empty string is used in the states where the add-in option
        /// has nothing to say.
        /// </summary>
        public string InstallObrotixAddinsText { get; private set; }

        /// <summary>
        /// Passes straight through to the installer, which owns the value; this property keeps no
        /// copy and raises no change event of its own.
        /// </summary>
        public bool InstallOptionalFeatures
        {
            get => Installer.IsInstallOptionalFeatures;
            set => Installer.SetIsInstallOptionalFeatures(value);
        }

        /// <summary>
        /// Display auto-properties like this one raise nothing when assigned; SetInstallerState
        /// announces them explicitly after every state change.
        /// </summary>
        public Visibility OptionalFeaturesVisibility { get; private set; }

        public Visibility ErrorVisibility { get; private set; }

        public bool IsInstallEnabled { get; private set; }

        public bool IsCancelEnabled { get; private set; }

        public Visibility ThrobberVisibility { get; private set; }

        public Visibility CancelButtonVisibility { get; private set; }

        public Visibility InstallButtonVisibility { get; private set; }

        /// <summary>
        /// Set from Installer.CurrentErrorText on each state change, including null; it is made
        /// visible only in the three retry states, where ErrorVisibility is Visible.
        /// </summary>
        public string ErrorText
        {
            get => _errorText;
            set => SetAndNotify(ref _errorText, value, nameof(ErrorText));
        }

        public string InfoText
        {
            get => _infoText;
            set => SetAndNotify(ref _infoText, value, nameof(InfoText));
        }

        public string TitleText
        {
            get => _titleText;
            set => SetAndNotify(ref _titleText, value, nameof(TitleText));
        }

        /// <summary>
        /// First set from the install mode in SetInstallerState, then cleared while installing or
        /// replaced with the close text in the two success states.
        /// </summary>
        public string InstallButtonText
        {
            get => _installButtonText;
            set => SetAndNotify(ref _installButtonText, value, nameof(InstallButtonText));
        }

        /// <summary>
        /// Holds the same translated text in every state, but it is reassigned and announced on
        /// each state change.
        /// </summary>
        public string CancelButtonText { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Reads state and error from the installer rather than from the event arguments, so the
        /// display always reflects the installer's current values.
        /// </summary>
        void OnInstallerStateChanged(object sender, EventArgs e)
        {
            SetInstallerState(Installer.InstallerState, Installer.CurrentErrorText);
        }

        /// <summary>
        /// Shuts the whole application down at once without calling the installer; the completed
        /// task gives it the same Task-returning shape as InstallOrClose.
        /// </summary>
        Task OnCancel(object parameter)
        {
            Application.Current.Shutdown();
            return Task.FromResult(true);
        }

        /// <summary>
        /// One command serves every step: Installer.ConductNextStep picks the action, and any state
        /// it moves to comes back through InstallerStateChanged.
        /// </summary>
        async Task InstallOrClose(object parameter)
        {
            await Installer.ConductNextStep();
        }

        /// <summary>
        /// Polls the service every 500 ms until it returns a non-null result, then copies the
        /// values once and stops; while the result stays null, it keeps polling for the life of the
        /// object.
        /// </summary>
        async Task UpdateLicenseInfoFromServer()
        {
            while (true)
            {
                LoginScreenInfo info = await LoginScreenInfoService.GetLoginScreenInfo();
                if (info != null)
                {
                    InstanceName = info.InstanceName;
                    InstallName = info.InstallName;
                    ProductLine = info.ProductLine;
                    Version = info.ApplicationVersion;
                    UserCount = info.UserCount;
                    // Example: a ModuleSet of "ServicesCrm, Purchases" splits into "ServicesCrm"
                    // and " Purchases", trims to "Purchases", and sets only the CRM and purchases
                    // flags; matching is exact and case-sensitive, and unknown names are ignored.
                    string[] modules = (info.ModuleSet ?? "").Split(',').Select(s => s.Trim()).ToArray();
                    HasModuleServicesCrm = modules.Contains("ServicesCrm");
                    HasModuleBudgetPhases = modules.Contains("BudgetPhases");
                    HasModuleBusinessIntelligence = modules.Contains("BusinessIntelligence");
                    HasModulePurchases = modules.Contains("Purchases");
                    HasModuleResourcePlanning = modules.Contains("ResourcePlanning");
                    // Stops after the first non-null answer, so later changes on the server are
                    // not picked up.
                    break;
                }

                // Reached only while the answer is null; the pause spaces out the repeated
                // requests.
                await Task.Delay(500);
            }
        }

        /// <summary>
        /// Rebuilds every display value in two steps: the install mode picks the title and button
        /// text, then the state sets the rest and may override the button text.
        /// </summary>
        void SetInstallerState(InstallerState installerState, string error = null)
        {
            // If SetAndNotify returns false, nothing below runs and the previous display stays as
            // it was.
            if (!SetAndNotify(ref _installerState, installerState, nameof(InstallerState)))
            {
                return;
            }
            CancelButtonText = Translator.Translate(CloudInstallerTranslatable.CancelButtonText);
            ErrorText = error;
            // The mode decides wording only; an unlisted mode throws NotImplementedException,
            // which then escapes from the constructor or the event handler.
            switch (CliParameterProvider.InstallMode)
            {
                case InstallMode.Install:
                case InstallMode.InstallDownload:
                    TitleText = Translator.Translate(CloudInstallerTranslatable.InstallTitleText);
                    InstallButtonText = Translator.Translate(CloudInstallerTranslatable.InstallButtonText);
                    break;
                case InstallMode.Uninstall:
                    TitleText = Translator.Translate(CloudInstallerTranslatable.UninstallTitleText);
                    InstallButtonText = Translator.Translate(CloudInstallerTranslatable.UninstallButtonText);
                    break;
                case InstallMode.Update:
                    TitleText = Translator.Translate(CloudInstallerTranslatable.UpdateTitleText);
                    InstallButtonText = Translator.Translate(CloudInstallerTranslatable.UpdateButtonText);
                    break;
                default:
                    throw new NotImplementedException();
            }
            // Uses the field just written, so the state passed in drives the display; any state
            // without a case throws.
            switch (_installerState)
            {
                // The two admin-prerequisite states hide the optional features, the error and the
                // throbber, while keeping install and cancel available.
                case InstallerState.MustUpdateDotNetVersion:
                    InfoText = Translator.Translate(CloudInstallerTranslatable.CloudAppNeedsDotNet48NeedsAdmin);
                    InstallObrotixAddinsText = Translator.Translate(CloudInstallerTranslatable.InstallObrotixAddinsText);
                    IsInstallEnabled = true;
                    IsCancelEnabled = true;
                    ErrorVisibility = Visibility.Hidden;
                    ThrobberVisibility = Visibility.Hidden;
                    OptionalFeaturesVisibility = Visibility.Hidden;
                    break;

                case InstallerState.AskForAdminPrerequisites:
                    InfoText = Translator.Translate(CloudInstallerTranslatable.CloudAppNeedsVsCpp2015NeedsAdmin);
                    InstallObrotixAddinsText = "";
                    IsInstallEnabled = true;
                    IsCancelEnabled = true;
                    ErrorVisibility = Visibility.Hidden;
                    ThrobberVisibility = Visibility.Hidden;
                    OptionalFeaturesVisibility = Visibility.Hidden;
                    break;
                case InstallerState.BeforeInstall:
                    InfoText = Translator.Translate(CloudInstallerTranslatable.StartInstall);
                    InstallObrotixAddinsText = Translator.Translate(CloudInstallerTranslatable.InstallObrotixAddinsText);
                    IsInstallEnabled = true;
                    IsCancelEnabled = true;
                    ErrorVisibility = Visibility.Hidden;
                    ThrobberVisibility = Visibility.Hidden;
                    OptionalFeaturesVisibility = Visibility.Visible;
                    break;

                // Overrides the mode's button text with an empty string and disables install, so
                // the install button is hidden and only the throbber and cancel remain.
                case InstallerState.Installing:
                    InfoText = Translator.Translate(CloudInstallerTranslatable.InstallationRunningPleaseWait);
                    InstallButtonText = "";
                    InstallObrotixAddinsText = "";
                    IsInstallEnabled = false;
                    IsCancelEnabled = true;
                    ErrorVisibility = Visibility.Hidden;
                    ThrobberVisibility = Visibility.Visible;
                    OptionalFeaturesVisibility = Visibility.Hidden;
                    break;

                // The button text becomes the close text and cancel is disabled, so the only
                // button left is the one that calls ConductNextStep again.
                case InstallerState.InstallSuccess:
                    InfoText = Translator.Translate(CloudInstallerTranslatable.InstallSuccessText);
                    InstallButtonText = Translator.Translate(CloudInstallerTranslatable.CloseButtonText);
                    InstallObrotixAddinsText = "";
                    IsInstallEnabled = true;
                    IsCancelEnabled = false;
                    ErrorVisibility = Visibility.Hidden;
                    ThrobberVisibility = Visibility.Hidden;
                    OptionalFeaturesVisibility = Visibility.Hidden;
                    break;

                case InstallerState.ErrorRetryInstall:
                    InfoText = Translator.Translate(CloudInstallerTranslatable.InstallationErrorTryAgainOrContactAdmin);
                    InstallObrotixAddinsText = Translator.Translate(CloudInstallerTranslatable.InstallObrotixAddinsText);
                    IsInstallEnabled = true;
                    IsCancelEnabled = true;
                    ErrorVisibility = Visibility.Visible;
                    ThrobberVisibility = Visibility.Hidden;
                    OptionalFeaturesVisibility = Visibility.Hidden;
                    break;

                case InstallerState.AskForAdminUninstall:
                    InfoText = Translator.Translate(CloudInstallerTranslatable.AskAdminStartUninstall);
                    InstallObrotixAddinsText = Translator.Translate(CloudInstallerTranslatable.UninstallObrotixAddinsText);
                    IsInstallEnabled = true;
                    IsCancelEnabled = true;
                    ErrorVisibility = Visibility.Hidden;
                    ThrobberVisibility = Visibility.Hidden;
                    OptionalFeaturesVisibility = Visibility.Hidden;
                    break;

                case InstallerState.PleaseCloseCloudAppUninstall:
                    InfoText = Translator.Translate(CloudInstallerTranslatable.PleaseCloseCloudAppUninstall);
                    InstallObrotixAddinsText = Translator.Translate(CloudInstallerTranslatable.UninstallObrotixAddinsText);
                    IsInstallEnabled = true;
                    IsCancelEnabled = true;
                    ErrorVisibility = Visibility.Hidden;
                    ThrobberVisibility = Visibility.Hidden;
                    OptionalFeaturesVisibility = Visibility.Hidden;
                    break;

                // Unlike Installing and Updating, this state keeps install enabled and keeps the
                // mode's button text while the throbber runs.
                case InstallerState.Uninstalling:
                    InfoText = Translator.Translate(CloudInstallerTranslatable.UninstallationRunningPleaseWait);
                    InstallObrotixAddinsText = "";
                    IsInstallEnabled = true;
                    IsCancelEnabled = true;
                    ErrorVisibility = Visibility.Hidden;
                    ThrobberVisibility = Visibility.Visible;
                    OptionalFeaturesVisibility = Visibility.Hidden;
                    break;

                case InstallerState.UninstallSuccess:
                    InfoText = Translator.Translate(CloudInstallerTranslatable.UninstallSuccessText);
                    InstallButtonText = Translator.Translate(CloudInstallerTranslatable.CloseButtonText);
                    InstallObrotixAddinsText = "";
                    IsInstallEnabled = true;
                    IsCancelEnabled = false;
                    ErrorVisibility = Visibility.Hidden;
                    ThrobberVisibility = Visibility.Hidden;
                    OptionalFeaturesVisibility = Visibility.Hidden;
                    break;

                case InstallerState.ErrorRetryUninstall:
                    InfoText = Translator.Translate(CloudInstallerTranslatable.UninstallationErrorTryAgainOrContactAdmin);
                    InstallObrotixAddinsText = Translator.Translate(CloudInstallerTranslatable.UninstallObrotixAddinsText);
                    IsInstallEnabled = true;
                    IsCancelEnabled = true;
                    ErrorVisibility = Visibility.Visible;
                    ThrobberVisibility = Visibility.Hidden;
                    OptionalFeaturesVisibility = Visibility.Hidden;
                    break;

                // Both update states share one display: throbber on, and install disabled and
                // therefore hidden.
                case InstallerState.AutoStartUpdate:
                case InstallerState.Updating:
                    InfoText = Translator.Translate(CloudInstallerTranslatable.UpdateRunningPleaseWait);
                    InstallObrotixAddinsText = "";
                    IsInstallEnabled = false;
                    IsCancelEnabled = true;
                    ErrorVisibility = Visibility.Hidden;
                    ThrobberVisibility = Visibility.Visible;
                    OptionalFeaturesVisibility = Visibility.Hidden;
                    break;

                case InstallerState.ErrorRetryUpdate:
                    InfoText = Translator.Translate(CloudInstallerTranslatable.UpdateErrorTryAgainOrContactAdmin);
                    InstallObrotixAddinsText = Translator.Translate(CloudInstallerTranslatable.InstallObrotixAddinsText);
                    IsInstallEnabled = true;
                    IsCancelEnabled = true;
                    ErrorVisibility = Visibility.Visible;
                    ThrobberVisibility = Visibility.Hidden;
                    OptionalFeaturesVisibility = Visibility.Hidden;
                    break;

                default:
                    throw new NotImplementedException();
            }

            // Visibility follows the enabled flags: Installing sets IsInstallEnabled to false,
            // which hides the install button, and both success states set IsCancelEnabled to
            // false, which hides cancel.
            InstallButtonVisibility = IsInstallEnabled ? Visibility.Visible : Visibility.Hidden;
            CancelButtonVisibility = IsCancelEnabled ? Visibility.Visible : Visibility.Hidden;

			// The auto-properties above raise no events when assigned, so every display property
			// is announced here once all hold their final values; those with notifying setters are
			// announced a second time.
			NotifyPropertyChanged(nameof(CancelButtonText));
			NotifyPropertyChanged(nameof(CancelButtonVisibility));
			NotifyPropertyChanged(nameof(ErrorText));
			NotifyPropertyChanged(nameof(ErrorVisibility));
			NotifyPropertyChanged(nameof(InfoText));
			NotifyPropertyChanged(nameof(InstallButtonText));
			NotifyPropertyChanged(nameof(InstallButtonVisibility));
			NotifyPropertyChanged(nameof(InstallObrotixAddinsText));
			NotifyPropertyChanged(nameof(IsCancelEnabled));
			NotifyPropertyChanged(nameof(IsInstallEnabled));
			NotifyPropertyChanged(nameof(OptionalFeaturesVisibility));
			NotifyPropertyChanged(nameof(ThrobberVisibility));
			NotifyPropertyChanged(nameof(TitleText));
        }

        #endregion
    }
}

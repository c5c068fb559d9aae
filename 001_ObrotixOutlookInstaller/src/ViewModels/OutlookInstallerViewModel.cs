/*
 * Turns the installer's state into the pane's texts, visibilities and button behaviour, and fills
 * the licence details from the server in the background. The constructor translates the fixed
 * labels once and starts the licence polling without awaiting it. It then subscribes to
 * InstallerStateChanged and applies the current state. ApplyInstallerState recomputes every
 * state-dependent property and raises their change notifications. In the three states that wait
 * for Outlook to close, it starts a background loop that advances the installer once Outlook is
 * gone. The two commands pass button clicks straight to the installer, so the step logic itself
 * lives in IInstaller.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Obrotix.AboutFrame;
using Obrotix.CommonUtils.Components.Languages.Translators;
using Obrotix.InstallerCore.Components;
using Obrotix.InstallerCore.Ui;
using Obrotix.OutlookInstaller.Components;
using Obrotix.OutlookInstaller.Components.InstallationHelpers;
using Obrotix.OutlookInstaller.Components.WindowsHelpers;

namespace Obrotix.OutlookInstaller.ViewModels
{
    /// <summary>
    /// Backs the installer pane: mirrors the installer's state into texts and visibilities, forwards the
    /// buttons to the installer and shows the licence details the server reports.
    /// </summary>
    public class OutlookInstallerViewModel : ViewModelBase, ILicenseInfo
    {
        /// <summary>
        /// The info text for each installer state. A state missing here, such as
        /// InstallerState.Invalid, gets an empty info text in ApplyInstallerState instead of
        /// failing.
        /// </summary>
        private static readonly Dictionary<InstallerState, OutlookInstallerTranslatable> InfoTexts =
            new Dictionary<InstallerState, OutlookInstallerTranslatable>
            {
                { InstallerState.MustUpdateDotNetVersion, OutlookInstallerTranslatable.OutlookAppNeedsDotNet48NeedsAdmin },
                { InstallerState.UpdateAvailable, OutlookInstallerTranslatable.UpdateAvailableStartsWhenOutlookClosed },
                { InstallerState.InstallPleaseCloseOutlook, OutlookInstallerTranslatable.StartInstallCloseOutlook },
                { InstallerState.InstallAskForAdmin, OutlookInstallerTranslatable.AdminRightsNeeded },
                { InstallerState.Installing, OutlookInstallerTranslatable.InstallationRunningPleaseWait },
                { InstallerState.ErrorRetryInstall, OutlookInstallerTranslatable.InstallErrorOccurredTryAgainOrContactAdmin },
                { InstallerState.InstallSuccess, OutlookInstallerTranslatable.InstallSuccessText },
                { InstallerState.UninstallPleaseCloseOutlook, OutlookInstallerTranslatable.StartUninstallCloseOutlook },
                { InstallerState.Uninstalling, OutlookInstallerTranslatable.UninstallationRunningPleaseWait },
                { InstallerState.ErrorRetryUninstall, OutlookInstallerTranslatable.UninstallErrorOccurredTryAgainOrContactAdmin },
                { InstallerState.UninstallSuccess, OutlookInstallerTranslatable.UninstallSuccessText }
            };

        /// <summary>
        /// Backing fields for the licence details. They keep their defaults (null, 0, false) until
        /// UpdateLicenseInfoFromServer gets an answer, so the pane starts out blank.
        /// </summary>
        private string _installName;
        private string _instanceName;
        private string _productLine;
        private string _version;
        private int _userCount;
        private bool _hasModuleServicesCrm;
        private bool _hasModuleBudgetPhases;
        private bool _hasModuleBusinessIntelligence;
        private bool _hasModulePurchases;
        private bool _hasModuleResourcePlanning;

        public OutlookInstallerViewModel(IParameterProvider parameterProvider, ITranslator translator,
            IPrerequisiteChecker prerequisiteChecker, ILoginScreenInfoService loginScreenInfoService, IInstaller installer)
        {
            ParameterProvider = parameterProvider;
            Translator = translator;
            PrerequisiteChecker = prerequisiteChecker;
            LoginScreenInfoService = loginScreenInfoService;
            Installer = installer;
            // The button commands hold no logic of their own; what a click does depends entirely
            // on the installer's current state.
            NextStepCommand = new DelegateCommand(_ => Installer.ConductNextStep());
            CancelCommand = new DelegateCommand(_ => Installer.ConductCancel());

            // Fixed labels are translated once here. Their properties are get-only and raise no
            // notification, so a later language change does not reach them.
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
            CancelButtonText = Translator.Translate(OutlookInstallerTranslatable.CancelButtonText);
            // Uninstall wins over update, and update over install. For example, IsUninstall and
            // IsUpdate both true give the uninstall title.
            TitleText = Translator.Translate(ParameterProvider.IsUninstall
                ? OutlookInstallerTranslatable.UninstallTitleText
                : ParameterProvider.IsUpdate
                    ? OutlookInstallerTranslatable.UpdateTitleText
                    : OutlookInstallerTranslatable.InstallTitleText);

            // Started without awaiting so the constructor returns at once. The loop keeps running
            // until the server answers, and the results reach the view through the notifying
            // setters.
            _ = UpdateLicenseInfoFromServer();

            // Subscribing comes before the first ApplyInstallerState, so the pane shows the state
            // the installer is already in. The handler ignores sender and event data and rereads
            // Installer.InstallerState.
            Installer.InstallerStateChanged += (sender, e) => ApplyInstallerState();
            ApplyInstallerState();
        }

        public IParameterProvider ParameterProvider { get; }
        public ITranslator Translator { get; }
        public IPrerequisiteChecker PrerequisiteChecker { get; }
        public ILoginScreenInfoService LoginScreenInfoService { get; }
        public IInstaller Installer { get; }

        public ICommand NextStepCommand { get; }
        public ICommand CancelCommand { get; }

        public string TitleText { get; }
        public string CancelButtonText { get; }
        /// <summary>
        /// These state-dependent properties do not notify in their setters. ApplyInstallerState
        /// raises their notifications only after it has set all of them.
        /// </summary>
        public string NextStepButtonText { get; private set; }
        public string InfoText { get; private set; }
        public string ErrorText { get; private set; }
        public Visibility ErrorVisibility { get; private set; }
        public Visibility ThrobberVisibility { get; private set; }
        public Visibility NextStepButtonVisibility { get; private set; }
        public Visibility CancelButtonVisibility { get; private set; }

        public string LicenseLabel { get; }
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
        /// The licence properties are written only from UpdateLicenseInfoFromServer, through
        /// SetAndNotify, so bound fields can change after the pane is already shown.
        /// </summary>
        public string InstallName
        {
            get => _installName;
            private set => SetAndNotify(ref _installName, value, nameof(InstallName));
        }

        public string InstanceName
        {
            get => _instanceName;
            private set => SetAndNotify(ref _instanceName, value, nameof(InstanceName));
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

        private void ApplyInstallerState()
        {
            // The state is read once, so every value derived below describes the same state even
            // if the installer changes meanwhile.
            var state = Installer.InstallerState;
            var isWorking = state is InstallerState.Installing or InstallerState.Uninstalling;
            var isSuccess = state is InstallerState.InstallSuccess or InstallerState.UninstallSuccess;

            // Success always shows Close. Otherwise the text follows the uninstall parameter, so
            // an update run shows the install text. For example, UninstallSuccess gives Close,
            // while ErrorRetryUninstall gives the uninstall text.
            NextStepButtonText = Translator.Translate(isSuccess
                ? OutlookInstallerTranslatable.CloseButtonText
                : ParameterProvider.IsUninstall
                    ? OutlookInstallerTranslatable.UninstallButtonText
                    : OutlookInstallerTranslatable.InstallButtonText);
            // A state without an entry in InfoTexts shows an empty string, not the key name.
            InfoText = InfoTexts.TryGetValue(state, out var infoText) ? Translator.Translate(infoText) : "";
            // The error text is copied in every state, but it is visible only in the two retry
            // states.
            ErrorText = Installer.CurrentErrorText;
            ErrorVisibility = state is InstallerState.ErrorRetryInstall or InstallerState.ErrorRetryUninstall
                ? Visibility.Visible
                : Visibility.Collapsed;
            ThrobberVisibility = isWorking ? Visibility.Visible : Visibility.Collapsed;
            // The next-step button is hidden while work runs and in Invalid. Cancel stays visible
            // even during installing and uninstalling, and is hidden only after success.
            NextStepButtonVisibility = isWorking || state == InstallerState.Invalid ? Visibility.Collapsed : Visibility.Visible;
            CancelButtonVisibility = isSuccess ? Visibility.Collapsed : Visibility.Visible;

            // Every state-dependent property is notified each time, even if its value did not
            // change.
            NotifyPropertyChanged(nameof(NextStepButtonText));
            NotifyPropertyChanged(nameof(InfoText));
            NotifyPropertyChanged(nameof(ErrorText));
            NotifyPropertyChanged(nameof(ErrorVisibility));
            NotifyPropertyChanged(nameof(ThrobberVisibility));
            NotifyPropertyChanged(nameof(NextStepButtonVisibility));
            NotifyPropertyChanged(nameof(CancelButtonVisibility));

            // The wait loop runs in the background. Because it is not awaited, ApplyInstallerState
            // returns to the event raiser right away.
            if (state is InstallerState.UpdateAvailable or InstallerState.InstallPleaseCloseOutlook
                or InstallerState.UninstallPleaseCloseOutlook)
            {
                _ = ConductNextStepOnceOutlookIsClosed(state);
            }
        }

        /// <summary>
        /// Checks every second whether Outlook is still running and goes on by itself once it is gone,
        /// unless the installer has left the state in the meantime.
        /// </summary>
        private async Task ConductNextStepOnceOutlookIsClosed(InstallerState state)
        {
            // The state is checked again on every round. If the installer leaves the state, for
            // example after Cancel, the loop ends without waiting for Outlook. While Outlook stays
            // open, the check repeats about once a second with no time limit.
            while (Installer.InstallerState == state && PrerequisiteChecker.CheckIsOutlookRunningForCurrentUser())
            {
                await Task.Delay(1000);
            }

            // The loop can end because Outlook closed or because the state changed. Only in the
            // first case, with the state still the same, is the next step taken.
            if (Installer.InstallerState == state)
            {
                await Installer.ConductNextStep();
            }
        }

        /// <summary>
        /// Polls the server every 500 ms until it answers, then shows its licence details.
        /// </summary>
        private async Task UpdateLicenseInfoFromServer()
        {
            LoginScreenInfo info;
            // GetLoginScreenInfo gives null on any failure, so this retries every 500 ms with no
            // limit until the server answers.
            while ((info = await LoginScreenInfoService.GetLoginScreenInfo()) == null)
            {
                await Task.Delay(500);
            }

            InstanceName = info.InstanceName;
            InstallName = info.InstallName;
            ProductLine = info.ProductLine;
            Version = info.ApplicationVersion;
            UserCount = info.UserCount;
            // A null ModuleSet counts as empty. Names are split at commas, trimmed and compared
            // exactly, with case mattering. For example, "ServicesCrm, Purchases" gives
            // ["ServicesCrm", "Purchases"], so only those two flags are true. An empty string
            // gives [""], so all flags are false.
            var modules = (info.ModuleSet ?? "").Split(',').Select(s => s.Trim()).ToArray();
            HasModuleServicesCrm = modules.Contains("ServicesCrm");
            HasModuleBudgetPhases = modules.Contains("BudgetPhases");
            HasModuleBusinessIntelligence = modules.Contains("BusinessIntelligence");
            HasModulePurchases = modules.Contains("Purchases");
            HasModuleResourcePlanning = modules.Contains("ResourcePlanning");
        }
    }
}

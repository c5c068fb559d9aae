/*
 * Keys for the installer's user-facing texts, each member carrying an English and a German text in
 * its Translation attribute. Code passes a member to an ITranslator's Translate method to get the
 * text to display, as RebootHandler does for its restart prompt. The members follow the
 * installer's flows: missing prerequisites, installing, uninstalling, updating, the reboot
 * question and the shared button captions.
 */
using Obrotix.CommonUtils.Components.Languages.Translators;

namespace Obrotix.CloudInstaller.Components
{
    /// <summary>
    /// In each attribute the first argument is the English text and the second the German one, so a
    /// changed message needs both edited together.
    /// </summary>
    public enum CloudInstallerTranslatable
    {
        /// <summary>
        /// Fits InstallerState.MustUpdateDotNetVersion; the \n escapes break the message into three
        /// lines.
        /// </summary>
        [Translation("The Obrotix Cloud App needs Microsoft .NET 4.8,\nmost current updates and elevated user permissions.\nPlease run the Windows Update process and try to install again.", "Obrotix Cloud App benötigt Microsoft .NET 4.8,\nTop-Aktualität jeglicher Updates und erweiterte Benutzerrechte.\nBitte führen Sie einen Windows-Update Prozess durch und versuchen Sie es erneut.")]
        CloudAppNeedsDotNet48NeedsAdmin,

        /// <summary>
        /// Fits InstallerState.AskForAdminPrerequisites, which is set when the C++ runtime check
        /// fails and the process has no administrator rights.
        /// </summary>
        [Translation("The Obrotix Cloud App needs the Visual Studio 2015 C++ Runtime Library and elevated user permissions. Please try to install again.", "Die Obrotix Cloud App benötigt die Visual Studio 2015 C++ Runtime Library und erweiterte Benutzerrechte. Bitte versuchen Sie es erneut.")]
        CloudAppNeedsVsCpp2015NeedsAdmin,
        
        /// <summary>
        /// Button captions; the Cancel, Close, Uninstall and Update captions follow below.
        /// </summary>
        [Translation("Install", "Installieren")]
        InstallButtonText,

        [Translation("Cancel", "Abbrechen")]
        CancelButtonText,

        [Translation("Close", "Schließen")]
        CloseButtonText,

        [Translation("Install Obrotix Cloud App", "Obrotix Cloud App installieren")]
        InstallTitleText,

        /// <summary>
        /// Prompt for the BeforeInstall state; the quoted button name inside each text must stay
        /// equal to the InstallButtonText caption of the same language.
        /// </summary>
        [Translation("To install the Obrotix Cloud App, click on the 'Install' button below.", "Um die Obrotix Cloud App zu installieren, klicken Sie auf 'Installieren'.")]
        StartInstall,

        [Translation("Installation is running. This may take a while, please wait...", "Installation in progress. Dies kann eine Weile dauern, bitte warten Sie.")]
        InstallationRunningPleaseWait,

        [Translation("An error occurred during installation. Please try again at a later point or contact your Obrotix administrator.", "Fehler bei der Installation. Bitte versuchen Sie es zu einem späteren Zeitpunkt erneut oder kontaktieren Sie Ihren Obrotix-Administrator.")]
        InstallationErrorTryAgainOrContactAdmin,

        /// <summary>
        /// Success text for InstallSuccess, which also tells the user that removal goes through the
        /// Windows uninstaller.
        /// </summary>
        [Translation("The Obrotix Cloud App has been installed successfully!\nYou can now close this window and log in using Obrotix Cloud.\n\nPlease remember: To remove the app, use the Windows uninstaller.", "Die Obrotix Cloud App wurde erfolgreich installiert! Sie können dieses Fenster nun schließen und sich in der Obrotix Cloud anmelden.\n\nBitte denken Sie daran: Um die App zu entfernen, verwenden Sie den Windows-Deinstallationsassistenten.")]
        InstallSuccessText,

        /// <summary>
        /// Caption and question of the Yes/No box in RebootHandler.RequestAndExecuteReboot; the
        /// text is phrased as a question because only a Yes answer restarts Windows.
        /// </summary>
        [Translation("Question", "Frage")]
        RebootDialogCaption,

        [Translation("Installation successfully finished. User logout or Windows Restart required to launch the Cloud App. Restart Windows now?", "Installation erfolgreich abgeschlossen. Ein Benutzer-Logout oder Neustart von Windows wird benötigt, um die Cloud App starten zu können. Möchten Sie Windows jetzt neu starten?")]
        InstallSuccessRebootRequired,

        [Translation("Install recommended Obrotix Add-ins and Plugins", "Empfohlene Obrotix Add-ins und Plugins installieren")]
        InstallObrotixAddinsText,
        
        [Translation("Uninstall", "Deinstallieren")]
        UninstallButtonText,

        [Translation("Uninstall Obrotix Cloud App", "Obrotix Cloud App deinstallieren")]
        UninstallTitleText,

        [Translation("Update Obrotix Cloud App", "Obrotix Cloud App aktualisieren")]
        UpdateTitleText,

        /// <summary>
        /// Shown in AskForAdminUninstall; it names the button by the caption in
        /// UninstallButtonText.
        /// </summary>
        [Translation("Another Administrator User login is required to install the selected optional features, please click the 'Uninstall' button below to continue.", "Zum Deinstallieren der gewählten optionalen Komponenten ist eine erneute Anmeldung mit einem Administrator-User notwendig. Bitte klicken Sie auf den 'Deinstallieren'-Button, um fortzufahren.")]
        AskAdminStartUninstall,

        /// <summary>
        /// Shown in PleaseCloseCloudAppUninstall, which is set when an app instance runs in the
        /// current Windows session.
        /// </summary>
        [Translation("Please close all running Obrotix Cloud App instances before uninstalling it.", "Bitte schließen Sie alle laufenden Obrotix Cloud App Instanzen, bevor Sie mit der Deinstallation fortfahren.")]
        PleaseCloseCloudAppUninstall,

        [Translation("Uninstallation is running. This may take a while, please wait...", "Deinstallation läuft. Dies kann eine Weile dauern, bitte warten Sie.")]
        UninstallationRunningPleaseWait,

        [Translation("An error occurred during uninstallation. Please close all running Obrotix Cloud Apps and try again later or contact your Obrotix administrator.", "Fehler bei der Deinstallation. Bitte schließen Sie alle Obrotix Cloud Apps und versuchen Sie es zu einem späteren Zeitpunkt erneut oder kontaktieren Sie Ihren Obrotix-Administrator.")]
        UninstallationErrorTryAgainOrContactAdmin,

        [Translation("The Obrotix Cloud App has been uninstalled successfully!", "Die Obrotix Cloud App wurde erfolgreich deinstalliert!")]
        UninstallSuccessText,

        /// <summary>
        /// Label for the optional-features choice during uninstall, the counterpart of
        /// InstallObrotixAddinsText.
        /// </summary>
        [Translation("Uninstall Obrotix Add-ins and Plugins, if not used by other Obrotix apps", "Alle Obrotix Add-ins und Plugins deinstallieren, wenn sie nicht von anderen Obrotix-Apps verwendet werden")]
        UninstallObrotixAddinsText,

        /// <summary>
        /// Texts for the Updating and ErrorRetryUpdate states.
        /// </summary>
        [Translation("The Obrotix Cloud App is being updated...", "Die Obrotix Cloud App wird aktualisiert...")]
        UpdateRunningPleaseWait,

        [Translation("An error occurred during update, please restart Obrotix Cloud. If the error persists, please contact your administrator.", "Fehler beim Update, bitte starten Sie Obrotix Cloud neu. Falls der Fehler weiterhin auftritt, kontaktieren Sie bitte Ihren Administrator.")]
        UpdateErrorTryAgainOrContactAdmin,

        [Translation("Update", "Aktualisieren")]
        UpdateButtonText
    }
}

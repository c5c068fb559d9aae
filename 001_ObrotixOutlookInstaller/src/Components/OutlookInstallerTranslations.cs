/*
 * Supplies the installer's user-facing texts in English, German, French and Italian for the keys
 * of OutlookInstallerTranslatable. TranslatableEnumType tells the translation system which enum
 * this provider covers. AddAllTranslations hands each key and its texts to the supplied adder and
 * keeps no state of its own, so calling it again only repeats the same calls.
 */
using System;
using Obrotix.CommonUtils.Components.Languages.Translators;

namespace Obrotix.OutlookInstaller.Components
{
    public class OutlookInstallerTranslations : ITranslationsProvider
    {
        /// <summary>
        /// Every key passed to add below must belong to this enum type.
        /// </summary>
        public Type TranslatableEnumType => typeof(OutlookInstallerTranslatable);

        public void AddAllTranslations(TranslationAdder add)
        {
            // Each call passes the key, then the English, German, French and Italian text in that
            // order; a new entry must keep this order and supply all four. This notice fits
            // Installer's MustUpdateDotNetVersion step, which starts the framework setup and shuts
            // the installer down, hence the request to restart it afterwards.
            add(OutlookInstallerTranslatable.OutlookAppNeedsDotNet48NeedsAdmin,
                "Microsoft .NET Framework 4.8 will now be installed in order to use the Obrotix Outlook App. Please restart the Outlook App installer afterwards.",
                "Microsoft .NET Framework 4.8 wird nun installiert, um die Obrotix Outlook App nutzen zu können. Bitte starten Sie den Outlook App Installer anschliessend neu.",
                "Microsoft .NET Framework 4.8 sera maintenant installé afin d'utiliser la Obrotix Outlook App. Veuillez redémarrer le programme d'installation de la Outlook App par la suite.",
                "Microsoft .NET Framework 4.8 sarà ora installato per poter utilizzare Obrotix Outlook App. Si prega di riavviare il programma di installazione di Outlook App in seguito."
            );
            // Button captions for the dialog's actions, one word each in every language.
            add(OutlookInstallerTranslatable.InstallButtonText, "Install", "Installieren", "Installer", "Installare");
            add(OutlookInstallerTranslatable.CancelButtonText, "Cancel", "Abbrechen", "Annuler", "Cancellare");
            add(OutlookInstallerTranslatable.CloseButtonText, "Close", "Schliessen", "Fermer", "Chiudere");
            // Window title for a fresh install; the next key is the title for the update case that
            // Installer reports as UpdateAvailable.
            add(OutlookInstallerTranslatable.InstallTitleText, "Install Outlook App", "Outlook App installieren",
                "Installer Outlook App", "Installare Outlook App");
            add(OutlookInstallerTranslatable.UpdateTitleText, "Update Outlook App", "Outlook App aktualisieren",
                "Mettre à jour Outlook App", "Aggiornare Outlook App");
            // Describes the condition Installer.InitAndStart tests before installing: a
            // local-machine install without administrator rights.
            add(OutlookInstallerTranslatable.AdminRightsNeeded,
                "Administrator rights are required to install the Obrotix Outlook App on the local machine.",
                "Für die Installation der Obrotix Outlook App auf dem lokalen Rechner sind Administratorrechte erforderlich.",
                "Des droits d'administrateur sont nécessaires pour installer l'application Obrotix Outlook sur la machine locale.",
                "Per installare l'applicazione Obrotix Outlook sul computer locale sono necessari i diritti di amministratore."
            );
            // Tells the user an update is waiting and will start automatically once every Outlook
            // instance is closed.
            add(OutlookInstallerTranslatable.UpdateAvailableStartsWhenOutlookClosed,
                "An update for the Obrotix Outlook App is available. The update starts automatically once all Outlook instances are closed.",
                "Ein Update für die Obrotix Outlook App ist verfügbar. Das Update startet automatisch, sobald alle Outlook-Instanzen geschlossen sind.",
                "Une mise à jour de l'application Obrotix Outlook est disponible. La mise à jour démarre automatiquement une fois que toutes les instances d'Outlook sont fermées.",
                "È disponibile un aggiornamento per Obrotix Outlook App. L'aggiornamento si avvia automaticamente una volta che tutte le istanze di Outlook sono chiuse."
            );

            // Two texts cover a running Outlook: this one says the installation can only start
            // after all windows are closed, and the next asks the user to close Outlook or restart
            // Windows.
            add(OutlookInstallerTranslatable.OutlookRunningCloseOrRestart,
                "Outlook is still running. The Installation can only be started once all Outlook windows have been closed.",
                "Outlook läuft noch. Die Installation kann erst gestartet werden, wenn alle Outlook Fenster geschlossen sind.",
                "Outlook est toujours en cours d'exécution. L'installation ne peut être lancée que lorsque toutes les fenêtres d'Outlook ont été fermées.",
                "Outlook è ancora in esecuzione. L'installazione può essere avviata solo dopo che tutte le finestre di Outlook sono state chiuse."
            );
            add(OutlookInstallerTranslatable.StartInstallCloseOutlook,
                "Please close Outlook or restart Windows to start the Obrotix Outlook App installation..",
                "Bitte schliessen Sie Outlook oder starten Sie Windows neu, um die Installation der Obrotix Outlook App zu starten.",
                "Veuillez fermer Outlook ou redémarrer Windows pour lancer l'installation de Obrotix Outlook App.",
                "Chiudi Outlook o riavvia Windows per avviare l'installazione di Obrotix Outlook App."
            );
            // Progress text for the install; UninstallationRunningPleaseWait is its uninstall
            // counterpart.
            add(OutlookInstallerTranslatable.InstallationRunningPleaseWait,
                "The installation is in progress. Please be patient for a moment.",
                "Die Installation läuft. Bitte haben Sie einen Moment Geduld.",
                "L'installation est en cours. Veuillez patienter un moment.",
                "L'installazione è in corso, si prega di essere pazienti per un momento."
            );
            // Generic failure text; Installer keeps the exception details separately in
            // CurrentErrorText, so this message does not need to describe the error.
            add(OutlookInstallerTranslatable.InstallErrorOccurredTryAgainOrContactAdmin,
                "There was a problem with the installation. Please close all Outlook windows and try again or contact your administrator.",
                "Es gab ein Problem bei der Installation. Bitte schliessen Sie alle Outlookfenster und versuchen Sie es erneut oder wenden Sie sich an Ihren Administrator.",
                "Il y a eu un problème avec l'installation. Veuillez fermer toutes les fenêtres d'Outlook et réessayer ou contactez votre administrateur.",
                "C'è stato un problema con l'installazione. Per favore, chiudi tutte le finestre di Outlook e riprova o contatta il tuo amministratore."
            );
            // Success text for the install; UninstallSuccessText is the uninstall counterpart.
            add(OutlookInstallerTranslatable.InstallSuccessText, "The installation was successful.",
                "Die Installation war erfolgreich.", "L'installation a réussi.", "L'installazione ha avuto successo.");


            // The uninstall keys mirror the install keys above: button, title, close-Outlook
            // request, progress, error and success.
            add(OutlookInstallerTranslatable.UninstallButtonText, "Uninstall", "Deinstallieren", "Désinstaller",
                "Disinstallare");
            add(OutlookInstallerTranslatable.UninstallTitleText, "Uninstall Outlook App",
                "Outlook App deinstallieren",
                "Désinstaller Outlook App", "Disinstallare Outlook App");
            // Unlike the install version, this only asks for the Outlook windows to be closed and
            // does not mention restarting Windows.
            add(OutlookInstallerTranslatable.StartUninstallCloseOutlook,
                "Please close all Outlook windows so that the Obrotix Outlook App can be completely removed from this computer.",
                "Bitte schliessen Sie alle Outlook Fenster, damit die Obrotix Outlook App vollständig von diesem Rechner entfernt werden kann.",
                "Veuillez fermer toutes les fenêtres d'Outlook afin que l'application Obrotix Outlook puisse être complètement supprimée de cet ordinateur.",
                "Per favore, chiudi tutte le finestre di Outlook in modo che Obrotix Outlook App possa essere completamente rimosso da questo computer."
            );
            add(OutlookInstallerTranslatable.UninstallationRunningPleaseWait,
                "The uninstallation is in progress. Please be patient for a moment.",
                "Die Deinstallation ist im Gange. Bitte haben Sie einen Moment Geduld.",
                "La désinstallation est en cours. Veuillez être patient pendant un moment.",
                "La disinstallazione è in corso. Si prega di essere pazienti per un momento."
            );
            // Like the install error text, it asks the user to close Outlook and retry, which fits
            // Installer's ErrorRetryUninstall state, from which ConductNextStep runs the uninstall
            // again.
            add(OutlookInstallerTranslatable.UninstallErrorOccurredTryAgainOrContactAdmin,
                "There was a problem with the uninstallation. Please close all Outlook windows and try again or contact your administrator.",
                "Bei der Deinstallation ist ein Problem aufgetreten. Bitte schließen Sie alle Outlook-Fenster und versuchen Sie es erneut oder wenden Sie sich an Ihren Administrator.",
                "Il y a eu un problème avec la désinstallation. Veuillez fermer toutes les fenêtres d'Outlook et réessayer ou contactez votre administrateur.",
                "C'è stato un problema con la disinstallazione. Per favore, chiudi tutte le finestre di Outlook e riprova o contatta il tuo amministratore."
            );
            add(OutlookInstallerTranslatable.UninstallSuccessText,
                "The Obrotix Outlook App has been successfully uninstalled.",
                "Die Obrotix Outlook App wurde erfolgreich deinstalliert.",
                "L'application Obrotix Outlook a été désinstallée avec succès.",
                "Obrotix Outlook App è stato disinstallato con successo."
            );
        }
    }
}

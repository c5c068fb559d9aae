/*
 * Supplies the installer's user-facing texts in English, German, French and Italian, one call of
 * the given TranslationAdder per CloudInstallerTranslatable key. TranslatableEnumType tells the
 * caller which enum the keys belong to, and AddAllTranslations registers all of them in a single
 * pass with no state kept between calls. Each call passes the four texts in the same order, en,
 * de, fr, it, as the named arguments of the longer entries show; the short entries rely on that
 * same positional order.
 */
using System;
using Obrotix.CommonUtils.Components.Languages.Translators;

namespace Obrotix.CloudInstaller.Components
{
  public class CloudInstallerTranslations : ITranslationsProvider
  {
    /// <summary>
    /// Ties this provider to CloudInstallerTranslatable, the enum whose members are the keys added
    /// below.
    /// </summary>
    public Type TranslatableEnumType => typeof(CloudInstallerTranslatable);

    /// <summary>
    /// Only the keys listed here get texts from this provider; a new enum member needs its own add
    /// call with all four languages.
    /// </summary>
    public void AddAllTranslations(TranslationAdder add)
    {
      // Tells the user that .NET Framework 4.8 will now be installed and that the installer has to
      // be started again afterwards, so the text announces a step that ends this run.
      add(CloudInstallerTranslatable.CloudAppNeedsDotNet48NeedsAdmin,
        en: "Microsoft .NET Framework 4.8 will now be installed in order to use the Obrotix Cloud App. Please restart the Cloud App installer afterwards.",
        de: "Microsoft .NET Framework 4.8 wird nun installiert, um die Obrotix Cloud App nutzen zu können. Bitte starten Sie den Cloud App Installer anschliessend neu.",
        fr: "Microsoft .NET Framework 4.8 sera maintenant installé afin d'utiliser la Obrotix Cloud App. Veuillez redémarrer le programme d'installation de la Cloud App par la suite.",
        it: "Microsoft .NET Framework 4.8 sarà ora installato per poter utilizzare Obrotix Cloud App. Si prega di riavviare il programma di installazione di Cloud App in seguito.");
      // Explains that administrator rights are needed to install the latest Visual C++ runtime,
      // and that the runtime can also be installed on its own beforehand.
      add(CloudInstallerTranslatable.CloudAppNeedsVsCpp2015NeedsAdmin,
        en: "Administrator rights are required to install the most recent version of Microsoft Visual Studio C++ Runtime. This component is required for running the Obrotix Cloud App, but can also be installed separately beforehand.",
        de: "Es werden Administratorrechte benötigt, damit die aktuellste Version der Microsoft Visual Studio C++ Runtime installiert werden kann. Diese Komponente wird für das Ausführen der Obrotix Cloud App benötigt, kann aber auch vorgängig separat installiert werden.",
        fr: "Des droits d'administrateur sont nécessaires pour installer la version la plus récente de Microsoft Visual Studio C++ Runtime. Ce composant est nécessaire pour l'exécution de la Obrotix Cloud App, mais peut également être installé séparément au préalable.",
        it: "Sono necessari i diritti di amministratore per installare la versione più recente di Microsoft Visual Studio C++ Runtime. Questo componente è necessario per eseguire Obrotix Cloud App, ma può anche essere installato separatamente prima.");
      // The short button and title entries pass the four languages by position only; swapping two
      // arguments still compiles, since all are strings, but shows a text in the wrong language.
      add(CloudInstallerTranslatable.InstallButtonText, "Install", "Installieren", "Installer", "Installare");
      add(CloudInstallerTranslatable.CancelButtonText, "Cancel", "Abbrechen", "Annuler", "Cancellare");
      add(CloudInstallerTranslatable.CloseButtonText, "Close", "Schliessen", "Fermer", "Chiudere");
      // Window titles for the install and update runs.
      add(CloudInstallerTranslatable.InstallTitleText, "Install Cloud App", "Cloud App installieren", "Installer Cloud App", "Installare Cloud App");
      add(CloudInstallerTranslatable.UpdateTitleText, "Update Cloud App", "Cloud App aktualisieren", "Mettre à jour Cloud App", "Aggiornare Cloud App");
      // Asks the user to decide about optional features (Explorer addin, COM components, protocol
      // handler) and then start the installation.
      add(CloudInstallerTranslatable.StartInstall,
        en: "Please choose if you want to install optional features like Obrotix Explorer Addin, COM components and Protocol Handler (for copying and sending Obrotix links) and start the installation.",
        de: "Bitte wählen Sie, ob Sie optionale Komponenten wie Obrotix Explorer Addin, COM Komponenten und Protocol Handler (zum Kopieren und Versenden von Obrotix Links) installieren möchten und starten Sie die Installation.",
        fr: "Veuillez choisir si vous voulez installer des fonctions optionnelles comme Obrotix Explorer Addin, les composants COM et le Protocol Handler (pour copier et envoyer des liens Obrotix) et commencer l'installation.",
        it: "Scegliete se volete installare gli funzioni opzionali come Obrotix Explorer Addin, i componenti COM e il Protocol Handler (per copiare e inviare i collegamenti Obrotix) e iniziate l'installazione.");
      // Progress message for a running installation.
      add(CloudInstallerTranslatable.InstallationRunningPleaseWait,
        en: "The installation is in progress. Please be patient for a moment.",
        de: "Die Installation läuft. Bitte haben Sie einen Moment Geduld.",
        fr: "L'installation est en cours. Veuillez patienter un moment.",
        it: "L'installazione è in corso, si prega di essere pazienti per un momento.");
      // Generic failure text: it names no cause, only the advice to retry or contact an
      // administrator.
      add(CloudInstallerTranslatable.InstallationErrorTryAgainOrContactAdmin,
        en: "There was a problem with the installation. Please try again or contact your administrator.",
        de: "Es gab ein Problem bei der Installation. Bitte versuchen Sie es erneut oder wenden Sie sich an Ihren Administrator.",
        fr: "Il y a eu un problème avec l'installation. Veuillez réessayer ou contacter votre administrateur.",
        it: "C'è stato un problema con l'installazione. Per favore riprova o contatta il tuo amministratore.");
      // Plain success text; InstallSuccessRebootRequired at the end covers a success that also
      // needs a restart.
      add(CloudInstallerTranslatable.InstallSuccessText,
        en: "The installation was successful.",
        de: "Die Installation war erfolgreich.",
        fr: "L'installation a réussi.",
        it: "L'installazione ha avuto successo.");
      // The \r\n splits each text into two lines, the second stating that administrator rights are
      // required.
      add(CloudInstallerTranslatable.InstallObrotixAddinsText,
        en: "Install optional components.\r\nRequires administrator rights.",
        de: "Installiere optionale Komponenten.\r\nBenötigt Administratorrechte.",
        fr: "Installe des fonctions optionnelles.\r\nNécessite des droits d'administrateur.",
        it: "Installare funzioni opzionali.\r\nRichiede i diritti di amministratore.");
      // Button text and window title for uninstalling.
      add(CloudInstallerTranslatable.UninstallButtonText, "Uninstall", "Deinstallieren", "Désinstaller", "Disinstallare");
      add(CloudInstallerTranslatable.UninstallTitleText, "Uninstall Cloud App", "Cloud App deinstallieren", "Désinstaller Cloud App", "Disinstallare Cloud App");
      // States that uninstalling needs administrator rights.
      add(CloudInstallerTranslatable.AskAdminStartUninstall,
        en: "Administrator rights are needed to uninstall the Obrotix Cloud App.",
        de: "Zur Deinstallation der Obrotix Cloud App sind Administratorrechte erforderlich.",
        fr: "Des droits d'administrateur sont nécessaires pour désinstaller le Obrotix Cloud App.",
        it: "Per disinstallare Obrotix Cloud App sono necessari i diritti di amministratore.");
      // Asks the user to close every Cloud App window so that the removal can be complete.
      add(CloudInstallerTranslatable.PleaseCloseCloudAppUninstall,
        en: "Please close all Obrotix Cloud App windows so that the Obrotix Cloud App can be completely removed from this computer.",
        de: "Bitte schliessen Sie alle Obrotix Cloud App Fenster, damit die Obrotix Cloud App vollständig von diesem Rechner entfernt werden kann.",
        fr: "Veuillez fermer toutes les fenêtres de Obrotix Cloud App afin que l'application Obrotix Cloud puisse être complètement supprimée de cet ordinateur.",
        it: "Per favore, chiudi tutte le finestre di Obrotix Cloud App in modo che Obrotix Cloud App possa essere completamente rimosso da questo computer.");
      // This entry and the next two give the uninstall counterparts of the install progress, error
      // and success texts.
      add(CloudInstallerTranslatable.UninstallationRunningPleaseWait,
        en: "The uninstallation is in progress. Please be patient for a moment.",
        de: "Die Deinstallation ist im Gange. Bitte haben Sie einen Moment Geduld.",
        fr: "La désinstallation est en cours. Veuillez être patient pendant un moment.",
        it: "La disinstallazione è in corso. Si prega di essere pazienti per un momento.");
      add(CloudInstallerTranslatable.UninstallationErrorTryAgainOrContactAdmin,
        en: "There was a problem with the uninstallation. Please try again or contact your administrator.",
        de: "Es gab ein Problem bei der Deinstallation. Bitte versuchen Sie es erneut oder wenden Sie sich an Ihren Administrator.",
        fr: "Il y a eu un problème avec la désinstallation. Veuillez réessayer ou contacter votre administrateur.",
        it: "C'è stato un problema con la disinstallazione. Per favore riprova o contatta il tuo amministratore.");
      add(CloudInstallerTranslatable.UninstallSuccessText,
        en: "The Obrotix Cloud App has been successfully uninstalled.",
        de: "Die Obrotix Cloud App wurde erfolgreich deinstalliert.",
        fr: "L'application Obrotix Cloud a été désinstallée avec succès.",
        it: "Obrotix Cloud App è stato disinstallato con successo.");
      // Names the components that are removed and, after the line break, the need for
      // administrator rights; the install counterpart speaks only of "optional components".
      add(CloudInstallerTranslatable.UninstallObrotixAddinsText,
        en: "Uninstall Obrotix Explorer Addin, COM components and Protocol Handler.\r\nRequires administrator rights.",
        de: "Obrotix Explorer Addin, COM Komponenten und Protocol Handler deinstallieren.\r\nBenötigt Administratorrechte.",
        fr: "Désinstaller Obrotix Explorer Addin, les composants COM et le Protocol Handler.\r\nNécessite des droits d'administrateur.",
        it: "Disinstallare Obrotix Explorer Addin, i componenti COM e il Protocol Handler.\r\nRichiede i diritti di amministratore.");
      // Progress and failure texts for an update, shaped like the install and uninstall ones.
      add(CloudInstallerTranslatable.UpdateRunningPleaseWait,
        en: "The Obrotix Cloud App is being updated to the latest version.",
        de: "Die Obrotix Cloud App wird auf die neueste Version aktualisiert.",
        fr: "L'application Obrotix Cloud est en cours de mise à jour vers la dernière version.",
        it: "L'applicazione Obrotix Cloud è stata aggiornata all'ultima versione.");
      add(CloudInstallerTranslatable.UpdateErrorTryAgainOrContactAdmin,
        en: "There was a problem with the update. Please try again or contact your administrator.",
        de: "Es gab ein Problem mit dem Update. Bitte versuchen Sie es erneut oder wenden Sie sich an Ihren Administrator.",
        fr: "Il y a eu un problème avec la mise à jour. Veuillez réessayer ou contacter votre administrateur.",
        it: "C'è stato un problema con l'aggiornamento. Per favore riprova o contatta il tuo amministratore.");
      // The same word "Update" is given for all four languages.
      add(CloudInstallerTranslatable.UpdateButtonText, "Update", "Update", "Update", "Update");
      // Caption for the reboot prompt; the text that follows ends with a question on whether to
      // reboot now.
      add(CloudInstallerTranslatable.RebootDialogCaption, "Reboot required", "Neustart erforderlich", "Redémarrage nécessaire", "Riavvio necessario");
      // Joins the success message and the reboot question in one text.
      add(CloudInstallerTranslatable.InstallSuccessRebootRequired,
        en: "The installation was successful, but a reboot is required to finish it. Do you want to reboot now?",
        de: "Die Installation war erfolgreich, benötigt zum Abschluss aber einen Neustart. Wollen Sie das System jetzt neu starten?",
        fr: "L'installation a réussi, mais un redémarrage est nécessaire pour la terminer. Voulez-vous redémarrer maintenant ?",
        it: "L'installazione è riuscita, ma è necessario un riavvio per completarla. Volete riavviare ora?");
    }
  }
}

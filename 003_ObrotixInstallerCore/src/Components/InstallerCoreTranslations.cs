/*
 * Supplies the four-language texts for the licence pane's labels and module names. The view model
 * translates these once, when it is constructed.
 */
using System;
using Obrotix.CommonUtils.Components.Languages.Translators;

namespace Obrotix.InstallerCore.Components
{
    /// <summary>
    /// Every key needs an add call below. A key without one is shown as its own enum name, because
    /// that is Translator's fallback.
    /// </summary>
    public enum InstallerCoreTranslatable
    {
        LicenseLabel,
        ProductLineLabel,
        VersionLabel,
        UserCountLabel,
        ModulesLabel,
        ModuleServicesCrmText,
        ModuleBudgetPhasesText,
        ModuleBusinessIntelligenceText,
        ModulePurchasesText,
        ModuleResourcePlanningText
    }

    public class InstallerCoreTranslations : ITranslationsProvider
    {
        public Type TranslatableEnumType => typeof(InstallerCoreTranslatable);

        /// <summary>
        /// Arguments must stay in the order English, German, French, Italian. Translator stores
        /// them in that order and indexes them by Language number, so swapping two would show the
        /// wrong language.
        /// </summary>
        public void AddAllTranslations(TranslationAdder add)
        {
            // For example, with CurrentLanguage Fr (2), LicenseLabel translates to "Licence".
            add(InstallerCoreTranslatable.LicenseLabel, "License", "Lizenz", "Licence", "Licenza");
            add(InstallerCoreTranslatable.ProductLineLabel, "Product line", "Produktlinie", "Ligne de produits", "Linea di prodotti");
            add(InstallerCoreTranslatable.VersionLabel, "Version", "Version", "Version", "Versione");
            add(InstallerCoreTranslatable.UserCountLabel, "Users", "Benutzer", "Utilisateurs", "Utenti");
            add(InstallerCoreTranslatable.ModulesLabel, "Modules", "Module", "Modules", "Moduli");
            add(InstallerCoreTranslatable.ModuleServicesCrmText, "Services & CRM", "Services & CRM", "Services & CRM", "Servizi & CRM");
            add(InstallerCoreTranslatable.ModuleBudgetPhasesText, "Budget phases", "Budgetphasen", "Phases budgétaires", "Fasi di budget");
            // Even texts that are the same in every language must be passed four times, one per
            // array slot.
            add(InstallerCoreTranslatable.ModuleBusinessIntelligenceText, "Business Intelligence", "Business Intelligence",
                "Business Intelligence", "Business Intelligence");
            add(InstallerCoreTranslatable.ModulePurchasesText, "Purchases", "Einkauf", "Achats", "Acquisti");
            add(InstallerCoreTranslatable.ModuleResourcePlanningText, "Resource planning", "Ressourcenplanung",
                "Planification des ressources", "Pianificazione delle risorse");
        }
    }
}

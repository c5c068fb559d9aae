/*
 * Gathers every provider's texts into one dictionary keyed by enum value, each entry an array in
 * Language order. A key added twice keeps the later texts.
 */
using System;
using System.Collections.Generic;

namespace Obrotix.CommonUtils.Components.Languages.Translators
{
    /// <summary>
    /// Collects the texts of every translations provider and answers in the language provider's current language.
    /// </summary>
    public class Translator : ITranslator
    {
        private readonly ILanguageProvider _languageProvider;
        private readonly Dictionary<Enum, string[]> _texts = new Dictionary<Enum, string[]>();

        public Translator(ILanguageProvider languageProvider, ITranslationsProvider[] translationsProviders)
        {
            _languageProvider = languageProvider;
            foreach (var translationsProvider in translationsProviders)
            {
                translationsProvider.AddAllTranslations((key, en, de, fr, it) => _texts[key] = new[] { en, de, fr, it });
            }
        }

        /// <summary>
        /// For example, with CurrentLanguage De (1), this returns texts[1]. A key no provider added
        /// returns its own name, such as "LicenseLabel".
        /// </summary>
        public string Translate(Enum key)
            => _texts.TryGetValue(key, out var texts) ? texts[(int)_languageProvider.CurrentLanguage] : key.ToString();
    }
}

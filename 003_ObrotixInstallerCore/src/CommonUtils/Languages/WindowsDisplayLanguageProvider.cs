using System;
using System.Globalization;
using Obrotix.CommonUtils.Components.Languages.Translators;

namespace Obrotix.CommonUtils.Components.Languages
{
    /// <summary>
    /// Gives the Windows display language (the UI culture), unless a language was chosen on the command line.
    /// </summary>
    public class WindowsDisplayLanguageProvider : ILanguageProvider
    {
        private readonly bool _fallbackToEnglish;

        /// <param name="fallbackToEnglish">A display language the installers don't translate gives English; otherwise it is refused.</param>
        public WindowsDisplayLanguageProvider(bool fallbackToEnglish)
        {
            _fallbackToEnglish = fallbackToEnglish;
        }

        public Language? ChosenLanguage { get; set; }

        public Language CurrentLanguage => ChosenLanguage ?? GetDisplayLanguage();

        private Language GetDisplayLanguage()
        {
            var name = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            if (Enum.TryParse(name, true, out Language language))
                return language;
            if (_fallbackToEnglish)
                return Language.En;
            throw new NotSupportedException($"The display language '{name}' is not translated.");
        }
    }
}

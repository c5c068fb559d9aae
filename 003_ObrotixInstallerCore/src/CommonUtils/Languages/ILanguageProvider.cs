namespace Obrotix.CommonUtils.Components.Languages.Translators
{
    /// <summary>
    /// The language the texts are shown in.
    /// </summary>
    public interface ILanguageProvider
    {
        /// <summary>
        /// The language chosen on the command line (/lang); while set, it wins over any other source.
        /// </summary>
        Language? ChosenLanguage { get; set; }

        Language CurrentLanguage { get; }
    }
}

/*
 * Contracts for translating enum keys. Providers feed texts through a TranslationAdder callback,
 * and a translator answers a key in one language.
 */
using System;

namespace Obrotix.CommonUtils.Components.Languages.Translators
{
    public interface ITranslator
    {
        string Translate(Enum key);
    }

    /// <summary>
    /// The text order en, de, fr, it must match the order of the Language enum, because Translator
    /// indexes the stored texts by language number.
    /// </summary>
    public delegate void TranslationAdder(Enum key, string en, string de, string fr, string it);

    public interface ITranslationsProvider
    {
        Type TranslatableEnumType { get; }

        void AddAllTranslations(TranslationAdder add);
    }

    /// <summary>
    /// The English and German text of a translatable enum field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class TranslationAttribute : Attribute
    {
        public TranslationAttribute(string en, string de)
        {
            En = en;
            De = de;
        }

        public string En { get; }

        public string De { get; }
    }
}

/*
 * Supported languages; their numeric order indexes Translator's text arrays.
 */
namespace Obrotix.CommonUtils.Components.Languages.Translators
{
    public enum Language
    {
        En,
        De,
        Fr,
        It
    }
}

/*
 * Supplies fixed English installer messages as static properties; the two containing {0} are
 * format strings that expect a folder or file path.
 */
namespace Obrotix.InstallerCore.Ui
{
    public class InstallerTexts
    {
        public static string Cancel => "Cancel";
        public static string NoWriteAccess => "There is no write access to the folder '{0}'.";
        public static string PleaseStartAsAdmin => "Please start the application as Administrator.";
        public static string FileSignatureError => "File is not digitally signed.";
        public static string NoWriteAccessToApplicationError => "There is no write access to the file '{0}'. Perhaps it is read-only or the application is still running.";
    }
}

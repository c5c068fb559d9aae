/*
 * Holds the fixed file name used for the .NET installer log.
 */
namespace Obrotix.InstallerCore
{
    public class Definitions
    {
        public static readonly string DotNetInstallerLogFileName = "DotNetInstallerLog.txt";
    }
}

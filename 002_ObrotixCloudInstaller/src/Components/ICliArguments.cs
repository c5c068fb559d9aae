namespace Obrotix.CloudInstaller.Components
{
    /// <summary>
    /// Encapsulates access to environment command line arguments
    /// </summary>
    public interface ICliArguments
    {
        string[] GetCommandLineArgs();
    }
}

/*
 * Settings read from the command line: server URL, mode, optional features, install directory and
 * silent flag; CurrentLanguage may be null.
 */
using Obrotix.CommonUtils.Components.Languages.Translators;

namespace Obrotix.CloudInstaller.Components
{
    public interface ICliParameterProvider
    {
        string ObrotixServerUrl { get; }

        InstallMode InstallMode { get; }

        bool IsInstallOptionalFeatures { get; }

        Language? CurrentLanguage { get; }

        string InstallDirPath { get; }

        bool IsSilent { get; }
    }
}

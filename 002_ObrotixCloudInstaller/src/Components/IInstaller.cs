/*
 * Contract that callers drive the installer through: read InstallerState and CurrentErrorText,
 * react to InstallerStateChanged, and advance with ConductNextStep, ConductCancel or
 * TriggerAutoStart.
 */
using System;
using System.Threading.Tasks;

namespace Obrotix.CloudInstaller.Components
{
    public interface IInstaller
    {
        event EventHandler<EventArgs> InstallerStateChanged;

        InstallerState InstallerState { get; }

        string CurrentErrorText { get; }

        bool IsInstallOptionalFeatures { get; }

        void SetIsInstallOptionalFeatures(bool isInstallOptionalFeatures);

        Task ConductNextStep();

        Task ConductCancel();

        Task TriggerAutoStart();
    }
}

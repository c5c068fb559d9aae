namespace Obrotix.AboutFrame
{
    /// <summary>
    /// The licence details of an Obrotix installation, as the server reports them.
    /// </summary>
    public interface ILicenseInfo
    {
        string InstanceName { get; }
        string InstallName { get; }
        string ProductLine { get; }
        string Version { get; }
        int UserCount { get; }
        bool HasModuleServicesCrm { get; }
        bool HasModuleBudgetPhases { get; }
        bool HasModuleBusinessIntelligence { get; }
        bool HasModulePurchases { get; }
        bool HasModuleResourcePlanning { get; }
    }
}

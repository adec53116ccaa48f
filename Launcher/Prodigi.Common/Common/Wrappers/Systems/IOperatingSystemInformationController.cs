namespace Zaltaria.Prodigi.Common.Wrappers.Systems
{
    /// <summary>What the operating system and the machine report about themselves.</summary>
    public partial interface IOperatingSystemInformationController
    {
        /// <summary>True when the machine's firmware names a virtual machine (hypervisor vendor or product).</summary>
        bool IsRunningOnVirtualMachine();
    }
}

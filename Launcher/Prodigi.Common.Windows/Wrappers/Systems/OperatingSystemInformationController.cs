using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Zaltaria.Prodigi.Common.Wrappers.Systems;

namespace Zaltaria.Prodigi.Common.Windows.Wrappers.Systems
{
    public sealed partial class OperatingSystemInformationController : IOperatingSystemInformationController
    {
        private static readonly string[] VirtualMachineVendors =
        {
            "vmware", "virtualbox", "innotek", "qemu", "kvm", "xen", "parallels", "bochs", "bhyve", "hyper-v",
            "virtual machine", "amazon ec2", "google compute engine", "openstack"
        };

        /// <summary>
        /// Reads the machine's firmware (SMBIOS) vendor and product names: the BIOS values in the
        /// registry on Windows, /sys/class/dmi/id elsewhere; a hypervisor's name there means a virtual machine.
        /// </summary>
        public bool IsRunningOnVirtualMachine()
        {
            string[] reported = Environment.OSVersion.Platform == PlatformID.Win32NT
                ? new[] { "SystemManufacturer", "SystemProductName", "BaseBoardManufacturer" }
                    .Select(name => Registry.GetValue(@"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\BIOS", name, null) as string).ToArray()
                : new[] { "sys_vendor", "product_name", "board_vendor", "bios_vendor" }
                    .Select(name => ReadFile(Path.Combine("/sys/class/dmi/id", name))).ToArray();
            return reported.Any(value => value != null && VirtualMachineVendors.Any(vendor => value.IndexOf(vendor, StringComparison.OrdinalIgnoreCase) >= 0));
        }

        private static string? ReadFile(string path)
        {
            try
            {
                return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
            }
            catch (Exception)
            {
                // Not readable (permissions): the value is not reported.
                return null;
            }
        }
    }
}

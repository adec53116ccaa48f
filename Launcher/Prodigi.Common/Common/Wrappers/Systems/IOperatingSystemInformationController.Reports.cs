using System.Collections.Generic;
using Zaltaria.Prodigi.Common.Models.Persistances;
using Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems.Models;

namespace Zaltaria.Prodigi.Common.Wrappers.Systems
{
    public partial interface IOperatingSystemInformationController
    {
        OSInfo GetOperatingSystemInfo();

        CPUInfo GetCPUInfo();

        RAMInfo GetRAMInfo();

        /// <summary>The crash reports of the operating system: the Error entries of its Application event log.</summary>
        IEnumerable<CrashLog> GetCrashLogs();
    }
}

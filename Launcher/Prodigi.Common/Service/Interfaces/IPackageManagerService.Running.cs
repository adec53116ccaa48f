using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Zaltaria.Prodigi.ProdigiCommon.Service.Interfaces
{
    public partial interface IPackageManagerService
    {
        /// <summary>
        /// True when a process of the application runs (and, when filter is given, passes it); with
        /// giveFocus, its main window is brought to the front.
        /// </summary>
        Task<bool> IsApplicationRunningAsync(string applicationName, bool giveFocus, Func<Process, bool>? filter);
    }
}

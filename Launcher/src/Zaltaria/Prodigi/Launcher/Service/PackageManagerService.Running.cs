/*
 * Checks whether a process of the named application is running, using the first one the optional
 * filter accepts, and can bring its main window to the front through the user32 call. The answer
 * is computed synchronously and returned as an already completed task.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Zaltaria.Prodigi.ProdigiCommon.Constants;
using Zaltaria.Prodigi.ProdigiCommon.Utils;

namespace Zaltaria.Prodigi.Launcher.Service
{
    public sealed partial class PackageManagerService
    {
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        public Task<bool> IsApplicationRunningAsync(string applicationName, bool giveFocus, Func<Process, bool>? filter)
        {
            // A null filter takes the first process with that name. With no match, process stays
            // null and the answer is false.
            Process? process = Process.GetProcessesByName(ProdigiConstants.GetApplicationProcessName(applicationName))
                .FirstOrDefault(p => filter == null || filter(p));
            if (process != null && giveFocus)
            {
                try
                {
                    // A missing user32 library or entry point is logged and ignored, so the
                    // running check still returns true.
                    SetForegroundWindow(process.MainWindowHandle);
                }
                catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
                {
                    // No window manager call on this system: the application keeps its place.
                    NLogger.Debug($"Cannot bring {applicationName} to the front here");
                }
            }
            return Task.FromResult(process != null);
        }
    }
}

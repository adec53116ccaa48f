using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Zaltaria.Prodigi.ProdigiCommon.Utils;
using Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems;

namespace Zaltaria.Prodigi.Common.Windows.Wrappers.Systems
{
    public sealed class OperatingSystemControllers : IOperatingSystemControllers
    {
        public IProcessController ProcessController { get; } = new ProcessController();

        public ISystemKeyboards SystemKeyboards { get; } = new SystemKeyboards();
    }

    public sealed class ProcessController : IProcessController
    {
        /// <summary>
        /// Looks for another process running the same program file (under Mono the program is
        /// an argument of the mono process, so its command line is compared as well).
        /// </summary>
        public bool IsAlreadyRunning()
        {
            Process current = Process.GetCurrentProcess();
            string program = Path.GetFileName(System.Reflection.Assembly.GetEntryAssembly()?.Location ?? current.MainModule.FileName);
            bool isRunning = Process.GetProcesses().Any(p => p.Id != current.Id && RunsProgram(p, program));
            if (isRunning)
            {
                NLogger.Warn($"{program} is already running; this instance closes.");
                // Ends before the main loop starts, so this instance shows nothing and binds nothing.
                if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime)
                {
                    Environment.Exit(0);
                }
            }
            return isRunning;
        }

        private static bool RunsProgram(Process process, string program)
        {
            try
            {
                if (string.Equals(process.ProcessName + ".exe", program, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                string cmdline = $"/proc/{process.Id}/cmdline";
                return File.Exists(cmdline) && File.ReadAllText(cmdline).Split('\0').Skip(1).Take(3)
                    .Any(arg => string.Equals(Path.GetFileName(arg), program, StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception)
            {
                // The process ended or cannot be read.
                return false;
            }
        }
    }
}

/*
 * Entry point that raises the process priority, then runs the Avalonia App under the classic
 * desktop lifetime.
 */
using System;
using System.Diagnostics;
using Avalonia;
using Zaltaria.Prodigi.ProdigiCommon.Helpers;
using Zaltaria.Prodigi.Launcher.Windows;

internal sealed class Program {
    [STAThread]
    public static void Main(string[] args) {
        Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.High;
        AvaloniaAppBuilderHelper.BuildAvaloniaApp<App>().StartWithClassicDesktopLifetime(args);
    }
}

using System;
using System.Linq;
using Avalonia.Controls;
using Prism.DryIoc;
using Zaltaria.Prodigi.ProdigiCommon.Views;

namespace Zaltaria.Prodigi.ProdigiCommon
{
    /// <summary>
    /// The Prism application every Prodigi program starts from. Headless mode (no display, e.g. a
    /// test host) is told by the "--headless" argument or the PRODIGI_HEADLESS variable.
    /// </summary>
    public abstract class BasePrismApplication : PrismApplication
    {
        public static bool IsRunningInHeadlessMode { get; set; } =
            Environment.GetCommandLineArgs().Contains("--headless") || Environment.GetEnvironmentVariable("PRODIGI_HEADLESS") == "1";

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // The main window's own Show sets what it shows first (its logo).
            if ((ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?.MainWindow is BaseMainWindow mainWindow)
            {
                mainWindow.Show();
            }
        }
    }
}

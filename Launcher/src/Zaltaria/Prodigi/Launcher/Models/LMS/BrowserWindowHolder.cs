using Zaltaria.Prodigi.Launcher.Windows.Wrappers.Auth.WebView2;

namespace Zaltaria.Prodigi.Launcher.Models.LMS
{
    /// <summary>Carries a newly created sign-in window to the handlers that style it.</summary>
    public sealed class BrowserWindowHolder
    {
        private readonly WebView2WinFormBrowserWindow _browserWindow;

        public BrowserWindowHolder(WebView2WinFormBrowserWindow browserWindow)
        {
            _browserWindow = browserWindow;
        }

        public WebView2WinFormBrowserWindow GetBrowserWindow() => _browserWindow;
    }
}
